/*
 * Drives the screen where a user enters an email to request a PIN reset. Each accepted edit of
 * EmailAddress refreshes the send command and reruns CanSendEmail. That updates CanSend,
 * EmailError and the error text the view binds to. The send action checks the address again with
 * the same pattern and asks the user service for an activation code. It then either opens the
 * email-sent page with the address or shows an alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class ForgotPinEnterEmailViewModel : BaseViewModel
    {
        private string _emailErrorMessage = AppHelpers.Localized("LoginPMAViewModelEmailReqText");
        private string _emailAddress;
        private bool _canSend;
        private bool _emailError;

        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                // Null and unchanged values are ignored, so no notification or validation runs for
                // them.
                if (value == null)
                    return;

                if (value == _emailAddress)
                    return;

                _emailAddress = value;
                ((Command)CheckEmailAction.Command).ChangeCanExecute();
                OnPropertyChanged(nameof(EmailAddress));

                firstEntry = false;

                CanSendEmail();
            }
        }

       
        /// <summary>
        /// Picks the border color resource from EmailError, for example ErrorBorderColor when the
        /// address failed validation.
        /// </summary>
        public virtual string EmailErrorMatBorderColor => AppHelpers.GetResource(!EmailError ? "NormalBorderColor" : "ErrorBorderColor").ToString();
        
        public bool CanSend
        {
            get => _canSend;
            set
            {
                if (value == _canSend) return;

                _canSend = value;
                OnPropertyChanged(nameof(CanSend));
            }
        }

        public virtual string EmailErrorMessage
        {
            get => _emailErrorMessage;
            set
            {
                if (value == _emailErrorMessage) return;

                _emailErrorMessage = value;
                OnPropertyChanged(nameof(EmailErrorMessage));
            }
        }

        private bool firstEntry = false;
        public virtual bool EmailError
        {
            get => _emailError;
            set
            {
                // While firstEntry is true, changes to the error flag are dropped and no
                // notification is raised.
                if (firstEntry) return; 
                
                _emailError = value;
                OnPropertyChanged(nameof(EmailError));
            }
        }

        private readonly IUserService _userService;
        private readonly IDialogService _dialogService;

		/// <summary>
		/// First resets the message to the required-field text. For a non-empty address,
		/// VerifyEmail then replaces it with the invalid-email text, whatever the result. An empty
		/// or null address returns false and leaves EmailError unchanged. Example: an address the
		/// pattern rejects sets CanSend to false and EmailError to true.
		/// </summary>
		public bool CanSendEmail()
        {
            EmailErrorMessage = AppHelpers.Localized("ForgotPinEnterEmailViewModelEmailReqText");
            
            if (string.IsNullOrEmpty(EmailAddress))
            {
                CanSend = false;
                return false;
            }

			CanSend = !string.IsNullOrEmpty(EmailAddress) && VerifyEmail(EmailAddress);
            EmailError = !CanSend;
            return CanSend;
        }

        public bool VerifyEmail(string email)
        {
            // The address is lowercased because the pattern's letter ranges are lowercase only, so
            // mixed-case input can still match.
            var lowerCaseEmail = email.ToLower();
			var regex = new System.Text.RegularExpressions.Regex(@"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$");
			var match = regex.Match(lowerCaseEmail);
            EmailErrorMessage = AppHelpers.Localized("ForgotPinEnterEmailViewModelInvalidEmailText");

            return match.Success;
        }

        public ForgotPinEnterEmailViewModel(INavigationService navigationService, 
                                            IUserService userService,
                                            IDialogService dialogService) : base(navigationService)
        {
            _dialogService = dialogService;
            _userService = userService;
            // CanSendEmail is the tracker's condition, and it has side effects, so each evaluation
            // also updates CanSend and the error state.
            CheckEmailAction = new ActionTracker(CheckEmailTask, CanSendEmail);
        }

        public  ActionTracker CheckEmailAction { get; }

        private async Task CheckEmailTask()
        {
            //We check email twice just in case
            if(!VerifyEmail(EmailAddress))
            {
                await _dialogService.ShowAlert(AppHelpers.Localized("ForgotPinEmailErrorHeader"), AppHelpers.Localized("ForgotPinEmailErrorMessage"));
                return;
            }
            
            //Error catching version
            var res = await _userService.SendPinResetActivationCodeWithErrorResponse(EmailAddress);

            // Item1 reports success. On failure, an empty Item3 gets the generic localized body;
            // otherwise the service's Item2 text is shown.
            if(res.Item1)
            {
                await Navigation.Push<ForgotPinEmailSentViewModel, string>(EmailAddress);
            }
            else
            {
                if(string.IsNullOrEmpty(res.Item3))
                {
					await _dialogService.ShowAlert(AppHelpers.Localized("ForgotPinEmailErrorHeader"), AppHelpers.Localized("ForgotPinEmailErrorBody"));
				}
				else
                {
					await _dialogService.ShowAlert(AppHelpers.Localized("ForgotPinEmailErrorHeader"), res.Item2);
				}
            }
        }

        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }
    }
}
