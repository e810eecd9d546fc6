/*
 * Signing in with the password alone, for a participant whose email the app already knows (from
 * an invitation link, or the email step): a wrong password shows its error.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    /// <summary>
    /// EmailEntryViewModel passes this with AlreadyRegistered set to true.
    /// </summary>
    public class PinEntryNavigationParams
    {
        public bool AlreadyRegistered { get; set; }
    }

    public class PinEntryViewModel : BaseViewModel<PinEntryNavigationParams>
    {
        readonly IUserService _userService;
        readonly IDialogService _dialogService;
        readonly IPolicyVerificationService _policyVerificationService;
        string _email;
        string _pin;

        public PinEntryViewModel(INavigationService navigationService, IUserService userService, IDialogService dialogService, IPolicyVerificationService policyVerificationService) : base(navigationService)
        {
            _userService = userService;
            _dialogService = dialogService;
            _policyVerificationService = policyVerificationService;
            LoginAction = new ActionTracker(LoginTask);
            // Forgot password starts the reset at its email step.
            ForgotPinAction = new ActionTracker(() => Navigation.Push<ForgotPinEnterEmailViewModel>());
        }

        public string EmailAddress { get => _email; set => SetProperty(ref _email, value); }

        public string Pin { get => _pin; set => SetProperty(ref _pin, value); }

        public ActionTracker LoginAction { get; }

        public ActionTracker ForgotPinAction { get; }

        protected override async Task InitImplementation()
        {
            // The email is read back from storage; EmailEntryViewModel saves it before opening
            // this page.
            EmailAddress = await _userService.GetRegisteredEmail();
        }

        async Task LoginTask()
        {
            // Only Item1, the success flag, is used; the rest of the response is not read here.
            var result = await _userService.ValidateEmailAndPinWitErrorResponse(EmailAddress, Pin);
            if (!result.Item1)
            {
                // Any failure shows the incorrect-password dialog, whatever its cause.
                await _dialogService.ShowAlert(AppHelpers.Localized("IncorrectPassword"), AppHelpers.Localized("PasswordYouEnteredIncorrect"));
                return;
            }
            // On success the app is opened with the same email and password that were validated.
            await LoginPMAViewModel.OpenApp(Navigation, _policyVerificationService, EmailAddress, Pin);
        }
    }

    /*
     * The email step of signing in without the password page: a known account goes on to the
     * password, a disabled or unknown one shows why not.
     */
    public class EmailEntryViewModel : BaseViewModel
    {
        readonly IUserService _userService;
        readonly IDialogService _dialogService;
        string _email;

        public EmailEntryViewModel(INavigationService navigationService, IUserService userService, IDialogService dialogService) : base(navigationService)
        {
            _userService = userService;
            _dialogService = dialogService;
            NextAction = new ActionTracker(NextTask);
        }

        public string EmailAddress { get => _email; set => SetProperty(ref _email, value); }

        public ActionTracker NextAction { get; }

        protected override Task InitImplementation() => Task.CompletedTask;

        async Task NextTask()
        {
            // The status decides between going on to the password and showing an error.
            var status = await _userService.GetRegistrationStatus(EmailAddress);
            if (status == RegistrationStatus.Existing)
            {
                // Saved before the push, because PinEntryViewModel's InitImplementation reads the
                // email back from storage.
                await _userService.SaveRegisteredEmail(EmailAddress);
                await Navigation.Push<PinEntryViewModel, PinEntryNavigationParams>(new PinEntryNavigationParams { AlreadyRegistered = true });
            }
            else
            {
                // Disabled gets its own message; any other status that is not Existing shows the
                // forgot-password email error.
                await _dialogService.ShowAlert(AppHelpers.Localized("ErrorMessageFriendly"), AppHelpers.Localized(status == RegistrationStatus.Disabled ? "EmailEntryViewModelAccountDisabledMsg" : "ForgotPinEmailErrorMessage"));
            }
        }
    }
}
