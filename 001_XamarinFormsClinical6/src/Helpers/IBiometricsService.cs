/*
 * Signs the user in with the phone's biometric sensor.
 */
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms.Clinical6.Helpers
{
    public enum LocalAuthenticationType
    {
        None,
        Fingerprint,
        Face
    }

    public interface IBiometricsService
    {
        // The kind of biometric sensor the phone has, None when it has none.
        LocalAuthenticationType CanAuthenticationWith();

        // Whether the phone has a sensor with a biometric enrolled.
        Task<bool> CanAuthenticate();

        // Shows the phone's biometric prompt; reports whether the user passed it.
        void AuthenticateUser(Action<bool, string> onComplete);
    }
}
