/*
 * Handles the step after the reset email, where the user enters the activation code. Both actions
 * are enabled only while ActivationCode is non-empty. EnterPinAction caches the code and passes
 * CreatePinViewModel a reset delegate built from it, so the new PIN is chosen on that page.
 * UpdatePinAction instead submits the code, Pin and PinConfirm directly. On success it records
 * that a PIN exists and shows the success page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels.Login;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
	public class ForgotPinResetViewModel : BaseViewModel<string>
    {
        private string _confirmationCode;
        private string _email;
        private string _pin;
        private string _pinConfirm;


        private IUserService _userService;
		private ICacheService _cacheService;
	    private readonly IDialogService _dialogService;

	    public ActionTracker UpdatePinAction { get; }



	    public string ActivationCode
        {
            get => _confirmationCode;
            set
            {
                SetProperty(ref _confirmationCode, value);
				// IsActivationCodeUpdated is derived from the code, so its change is raised by
				// hand. EnterPinAction's condition also reads the code, so its command is told to
				// re-query.
				OnPropertyChanged(nameof(IsActivationCodeUpdated));
                ((Command)EnterPinAction.Command).ChangeCanExecute();
            }
        }

		public bool IsActivationCodeUpdated
		{
			get => !string.IsNullOrEmpty(ActivationCode);
		}

		public string EmailAddress
        {
            get => _email;
            set
            {
                SetProperty(ref _email, value);
                OnPropertyChanged(nameof(CanEnterPin));
                ((Command)UpdatePinAction.Command).ChangeCanExecute();
            }
        }

        public string Pin
        {
            get => _pin;
            set
            {
                SetProperty(ref _pin, value);
                OnPropertyChanged(nameof(CanEnterPin));
                ((Command)UpdatePinAction.Command).ChangeCanExecute();
            }
        }

        public virtual string PinConfirm
        {
            get => _pinConfirm;
            set
            {
                SetProperty(ref _pinConfirm, value);
                OnPropertyChanged(nameof(CanEnterPin));
                ((Command)UpdatePinAction.Command).ChangeCanExecute();
            }
        }

        public ActionTracker EnterPinAction { get; }

		/// <summary>
		/// Depends only on ActivationCode; Pin, PinConfirm and EmailAddress do not affect it.
		/// </summary>
		public virtual bool CanEnterPin => !string.IsNullOrEmpty(ActivationCode);

		public ForgotPinResetViewModel(INavigationService navigationService,
			IUserService userService,
			IDialogService dialogService,
	        ICacheService cacheService) : base(navigationService)
		{
			_userService = userService;
	        _dialogService = dialogService;
			_cacheService = cacheService;
            // Both trackers share the same condition, so entering a code enables both actions at
            // once.
            EnterPinAction = new ActionTracker(EnterPinTask, () => CanEnterPin);
			UpdatePinAction = new ActionTracker(UpdatePinTask, () =>CanEnterPin);
		}

        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }

		public async Task EnterPinTask()
        {
            // The code is cached before navigation. ResetPin(ActivationCode) then builds the
            // delegate CreatePinViewModel receives as its parameter.
            await _cacheService.SaveVerificationCode(ActivationCode);

            await Navigation.Push<CreatePinViewModel, Func<IUserService, IReadonlyPin, Task<bool>>>(
                CreatePinViewModel.ResetPin(ActivationCode));
		}

        public async Task UpdatePinTask()
        {
			// Returns early without calling the service when no code is entered, even if the task
			// is invoked directly.
			if (!CanEnterPin) return;

			// Item1 reports success. On failure, Item3 decides between the localized message and
			// the service's Item2 text.
			var res = await _userService.ResetPinWithErrorResponse(ActivationCode, Pin, PinConfirm);

            if (res.Item1)
            {
				await _userService.SaveHasPin(true);

                await Navigation.Push<ForgotPinResetSuccessViewModel>();
            }
            else
            {
                if(string.IsNullOrEmpty(res.Item3))
                {
                    await _dialogService.ShowAlert(AppHelpers.Localized("EmailVerificationErrorDialogTitle"), AppHelpers.Localized("EmailVerificationErrorDialogMessage"));
                }
                else
                {
                    await _dialogService.ShowAlert(AppHelpers.Localized("EmailVerificationErrorDialogTitle"), res.Item2);
                }
            }
        }
    }
}
