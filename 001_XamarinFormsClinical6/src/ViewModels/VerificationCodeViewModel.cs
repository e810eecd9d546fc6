/*
 * Turns a verification code into an API environment before login. Editing the code clears any
 * earlier error and refreshes the command's can-execute state. VerificationTask asks
 * VerificationCodeService for a hostname; on success it caches that hostname as the base URL with
 * the application key and starts login at AppInitViewModel. An empty hostname, or a failure while
 * online, flags the code, while an offline failure shows a no-internet alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Clinical6SDK;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    public class VerificationCodeViewModel : BaseViewModel
    {
        private readonly ICacheService _cacheService;
        private string _verificationCode;
        private bool _verificationCoderror;
        /// <summary>
        /// One service per view model, created here rather than injected.
        /// </summary>
        private VerificationCodeService verificationCodeService = new VerificationCodeService();


        public virtual ActionTracker VerificationAction { get; }

        public VerificationCodeViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService)
        {
            _cacheService = cacheService;
            // The command is enabled only while CanContinueAction returns true, which the
            // VerificationCode setter re-evaluates on each change.
            VerificationAction = new ActionTracker(async () => await VerificationTask(), () => CanContinueAction());
        }

        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }

        public virtual string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                if (value == _verificationCode) return;
                // Any edit clears the error first, so a code rejected earlier becomes submittable
                // again once it changes.
                VerificationCoderror = false;
                _verificationCode = value;
                CheckVerificationCodeError();
                ((Command)VerificationAction.Command).ChangeCanExecute();
                OnPropertyChanged(nameof(VerificationCode));
            }
        }

        public virtual bool VerificationCoderror
        {
            get { return _verificationCoderror; }
            set
            {
                if (value == _verificationCoderror) return;
                _verificationCoderror = value;
                OnPropertyChanged(nameof(VerificationCoderror));
                // The border colour depends on this flag, so it is notified at the same time.
                OnPropertyChanged(nameof(VerificationCodeMatBorderColor));
            }
        }

        /// <summary>
        /// For example, an empty code gives false, "AB12" with no error gives true, and after a
        /// rejection it stays false until the code is edited.
        /// </summary>
        public virtual bool CanContinue => !VerificationCoderror && !string.IsNullOrEmpty(VerificationCode);

        public virtual bool CanContinueAction()
        {
            return CanContinue;
        }

        public virtual void CheckVerificationCodeError()
        {
            OnPropertyChanged(nameof(CanContinue));
        }

        public virtual string VerificationCodeMatBorderColor => AppHelpers.GetResource( VerificationCoderror ? "ErrorBorderColor" :  "NormalBorderColor").ToString();

        public String VerificationCodeErrorColor
        {
            get
            {
                // Returns the error colour only while the code is null or empty, and an empty
                // string otherwise.
                if (!String.IsNullOrEmpty(VerificationCode))
                {
                    return String.Empty;
                }

                return AppHelpers.GetResource("ErrorBorderColor").ToString();
            }
        }

        private async Task SaveEnvironment(string ApiRoot)
        {
            var list = new List<AppSettings>();

            // The shared client's BaseUrl is set first, and its value is copied into the cached
            // list alongside EnvironmentConfig.MobileApplicationKey.
            ClientSingleton.Instance.BaseUrl = ApiRoot;

            list.Add(new AppSettings()
            {
                Id = "BaseUrl",
                SettingsAttributes = new SettingsAttributes()
                {
                    Value = ClientSingleton.Instance.BaseUrl
                }
            });

            list.Add(new AppSettings()
            {
                Id = "MobileApplicationKey",
                SettingsAttributes = new SettingsAttributes()
                {
                    Value = EnvironmentConfig.MobileApplicationKey
                }
            });

            await _cacheService.SaveAPIStudySettings(list);
        }

        public virtual async Task VerificationTask()
        {
            // Returns without a request while the code is empty or flagged.
            if (!CanContinue) return;
            try
            {
                var response = await verificationCodeService.GetHostname(VerificationCode);
                if ((response == null) || (response.Hostname == null) || (response.Hostname.Equals("")))
                {
                    VerificationCoderror = true;
                }
                else
                {
                    await SaveEnvironment(response.Hostname);
                    await Navigation.StartLogin<AppInitViewModel>();
                }
            }
            catch
            {
                NetworkAccess accessType = Connectivity.NetworkAccess;
                if (accessType == NetworkAccess.Internet || accessType == NetworkAccess.ConstrainedInternet)
                {
                    VerificationCoderror = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppHelpers.Localized("NoInternetErrorTitle"), AppHelpers.Localized("NoInternetErrorMessage"), AppHelpers.Localized("DialogOk"));
                }
            }
        }
        
    }
}
