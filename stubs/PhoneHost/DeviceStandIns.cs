/*
 * Phone stand-in (a device stand-in): the app's platform services that a phone project provides
 * (time zone id, image resizer, camera/microphone permission, biometric sensor, web/video view behaviour).
 * The lead registers them here with DependencyService; each stand-in says at its top that it is one.
 */
namespace PhoneHost
{
    public partial class Phone
    {
        // Called by Start before the app is created, after the platform and the phone's own services are set.
        static void RegisterDeviceStandIns()
        {
            RegisterPlatformServices();
        }
    }
}
