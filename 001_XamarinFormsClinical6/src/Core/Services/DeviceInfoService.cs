/*
 * Reads the app's version from its assembly and remembers the last build that started.
 */
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class DeviceInfoService : IDeviceInfoService
    {
        /// <summary>
        /// Null until first read, then fixed for this instance's lifetime.
        /// </summary>
        bool? _isFirstLaunchForBuild;

        public string AppVersion => Application.Current?.GetType().Assembly.GetName().Version.ToString(3);

        public bool IsFirstLaunchForBuild
        {
            get
            {
                if (_isFirstLaunchForBuild == null)
                {
                    // Compared, then overwritten, so only the first read in a launch sees a new
                    // build; e.g. stored "1.2.2" against "1.2.3" gives true, later launches false.
                    // AppVersion keeps three parts.
                    _isFirstLaunchForBuild = Settings.GetProperty("LastBuild") != AppVersion;
                    Settings.SetProperty("LastBuild", AppVersion);
                }
                return _isFirstLaunchForBuild.Value;
            }
        }
    }
}
