/*
 * Routes a login attempt according to the registration status the server reports for the entered
 * email. GetRegistrationStatus builds a request through the injected factory, calls the mobile
 * user service with the cached auth token, and reduces the reply to one status word: "new" when
 * the password_set meta is false, the server's status value otherwise, or "invalid" after a client
 * error. TryLogin may first point the API root at another endpoint for one fixed email, then
 * fetches the status and adjusts it for a pending PIN reset. It stores the email and status, then
 * shows an alert, opens the disabled-account page, or saves user flags and calls the base Login.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Clinical6SDK.Common.Exceptions;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using JsonApiSerializer.JsonApi;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.Models.Responses;
using Xamarin.Forms.Clinical6.ViewModels;

namespace RalveRa.ViewModels
{
    public class LoginPMARenderViewModel : LoginPMAViewModel
    {
        /// <summary>
        /// Used only by GetRegistrationStatus to build the status request.
        /// </summary>
        private readonly IApiRequestFactory _apiRequestFactory;

        public LoginPMARenderViewModel(
            INavigationService navigationService,
            IUserService userService,
            IDialogService dialogService,
            ICacheService cacheService,
            IDeviceInfoService deviceService,
            ILanguageService languageService,
            IApiRequestFactory apiRequestFactory,
            IPolicyVerificationService policyVerificationService) : base(navigationService, userService, dialogService, cacheService, languageService, deviceService, policyVerificationService)
        {
            _apiRequestFactory = apiRequestFactory;
        }

        /// <summary>
        /// Completes at once, so no initialization work runs for this view model.
        /// </summary>
        protected override Task InitImplementation()
        {
            return Task.CompletedTask;
        }

        public async Task<string> GetRegistrationStatus(string emailAddress)
        {
            try
            {
                var request = _apiRequestFactory.GetRegistrationStatusRequest(emailAddress);
                // A new service is built on each call, and it reads EnvironmentConfig.ApiRoot at
                // that moment, so the endpoint switch made earlier in TryLogin already applies
                // here.
                var api = new Clinical6MobileUserService { BaseUrl = EnvironmentConfig.ApiRoot };
                api.AuthToken = await _cacheService.GetAuthToken();
                try
                {
                    var response = await api.GetRegistrationStatusWithResponse<DocumentRoot<ResgistrationStatusResponse>>(request);
                    try
                    {
                        // A missing password_set key defaults to false and so also yields "new".
                        // The bool is compared as lowered text: false gives "False", then "false",
                        // then "new"; true returns Data.Value.
                        var metaCheck = response.Meta.GetOrDefault("password_set", false).ToString().ToLower();
                        Console.WriteLine(metaCheck);
                        if (metaCheck.Equals("false"))
                            return "new";
                        else
                            return response.Data.Value;
                    }
                    catch
                    {
                        // If reading the meta throws, the raw status value from the response is
                        // used instead.
                        return response.Data.Value;
                    }
                }
                catch (Clinical6ServerException e) when (e.StatusCode < 500) { }
            }
            catch (Clinical6ServerException e) when (e.StatusCode < 500) { }
            return "invalid";
        }

        public override async Task TryLogin()
        {
            try
            {
                var email = EmailAddress;
                // The match is exact and case-sensitive on the EmailAddress property.
                if (EmailAddress == "reviewer@demo.example")
                {
                    var appSettings = new List<AppSettings>();
                    var urlEndpoint = "https://study-uat.example";
                    // Both the client singleton and the environment root get the new endpoint, and
                    // it is then saved as study settings with the application key.
                    ClientSingleton.Instance.BaseUrl = EnvironmentConfig.ApiRoot = urlEndpoint;
                    appSettings.Add(new AppSettings { Id = "BaseUrl", SettingsAttributes = new SettingsAttributes { Value = ClientSingleton.Instance.BaseUrl } });
                    appSettings.Add(new AppSettings { Id = "MobileApplicationKey", SettingsAttributes = new SettingsAttributes { Value = EnvironmentConfig.MobileApplicationKey } });
                    await _cacheService.SaveAPIStudySettings(appSettings);
                    ClientSingleton.Instance.VerificationCodeUrl = urlEndpoint;
                }

                var status = await GetRegistrationStatus(email);

                // A "new" account whose email equals the stored PinResetEmail is treated as
                // "existing". For example, a user resetting a PIN whose password is not set yet
                // still goes on to Login.
                if (status == "new" && Application.Current.Properties.ContainsKey("PinResetEmail"))
                {
                    var passwordResetEmail = Application.Current.Properties["PinResetEmail"].ToString();
                    if (email == passwordResetEmail)
                    {
                        status = "existing";
                    }
                }
                try
                {
                    // A SecureStorage failure is only logged, so the login flow continues.
                    await SecureStorage.SetAsync("NewSavedEmail", email);
                }
                catch (Exception ssEx)
                {
                    Console.WriteLine(ssEx);
                }
                Application.Current.Properties["status"] = status.ToLower();

                // Matching is done on the lowercased status, so the server's casing does not
                // matter.
                switch (status.ToLower())
                {
                    case "disabled":
                        await _dialogService.ShowAlert(AppHelpers.Localized("ErrorMessageFriendly"),
                            AppHelpers.Localized("EmailEntryViewModelAccountDisabledMsg"));
                        return;
                    case "withdrawn":
                    case "screening_failed":
                    case "inactive":
                    case "study_complete":
                        await Navigation.Push<DisabledAccountViewModel>();
                        return;
                    case "invalid":
                        await _dialogService.ShowAlert(
                          AppHelpers.Localized("LoginPMAViewModelAlertHeaderText"),
                          AppHelpers.Localized("LoginPMAViewModelRemainingAtemptTextBody"));
                        return;
                    case "existing":
                    case "pre_screening":
                    case "surveillance":
                    case "ili_condition":
                    case "ili_inactive":
                    case "consent":
                    case "active":
                    case "new":
                    case "screening":
                    case "eot_without_imp":
                    case "end_of_treatment_without_imp":
                    case "eot":
                    case "end_of_treatment":
                    case "randomized":
                    case "consenting":
                        // These flags are saved before the base Login is called.
                        await _userService.SaveRegisteredEmail(email);
                        await _userService.SaveTermsOfUseAccepted(true);
                        await _userService.SaveHasPin(true);
                        await Login();
                        return;
                    // Any unlisted status leaves the switch and gets the invalid-credentials alert
                    // below.
                    default:
                        break;
                }
                await _dialogService.ShowAlert(
                    AppHelpers.Localized("InvalidCredentialsTitle"),
                    AppHelpers.Localized("InvalidCredentialsBody"));
            }
            catch (Exception ex)
            {
                // Any exception here, including 5xx errors from the status call, is logged and
                // shown as a generic retry alert.
                Console.WriteLine($"TryLogin Exception: {ex}");
                await _dialogService.ShowAlert(AppHelpers.Localized("ErrorMessageFriendly"), AppHelpers.Localized("ErrorMessageRetry"));
            }            
        }
    }
}
