/*
 * Sign-in with email and password. TryLogin checks the account and signs in; an app overrides it
 * to route the account's registration status first.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    /// <summary>
    /// The sign-in path runs SignInAction, then SignInTask, which checks the email. The overridable
    /// TryLogin comes next, then Login, which asks the user service. Finally the static OpenApp
    /// stores the credentials and picks the start page.
    /// </summary>
    public class LoginPMAViewModel : BaseViewModel
    {
        static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        protected readonly IUserService _userService;
        protected readonly IDialogService _dialogService;
        protected readonly ICacheService _cacheService;
        protected readonly ILanguageService _languageService;
        protected readonly IDeviceInfoService _deviceInfoService;
        protected readonly IPolicyVerificationService _policyVerificationService;

        string _emailAddress;
        string _password;
        string _emailErrorMessage;
        bool _emailError;

        public LoginPMAViewModel(
            INavigationService navigationService,
            IUserService userService,
            IDialogService dialogService,
            ICacheService cacheService,
            ILanguageService languageService,
            IDeviceInfoService deviceService,
            IPolicyVerificationService policyVerificationService) : base(navigationService)
        {
            _userService = userService;
            _dialogService = dialogService;
            _cacheService = cacheService;
            _languageService = languageService;
            _deviceInfoService = deviceService;
            _policyVerificationService = policyVerificationService;
            SignInAction = new ActionTracker(SignInTask, null, ActionTracker.IgnoreErrors);
        }

        public ActionTracker SignInAction { get; }

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (SetProperty(ref _emailAddress, value?.Trim()))
                    EmailError = false;
            }
        }

        public string Password { get => _password; set => SetProperty(ref _password, value); }

        public string EmailErrorMessage { get => _emailErrorMessage; set => SetProperty(ref _emailErrorMessage, value); }

        public bool EmailError
        {
            get => _emailError;
            set
            {
                // The border color is derived from EmailError, so its change is raised by hand
                // right after.
                SetProperty(ref _emailError, value);
                OnPropertyChanged(nameof(EmailErrorMatBorderColor));
            }
        }

        /// <summary>
        /// When neither resource is found, the null-conditional yields null instead of throwing.
        /// </summary>
        public string EmailErrorMatBorderColor => AppHelpers.GetResource(EmailError ? "ErrorBorderColor" : "NormalBorderColor")?.ToString();

        /// <summary>
        /// The localized VersionFormatText supplies the pattern, and the app version fills its
        /// first placeholder.
        /// </summary>
        public string AppVersion => string.Format(AppHelpers.Localized("VersionFormatText"), _deviceInfoService.AppVersion);

        /// <summary>
        /// Opens the policy screen modally with All, so every policy is listed.
        /// </summary>
        public ICommand OnPolicyCommand => new Command(async () =>
            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(new AboutViewModel.InitValues { PolicyType = AboutViewModel.PolicyEnum.All }));

        public ICommand ForgotPasswordCommand => new Command(async () => await Navigation.Push<ForgotPinEnterEmailViewModel>());

        protected override async Task InitImplementation()
        {
            await RefreshScreen();
        }

        // Shows the registered email again and forgets a typed password.
        public virtual async Task RefreshScreen()
        {
            // The stored email is read first; the property updates then run on the main thread
            // because the page is bound to them.
            var email = await _userService.GetRegisteredEmail();
            Device.BeginInvokeOnMainThread(() =>
            {
                // An empty registered email leaves whatever the user typed.
                if (!string.IsNullOrEmpty(email))
                    EmailAddress = email;
                Password = string.Empty;
                EmailError = false;
            });
        }

        // Checks the typed email before anything is sent.
        async Task SignInTask()
        {
            // Because the setter trims, an email of only spaces arrives here empty. Both checks
            // set the message before raising the flag and return before anything reaches the
            // server.
            if (string.IsNullOrEmpty(EmailAddress))
            {
                EmailErrorMessage = AppHelpers.Localized("LoginPMAViewModelEmailReqText");
                EmailError = true;
                return;
            }
            if (!EmailPattern.IsMatch(EmailAddress))
            {
                EmailErrorMessage = AppHelpers.Localized("ForgotPinEnterEmailViewModelInvalidEmailText");
                EmailError = true;
                return;
            }
            await TryLogin();
        }

        /// <summary>
        /// Overridable hook between validation and Login; by default it only signs in.
        /// </summary>
        public virtual async Task TryLogin()
        {
            await Login();
        }

        // Signs in with the typed email and password. A refusal goes to the page for its reason;
        // a first sign-in goes to the policies, a later one to the dashboard.
        public virtual async Task Login()
        {
            // Item1 reports success; Item2 carries the server's reason code when the sign-in is
            // refused.
            var result = await _userService.ValidateEmailAndPinWitErrorResponse(EmailAddress, Password);
            if (!result.Item1)
            {
                // Locked and expired accounts get their own pages, a disabled account gets an
                // alert, and any other reason, including none, shows the invalid-credentials
                // alert.
                switch (result.Item2)
                {
                    case "locked":
                        await Navigation.Push<LockedViewModel>();
                        break;
                    case "password_expired":
                        await Navigation.Push<PasswordExpiredViewModel>();
                        break;
                    case "disabled":
                        await _dialogService.ShowAlert(AppHelpers.Localized("ErrorMessageFriendly"), AppHelpers.Localized("EmailEntryViewModelAccountDisabledMsg"));
                        break;
                    default:
                        await _dialogService.ShowAlert(AppHelpers.Localized("InvalidCredentialsTitle"), AppHelpers.Localized("InvalidCredentialsBody"));
                        break;
                }
                return;
            }

            // Passes the typed email and password on, so OpenApp stores exactly what was accepted.
            await OpenApp(Navigation, _policyVerificationService, EmailAddress, Password);
        }

        // After a sign-in: a first one goes to the policies, a later one to the dashboard.
        public static async Task OpenApp(INavigationService navigation, IPolicyVerificationService policyVerificationService, string email, string password)
        {
            // Kept for the automatic sign-in after the phone's biometric check, and for Home's
            // registration status.
            await SecureStorage.SetAsync("UserPin", password);
            // Also marks the user as signed in and records the sign-in moment as UTC ticks in
            // string form.
            await SecureStorage.SetAsync("NewSavedEmail", email);
            Settings.SetBoleanProperty("IsLoginIn", true);
            Settings.SetProperty("SleepTime", DateTime.UtcNow.Ticks.ToString());

            // The fresh profile decides the route: users who have not accepted the policies start
            // at PoliciesViewModel in the login navigation.
            var clinical6 = new Clinical6Instance();
            clinical6.User = await clinical6.GetProfile();
            if (policyVerificationService.PoliciesAccepted(clinical6.User))
                await navigation.StartMainApp(MainService.HomePage.Value);
            else
                await navigation.StartLogin<PoliciesViewModel>();
        }
    }
}
