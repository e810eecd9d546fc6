/*
 * Where the study API is and which mobile application key the app uses. The stored "ApiRoot"
 * setting (written by the endpoint change screen or the phone) wins over the default the app gives.
 */
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.Core
{
    public static class EnvironmentConfig
    {
        static string _apiRoot;
        static string _mobileApplicationKey;

        public static string ApiRoot
        {
            get => Settings.GetProperty(nameof(ApiRoot)) ?? _apiRoot;
            set
            {
                _apiRoot = value;
                if (Settings.GetProperty(nameof(ApiRoot)) != null)
                    Settings.SetProperty(nameof(ApiRoot), value);
            }
        }

        public static string MobileApplicationKey
        {
            get => Settings.GetProperty(nameof(MobileApplicationKey)) ?? _mobileApplicationKey;
            set => _mobileApplicationKey = value;
        }

        // The default given to MainService.CreateInstance; stored settings still win.
        internal static void SetDefaults(string apiRoot, string mobileApplicationKey)
        {
            _apiRoot = apiRoot;
            _mobileApplicationKey = mobileApplicationKey;
        }
    }
}
