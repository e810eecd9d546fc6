/*
 * The phone's time zone id (a platform service).
 */
namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface ITimeZoneManager
    {
        string GetTimeZoneId();
    }
}
