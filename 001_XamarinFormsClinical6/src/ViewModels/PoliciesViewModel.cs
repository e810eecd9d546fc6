/*
 * Drives the policy acceptance step between login and the main app. Four actions open
 * AboutViewModel modally, each with a different PolicyType. ContinueAction runs only when
 * IsChecked is true. It fetches the profile, records acceptance on the server and in the user
 * service, and stamps the SleepTime setting. It then either offers biometric setup in a modal or
 * goes straight to the main app, closing the dashboard drawer first on every path. Any exception
 * in that flow ends in a generic retry alert.
 */
using System;
using System.Threading.Tasks;
using Clinical6SDK;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Helpers;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    public class PoliciesViewModel : BaseViewModel
    {
        public readonly ICacheService _cacheService;
        public readonly IUserService _userService;
        private bool _isChecked;
        /// <summary>
        /// Set from the constructor; GetUserProfile also overwrites its User with the freshly
        /// fetched one.
        /// </summary>
        public IClinical6Instance clinical6 { get; private set; }

        public ActionTracker TermsAndConditionsAction { get; }
        public ActionTracker PrivacyPolicyAction { get; }
        public ActionTracker PrivacyAntiSpamPolicyAction { get; }
        public ActionTracker AllPrivacyPoliciesAction { get; }
        public ActionTracker ContinueAction { get; }

        public PoliciesViewModel(INavigationService navigationService
                                    ,IUserService userService
                                    , ICacheService cacheService
                                    ,IClinical6Instance clinical6Instance)
            : base(navigationService)
        {
            _userService =  userService;
            _cacheService = cacheService;
            clinical6 = clinical6Instance;
            TermsAndConditionsAction = new ActionTracker(TermsAndConditionsTask, null, ActionTracker<object>.IgnoreErrors);
            PrivacyPolicyAction = new ActionTracker(PrivacyPolicyTask, null, ActionTracker<object>.IgnoreErrors);
            PrivacyAntiSpamPolicyAction = new ActionTracker(PrivacyAntiSpamPolicyTask, null, ActionTracker<object>.IgnoreErrors);
            AllPrivacyPoliciesAction = new ActionTracker(AllPrivacyPoliciesTask, null, ActionTracker<object>.IgnoreErrors);
            ContinueAction = new ActionTracker(ContinueTask, null, ActionTracker<object>.IgnoreErrors);
        }

        /// <summary>
        /// ContinueTask reads this as its gate; change notification fires only when the value
        /// actually differs, so setting true twice raises one event.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        /// <summary>
        /// The four policy tasks differ only in the PolicyType they hand to AboutViewModel, which
        /// is pushed modally over this page.
        /// </summary>
        public async Task  TermsAndConditionsTask()
        {
            var args = new AboutViewModel.InitValues()
            {
                PolicyType = AboutViewModel.PolicyEnum.Terms
            };

            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(args);
        }

        public async Task PrivacyPolicyTask()
        {
            var args = new AboutViewModel.InitValues()
            {
                PolicyType =AboutViewModel.PolicyEnum.Policy
            };

            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(args);
        }

        public async Task ContinueTask()
        {
            // Unchecked means nothing happens: no message and no navigation.
            if (!IsChecked)
            {
                return;
            }
            
            await OnUpdatedtermsComplete();
        }

        protected async Task OnUpdatedtermsComplete()
        {
            try
            {
                var profile = await GetUserProfile();
                // The server update runs only for a profile with a positive Id; a null profile or
                // an Id of 0 skips it without error, and the flow still continues below.
                if (profile != null && profile.Id != null && profile.Id > 0)
                {
                    var userModel = new User()
                    {
                        Id = profile.Id,
                        PrivacyPolicyAcceptedAt = DateTime.UtcNow,
                        TermsOfUseAcceptedAt = DateTime.UtcNow,
                        AntiSpamPolicyAcceptedAt = DateTime.UtcNow,
                        TimeZone = TimeZoneInfo.Local.StandardName
                    };
                    await UpdateUserProfile(userModel);
                }
                // Saved whether or not the server update ran, so a profile without a usable Id
                // still counts as accepted locally.
                await _userService.SaveTermsOfUseAccepted(true);
                // Stores the current UTC time as a tick-count string under SleepTime.
                Settings.SetProperty("SleepTime", DateTime.UtcNow.Ticks.ToString());

                BiometricsSettingsInitValues initSettings;

                bool shouldPromptBiometricsInitially = false;

                // Each flag is read a second time only when the first read is already true, so the
                // local variable ends up equal to the setting either way.
                if (Xamarin.Forms.Clinical6.Core.Helpers.Settings.GetBoleanProperty("isBiometricsActive"))
                {
                    shouldPromptBiometricsInitially = Core.Helpers.Settings.GetBoleanProperty("isBiometricsActive");
                }

                var BiometricsAvailable = await MainService.BiometricsServiceInstance.CanAuthenticate();

                bool isBiometristsSetupAlready = false;
                if (Xamarin.Forms.Clinical6.Core.Helpers.Settings.GetBoleanProperty("isBiometricsAlreadySetup"))
                {
                    isBiometristsSetupAlready = Xamarin.Forms.Clinical6.Core.Helpers.Settings.GetBoleanProperty("isBiometricsAlreadySetup");
                }

                // Offered only when the feature is enabled, biometrics are not yet active, the
                // device can authenticate and setup has not happened. For example, enabled,
                // inactive, available and not set up opens the modal; flipping any one of those
                // goes straight to the main app.
                if (MainService.Instance.IsBiometricsEnabled && !shouldPromptBiometricsInitially && BiometricsAvailable && !isBiometristsSetupAlready)
                {
                    initSettings = new BiometricsSettingsInitValues();

                    // Both callbacks close the drawer, start the main app and then null both
                    // handlers, so neither runs again from this InitValues instance.
                    initSettings.CallBackOnNotNow += async () =>
                    {
                        ((DashboardMasterPage)MainService.HomePage.Value).IsPresented = false;
                        await Navigation.StartMainApp(MainService.HomePage.Value);

                        initSettings.CallBackOnNotNow = null;
                        initSettings.CallBackBiometrisSucess = null;
                    };

                    initSettings.CallBackBiometrisSucess += async (bool sucess) =>
                    {
                        ((DashboardMasterPage)MainService.HomePage.Value).IsPresented = false;
                        await Navigation.StartMainApp(MainService.HomePage.Value);

                        initSettings.CallBackOnNotNow = null;
                        initSettings.CallBackBiometrisSucess = null;
                    };

                    await Navigation.PushModal<BiometricsSettingsViewModel, BiometricsSettingsInitValues>(initSettings);
                }
                else
                {
                    ((DashboardMasterPage)MainService.HomePage.Value).IsPresented = false;
                    await Navigation.StartMainApp(MainService.HomePage.Value);
                }
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert(AppHelpers.Localized("ErrorMessageFriendly"), AppHelpers.Localized("ErrorMessageRetry"), AppHelpers.Localized("DialogOk"));
            }
        }

        /// <summary>
        /// Sends a fixed JSON:API body marking terms, privacy and anti-spam as accepted to
        /// /v3/mobile_users/{userId}. It uses a new JsonApiHttpService built with the cached auth
        /// token and user id; with no cached id, the URL ends in /v3/mobile_users/.
        /// </summary>
        private async Task<User> UpdateUserProfile(User profile)
        {
            var service = new JsonApiHttpService { BaseUrl = EnvironmentConfig.ApiRoot, AuthToken = await _cacheService.GetAuthToken() };

            int? userId = await _cacheService.GetUserId();

            var json = @"{
                    ""data"" : {
                                ""type"" : ""mobile_users"",
                                ""attributes"" :  {""terms_of_use_accepted"":true,""privacy_policy_accepted"":true,""anti_spam_accepted"":true}
                    }
                }";
            return await service.Update<User>(json, new Clinical6SDK.Services.Requests.Options()
            {
                Url = $"/v3/mobile_users/{userId}"
            });
        }

        /// <summary>
        /// Fetches through the Clinical6 instance, keeps the whole user on clinical6.User as a side
        /// effect, and returns only its Profile.
        /// </summary>
        private async Task<Profile> GetUserProfile()
        {
            clinical6.User = await clinical6.GetProfile();
            return clinical6.User.Profile;
        }

        public async Task PrivacyAntiSpamPolicyTask()
        {

            var args = new AboutViewModel.InitValues()
            {
                PolicyType = AboutViewModel.PolicyEnum.AntiSpam
            };

            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(args);
        }

        public async Task AllPrivacyPoliciesTask()
        {
            var args = new AboutViewModel.InitValues()
            {
                PolicyType = AboutViewModel.PolicyEnum.All
            };

            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(args);

        }

        /// <summary>
        /// Nothing to load; the page works from its injected services alone.
        /// </summary>
        protected override Task InitImplementation()
        {
            return Task.CompletedTask;
        }

    }
}
