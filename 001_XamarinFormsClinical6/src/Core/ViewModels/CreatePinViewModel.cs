/*
 * Choosing a new password, typed twice: InitParam is what to do with it (set it as a new
 * participant's first password, or reset it with a mailed code). A new participant is then signed
 * in; a reset ends on the reset-success page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.ViewModels.Login;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class CreatePinViewModel : BaseViewModel<Func<IUserService, IReadonlyPin, Task<bool>>>, IReadonlyPin
    {
        readonly IUserService _userService;
        readonly IDialogService _dialogService;
        readonly IPolicyVerificationService _policyVerificationService;
        string _pin;
        string _pinConfirm;

        public CreatePinViewModel(INavigationService navigationService, IUserService userService, IDialogService dialogService, IPolicyVerificationService policyVerificationService) : base(navigationService)
        {
            _userService = userService;
            _dialogService = dialogService;
            _policyVerificationService = policyVerificationService;
            CreatePinAction = new ActionTracker(CreatePinTask);
        }

        public string Pin { get => _pin; set => SetProperty(ref _pin, value); }

        public string PinConfirm { get => _pinConfirm; set => SetProperty(ref _pinConfirm, value); }

        public ActionTracker CreatePinAction { get; }

        // Keeps the chosen password on the phone and sets it on the server as the participant's first one.
        public static async Task<bool> SetPinNormally(IUserService userService, IReadonlyPin pin)
        {
            if (!(await userService.CreatePasswordWithErrorResponse(pin.Pin)).Item1)
                return false;
            await Xamarin.Essentials.SecureStorage.SetAsync("AppPin", pin.Pin);
            await userService.SaveHasPin(true);
            return true;
        }

        // Sets the chosen PIN with the reset code the user was sent.
        public static Func<IUserService, IReadonlyPin, Task<bool>> ResetPin(string code)
        {
            return async (userService, pin) => (await userService.ResetPinWithErrorResponse(code, pin.Pin, pin.Pin)).Item1;
        }

        protected override Task InitImplementation() => Task.CompletedTask;

        async Task CreatePinTask()
        {
            if (string.IsNullOrEmpty(Pin) || Pin != PinConfirm)
            {
                await _dialogService.ShowAlert(AppHelpers.Localized("CreatePinMismatchErrorDialogTitle"), AppHelpers.Localized("CreatePinMismatchErrorDialogMessage"));
                return;
            }
            if (!await InitParam(_userService, this))
            {
                await _dialogService.ShowAlert(AppHelpers.Localized("CreatePinErrorDialogTitle"), AppHelpers.Localized("EmailVerificationErrorDialogMessage"));
                return;
            }
            if (InitParam == (Func<IUserService, IReadonlyPin, Task<bool>>)SetPinNormally)
            {
                var email = await _userService.GetRegisteredEmail();
                if ((await _userService.ValidateEmailAndPinWitErrorResponse(email, Pin)).Item1)
                    await LoginPMAViewModel.OpenApp(Navigation, _policyVerificationService, email, Pin);
            }
            else
            {
                await Navigation.Push<ForgotPinResetSuccessViewModel>();
            }
        }
    }
}
