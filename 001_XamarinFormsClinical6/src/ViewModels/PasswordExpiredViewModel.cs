/*
 * Backs the password-expired page, whose only action pushes the forgot-PIN email entry page so a
 * reset can begin; initialisation loads nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    public class PasswordExpiredViewModel : BaseViewModel
    {
        public ActionTracker ResetPasswordAction { get; }

        public PasswordExpiredViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Built with ActionTracker<object>.IgnoreErrors as its third argument, the same
            // pattern PoliciesViewModel uses for its actions.
            ResetPasswordAction = new ActionTracker(ResetPasswordInTask, null, ActionTracker<object>.IgnoreErrors);
        }

        private async Task ResetPasswordInTask()
        {
            await Navigation.Push<ForgotPinEnterEmailViewModel>();
        }

        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }
    }
}
