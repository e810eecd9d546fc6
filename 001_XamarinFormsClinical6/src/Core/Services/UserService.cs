/*
 * The account calls against the study API, keeping their results in the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK;
using Clinical6SDK.Common.Exceptions;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Models.Responses;
using Clinical6SDK.Services;
using JsonApiSerializer;
using JsonApiSerializer.JsonApi;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class UserService : IUserService
    {
        readonly ICacheService _cacheService;
        readonly IApiRequestFactory _apiRequestFactory;
        readonly IClinical6Instance _clinical6;

        public UserService(ICacheService cacheService, IApiRequestFactory apiRequestFactory, IClinical6Instance clinical6)
        {
            _cacheService = cacheService;
            _apiRequestFactory = apiRequestFactory;
            _clinical6 = clinical6;
        }

        async Task<Clinical6MobileUserService> Api()
        {
            // A new API service is built for each call and carries the token cached at that
            // moment, so calls after sign-in use the session token.
            return new Clinical6MobileUserService { BaseUrl = EnvironmentConfig.ApiRoot, AuthToken = await _cacheService.GetAuthToken() };
        }

        public async Task<bool> GetAccessToken()
        {
            try
            {
                // The device is registered with the app's mobile application key and the platform
                // name in lower case (for example "android"), and the reply carries the access
                // token.
                var device = await new JsonApiHttpService { BaseUrl = EnvironmentConfig.ApiRoot }.Update(new Clinical6SDK.Helpers.Device
                {
                    MobileApplicationKey = EnvironmentConfig.MobileApplicationKey,
                    Technology = Device.RuntimePlatform.ToLower(),
                    AppVersion = "1.0"
                });
                // A reply without a token counts as failure, and nothing is cached.
                if (string.IsNullOrEmpty(device?.AccessToken))
                    return false;
                // The device id and the token are cached together, and only on success.
                await _cacheService.SaveDeviceId(device.Id);
                await _cacheService.SaveAuthToken(device.AccessToken);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends as false after its message is logged, so callers see only the
                // bool.
                Console.WriteLine($"GetAccessToken Exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Only the presence of a non-empty cached token is checked, not whether the server still
        /// accepts it.
        /// </summary>
        public async Task<bool> HasAccessToken() => !string.IsNullOrEmpty(await _cacheService.GetAuthToken());

        public Task<string> GetRegisteredEmail() => _cacheService.GetRegisteredEmail();

        public Task SaveRegisteredEmail(string email) => _cacheService.SaveRegisteredEmail(email);

        public Task SaveHasPin(bool hasPin) => _cacheService.SaveHasPin(hasPin);

        public Task<bool> GetHasPin() => _cacheService.GetHasPin();

        public Task<bool> GetTermsOfUseAccepted() => _cacheService.GetTermsOfUseAccepted();

        public Task SaveTermsOfUseAccepted(bool accepted) => _cacheService.SaveTermsOfUseAccepted(accepted);

        public Task<int?> GetUserId() => _cacheService.GetUserId();

        public async Task<RegistrationStatus> GetRegistrationStatus(string email)
        {
            try
            {
                // The request body comes from the factory, which trims the email.
                var response = await (await Api()).GetRegistrationStatusWithResponse<DocumentRoot<ResgistrationStatusResponse>>(_apiRequestFactory.GetRegistrationStatusRequest(email));
                // A meta password_set of "false" (compared case-insensitively) is checked first,
                // so such an account counts as New even when its data says disabled.
                if (response.Meta?["password_set"]?.ToString().ToLower() == "false")
                    return RegistrationStatus.New;
                // Otherwise a data value of "disabled" gives Disabled, and any other value or
                // missing data gives Existing.
                return response.Data?.Value == "disabled" ? RegistrationStatus.Disabled : RegistrationStatus.Existing;
            }
            catch (Clinical6ServerException)
            {
                // Every server error is reported as Invalid; other exceptions reach the caller.
                return RegistrationStatus.Invalid;
            }
        }

        // Accepts the invitation a new participant was mailed.
        // Accepting the invitation signs the new participant in; the session is kept as at sign-in.
        public async Task<bool> VerifyEmail(string invitation, string email)
        {
            try
            {
                // The invitation is sent as a PATCH whose body carries the email and the token;
                // the user in the reply is then kept as the session.
                var user = await (await Api()).Send<User>(new HttpMethod("PATCH"), "/v3/mobile_users/invitation", JsonApiConvert.Serialize(new { type = "invitations", email, invitation_token = invitation }));
                await KeepSession(user);
                return true;
            }
            catch (Clinical6ServerException)
            {
                // Only server errors become false, including one raised by KeepSession after the
                // token was already saved; other exceptions propagate.
                return false;
            }
        }

        // Sets the signed-in participant's first password.
        public async Task<Tuple<bool, string, string>> CreatePasswordWithErrorResponse(string password)
        {
            // The id comes from the cache, so this needs an earlier sign-in or VerifyEmail that
            // stored it; a null id gives "/v3/mobile_users/".
            var userId = await _cacheService.GetUserId();
            // The password is also sent as its own confirmation.
            return await Send($"/v3/mobile_users/{userId}", new PasswordReset { Type = "mobile_users", Password = password, PasswordConfirmation = password }, new HttpMethod("PATCH"));
        }

        public async Task<Tuple<bool, string, string>> SendPinResetActivationCodeWithErrorResponse(string email)
        {
            // Only the email is set for this request; the other PasswordReset fields keep their
            // defaults.
            return await Send("/v3/mobile_users/reset_password", new PasswordReset { Email = email }, HttpMethod.Post);
        }

        public async Task<Tuple<bool, string, string>> ResetPinWithErrorResponse(string code, string pin, string pinConfirmation)
        {
            // The mailed code is sent as the reset token.
            return await Send("/v3/mobile_users/reset_password", new PasswordReset { ResetPasswordToken = code, Password = pin, PasswordConfirmation = pinConfirmation }, new HttpMethod("PATCH"));
        }

        // Sends an account request; a refusal gives the server's error detail and code.
        async Task<Tuple<bool, string, string>> Send(string url, object body, HttpMethod method)
        {
            try
            {
                // The reply body is not read; getting past this call without an exception counts
                // as success.
                await (await Api()).SendRaw(method, url, JsonApiConvert.Serialize(body));
                return Tuple.Create(true, (string)null, (string)null);
            }
            catch (Clinical6ServerException ex)
            {
                // Only the first server error is reported, with its Detail as Item2 and its Title
                // as Item3; with no errors both are null.
                var error = ex.Errors.FirstOrDefault();
                return Tuple.Create(false, error?.Detail, error?.Title);
            }
        }

        // Signs in and keeps what the app's pages read about the user: the token, the user id, the
        // signed-in user, and the "SiteMember" and "Site.Id" properties. Item2 is the server's error
        // code word when it refuses (invalid_credentials, locked, password_expired, disabled).
        public async Task<Tuple<bool, string>> ValidateEmailAndPinWitErrorResponse(string email, string pin)
        {
            try
            {
                // The session body reuses PasswordReset with type "sessions" and sends the pin as
                // the password.
                var session = new PasswordReset { Type = "sessions", Email = email, Password = pin };
                var user = await (await Api()).Send<User>(HttpMethod.Post, "/v3/mobile_users/sessions", JsonApiConvert.Serialize(session));
                await KeepSession(user);
                return Tuple.Create(true, (string)null);
            }
            catch (Clinical6ServerException ex)
            {
                // Item2 is the Title of the first server error, or null when there is none.
                return Tuple.Create(false, ex.Errors.FirstOrDefault()?.Title);
            }
        }

        async Task KeepSession(User user)
        {
            // The token and user id must be cached first: Api() reads the token and GetSites reads
            // the user id from the cache.
            await _cacheService.SaveAuthToken(user.AuthenticationToken);
            await _cacheService.SaveUserId(user.Id);
            _clinical6.User = user;
            // SiteMember is stored as 0 when the user has no site member.
            Application.Current.Properties["SiteMember"] = user.SiteMember?.Id ?? 0;
            await GetSites();
        }

        // Keeps the id of the user's site as the "Site.Id" property.
        public async Task GetSites()
        {
            var userId = await _cacheService.GetUserId();
            var sites = await (await Api()).Send<List<Site>>(HttpMethod.Get, $"/v3/mobile_users/{userId}/sites", null);
            // Only the first site's id is kept; with no sites, any earlier "Site.Id" stays.
            if (sites?.Count > 0)
                Application.Current.Properties["Site.Id"] = sites[0].Id;
            // Properties are saved even when no site was found, which also persists the SiteMember
            // value set by KeepSession.
            await Application.Current.SavePropertiesAsync();
        }

        // Sends the time zone of the user's profile (the user's Id is the profile's).
        public async Task<T> UpdateUserProfileTimezoneWithErrorResponse<T>(User user, string message)
        {
            // The profile sent carries only the id and the time zone.
            var profile = new Profile { Id = user.Id ?? 0, TimeZone = user.TimeZone };
            var result = await (await Api()).Send<T>(new HttpMethod("PATCH"), $"/v3/profiles/{user.Id}", JsonApiConvert.Serialize(profile));
            // The message is written only after the PATCH succeeds, because a failure throws
            // before this line.
            Console.WriteLine(message);
            return result;
        }
    }
}
