/*
 * Facts about the installed app: its version, and whether this is the first start of this build.
 */
namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IDeviceInfoService
    {
        string AppVersion { get; }

        bool IsFirstLaunchForBuild { get; }
    }
}
