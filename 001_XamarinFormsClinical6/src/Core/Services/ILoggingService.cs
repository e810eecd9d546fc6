/*
 * The app's log, set up from a configuration text the app gives.
 */
namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface ILoggingService
    {
        void SetConfig(string config);
    }
}
