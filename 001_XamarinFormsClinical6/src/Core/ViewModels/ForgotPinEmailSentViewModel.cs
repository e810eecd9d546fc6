/*
 * Shows the confirmation after a PIN reset email has been sent. Init reads the email from the
 * navigation parameter and formats it into a localized label. NextPage saves that email, then
 * opens either the PMA login page or the code entry page, depending on the main service flag.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
	public class ForgotPinEmailSentViewModel : BaseViewModel<string>
    {
        private readonly IUserService _userService;
        private string _email;

        private string _emailSentLabel;

        public string EmailSentLabel
        {
            get => _emailSentLabel;
            set => SetProperty(ref _emailSentLabel, value);
        }

        public ActionTracker NextPage { get; }

        public ForgotPinEmailSentViewModel(INavigationService navigationService, IUserService userService) : base(navigationService)
        {
            _userService = userService;

            NextPage = new ActionTracker(NextPageTask);
        }

        private async Task NextPageTask()
        {
            // The email is saved before the branch below, so it is stored on both paths.
            await _userService.SaveRegisteredEmail(_email);

			if (MainService.Instance.IsLoginPMA)
				await Navigation.Push<LoginPMAViewModel>();
			else
				await Navigation.Push<ForgotPinResetViewModel, string>(_email);
        }

        protected override async Task InitImplementation()
        {
            _email = InitParam;

            // The localized template takes the email as its only format argument.
            EmailSentLabel = string.Format(AppHelpers.Localized("ForgotPinEmailSent"), _email);

            // Yield keeps the method asynchronous, since it has no other awaited work.
            await Task.Yield();
        }
	}
}
