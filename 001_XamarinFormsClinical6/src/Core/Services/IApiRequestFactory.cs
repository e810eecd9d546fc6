/*
 * Builds the bodies of the study API requests the app sends.
 */
using Clinical6SDK.Services.Requests;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IApiRequestFactory
    {
        RegistrationStatusRequest GetRegistrationStatusRequest(string email);
    }

    public class ApiRequestFactory : IApiRequestFactory
    {
        public RegistrationStatusRequest GetRegistrationStatusRequest(string email)
        {
            return new RegistrationStatusRequest { Email = email?.Trim() };
        }
    }
}
