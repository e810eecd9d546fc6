/*
 * The participant's account: the app's access token, the registered email and its flags, and
 * the account calls to the study API.
 */
using System;
using System.Threading.Tasks;
using Clinical6SDK.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IUserService
    {
        // Registers the phone with the study API to get an access token; false when that fails.
        Task<bool> GetAccessToken();
        Task<bool> HasAccessToken();
        Task<string> GetRegisteredEmail();
        Task SaveRegisteredEmail(string email);
        Task SaveHasPin(bool hasPin);
        Task<bool> GetHasPin();
        Task<bool> GetTermsOfUseAccepted();
        Task SaveTermsOfUseAccepted(bool accepted);
        Task<int?> GetUserId();
        Task<RegistrationStatus> GetRegistrationStatus(string email);
        Task<bool> VerifyEmail(string invitation, string email);

        // Mails a password reset link and code; Item2/Item3 carry the server's error text and code.
        Task<Tuple<bool, string, string>> SendPinResetActivationCodeWithErrorResponse(string email);

        // Sets a new password with the mailed reset code.
        Task<Tuple<bool, string, string>> ResetPinWithErrorResponse(string code, string pin, string pinConfirmation);

        Task<Tuple<bool, string, string>> CreatePasswordWithErrorResponse(string password);

        // Signs in; Item2 is the server's error code when it refuses.
        Task<Tuple<bool, string>> ValidateEmailAndPinWitErrorResponse(string email, string pin);

        Task GetSites();

        Task<T> UpdateUserProfileTimezoneWithErrorResponse<T>(User user, string message);
    }
}
