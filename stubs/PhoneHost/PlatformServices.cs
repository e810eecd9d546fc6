/*
 * Phone stand-in (device stand-ins): the platform services the app asks the phone for: the time
 * zone id, the image resizer, the biometric sensor (the user answers its prompt on the screen) and
 * the push token the platform hands the app, and the camera and microphone.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Helpers;

namespace PhoneHost
{
    public class PhoneTimeZone : ITimeZoneManager
    {
        public string GetTimeZoneId() => TimeZoneInfo.Local.Id;
    }

    // The phone draws nothing, so images keep their size.
    public class PhoneImageResizer : IImageResizer
    {
        public Task<byte[]> ResizeImage(byte[] imageData, float width, float height) => Task.FromResult(imageData);
    }

    // A fingerprint sensor with a finger enrolled; its prompt is a dialog the user answers.
    public class PhoneBiometrics : IBiometricsService
    {
        public static bool Enrolled { get; set; } = true;

        public LocalAuthenticationType CanAuthenticationWith() => LocalAuthenticationType.Fingerprint;

        public Task<bool> CanAuthenticate() => Task.FromResult(Enrolled);

        public void AuthenticateUser(Action<bool, string> onComplete)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var page = Application.Current.MainPage;
                var passed = await page.DisplayAlert("Biometric sign-in", "Touch the fingerprint sensor", "Authenticate", "Cancel");
                onComplete(passed, passed ? null : "cancelled");
            });
        }
    }

    public partial class Phone
    {
        static void RegisterPlatformServices()
        {
            DependencyService.RegisterSingleton<ITimeZoneManager>(new PhoneTimeZone());
            DependencyService.RegisterSingleton<IImageResizer>(new PhoneImageResizer());
            DependencyService.RegisterSingleton<IBiometricsService>(new PhoneBiometrics());
            DependencyService.RegisterSingleton<IPermissionManager>(new PhonePermissions());
            if (string.IsNullOrEmpty(Xamarin.Essentials.Preferences.Get("PushDevicetoken", null)))
                Xamarin.Essentials.Preferences.Set("PushDevicetoken", "phone-" + Guid.NewGuid().ToString("N"));
        }
    }

    // The camera and microphone (device stand-ins): the user grants them when the app asks.
    public class PhonePermissions : IPermissionManager
    {
        public bool CheckPermissions() => true;

        public Task<bool> CheckPermissionsAscyn() => Task.FromResult(true);
    }
}
