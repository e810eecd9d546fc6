/*
 * Drives a remote consent screen for one consent grant passed in at init. A command either reports
 * the grant's error or opens its signing URL in a web view. Closing that web view triggers a check
 * of the user's remaining consent strategies. If no strategies remain, the user moves to the
 * completion page; otherwise the user stays here. The view binds to Url, CanShowWebView,
 * CanShowProgressIndicator and IsWebViewClosing, and each raises its own change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class RemoteConsentViewModel : BaseViewModel<Clinical6SDK.Models.ConsentGrants>
    {
        public readonly IUserService _userService;
        public readonly ICacheService _cacheService;
        
        /// <summary>
        /// Set from InitParam in InitImplementation; the signing command reads it, so the command
        /// must run after init.
        /// </summary>
        private Clinical6SDK.Models.ConsentGrants selectedConsentGrant;

        private string url;
        private bool isWebViewClosing;
        private bool canShowWebView;
        private bool canShowProgressIndicator;

        public Clinical6SDK.Helpers.Profile CurrentUserProfile
        {
            get { return clinical6.User?.Profile; }
        }

        /// <summary>
        /// Each view model creates its own SDK instance, and both CurrentUserProfile and
        /// GetAvailableStrategies read its User; CurrentUserProfile yields null when User is null.
        /// </summary>
        public Clinical6SDK.Clinical6Instance clinical6 { get; private set; } = new Clinical6SDK.Clinical6Instance();

        public ICommand StartConsentSigningCommand
        {
            get
            {
                return new Command(() =>
                {
                    // A grant with an error response never opens the web view; the alert is
                    // marshalled to the main thread and the command returns at once.
                    if (selectedConsentGrant.ErrorResponse != null)
                    {
                        Device.BeginInvokeOnMainThread(async () => {
                            // If the error list or its first entry's detail list is empty,
                            // FirstOrDefault yields null and the member access throws, so the
                            // catch shows a generic phone-number message instead.
                            try
                            {
                                await Application.Current.MainPage.DisplayAlert(
                                    AppHelpers.Localized("InvalidPhoneNumber"),
                                    selectedConsentGrant.ErrorResponse.Errors.FirstOrDefault().DetailErros.FirstOrDefault(),
                                    AppHelpers.Localized("DialogOk"));
                            }
                            catch
                            {
                                await Application.Current.MainPage.DisplayAlert(
                                    AppHelpers.Localized("InvalidPhoneNumber"),
                                    AppHelpers.Localized("ConsentErrorPhoneMessage"),
                                    AppHelpers.Localized("DialogOk"));
                            }
                        });

                        return;
                    }

                    CanShowWebView = true;
                    Url = selectedConsentGrant.SignUrl;
                });
            }
        }

        public string Url
        {
            get { return url; }
            set
            {
                url = value;
                OnPropertyChanged("Url");
            }
        }

        public bool IsWebViewClosing
        {
            get { return isWebViewClosing; }
            set
            {
                isWebViewClosing = value;
                OnPropertyChanged("IsWebViewClosing");

                // Any write, true or false, hides the web view; only true starts the strategy
                // check, which is not awaited, so the setter returns before the check ends.
                CanShowWebView = false;
                if (IsWebViewClosing)
                {
                    CheckConsentGrants().GetAwaiter();
                }
            }
        }

        public bool CanShowWebView
        {
            get { return canShowWebView; }
            set
            {
                canShowWebView = value;
                OnPropertyChanged("CanShowWebView");
            }
        }

        public bool CanShowProgressIndicator
        {
            get { return canShowProgressIndicator; }
            set
            {
                canShowProgressIndicator = value;
                OnPropertyChanged("CanShowProgressIndicator");
            }
        }

        public RemoteConsentViewModel(INavigationService navigationService,
            IUserService userService, ICacheService cacheService) : base(navigationService)
        {
            _userService = userService;
            _cacheService = cacheService;
        }

        protected override async Task InitImplementation()
        {
            this.selectedConsentGrant = this.InitParam;
            CanShowProgressIndicator = false;
        }

        private async Task CheckConsentGrants()
        {
            try
            {
                CanShowProgressIndicator = true;

                // One retry: if strategies remain on the first fetch, it waits two seconds and
                // fetches again. Example: 1 strategy, then 0 after the delay, navigates to the
                // completed page; 1 then 1 leaves the user here with the progress indicator
                // hidden.
                var strategies = await GetAvailableStrategies();
                if (strategies.Any())
                {
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    strategies = await GetAvailableStrategies();
                }

                CanShowProgressIndicator = false;
                if (strategies.Any())
                {
                    return;
                }

                await this.Navigation.Push<RemoteConsentCompletedViewModel>();
            }
            catch (Exception)
            {
                // A failure in either fetch or in the navigation hides the progress indicator and
                // shows a retry alert.
                CanShowProgressIndicator = false;
                await Application.Current.MainPage.DisplayAlert(AppHelpers.Localized("ErrorMessageFriendly"), AppHelpers.Localized("ErrorMessageRetry"), AppHelpers.Localized("DialogOk"));
            }
        }

        private async Task<IEnumerable<Clinical6SDK.Models.ConsentAvailableStrategyModel>> GetAvailableStrategies()
        {
            // Asks the SDK for the current user's children of the consent-available-strategy type,
            // using a fresh model instance only to read its Type.
            return await clinical6
                .GetChildren<System.Collections.Generic.List<Clinical6SDK.Models.ConsentAvailableStrategyModel>>(clinical6.User, new Clinical6SDK.Models.ConsentAvailableStrategyModel().Type);
        }
    }
}
