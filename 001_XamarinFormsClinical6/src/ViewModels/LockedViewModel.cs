using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    /// <summary>
    /// Screen for a locked account. It offers navigation back to sign-in, to PIN recovery by email,
    /// or to the policies modal, and it displays the app version.
    /// </summary>
    public class LockedViewModel : BaseViewModel
    {
		private readonly IDeviceInfoService _deviceInfoService;

		public ActionTracker ReturnToSignInAction { get; }
        public ActionTracker ResetPasswordAction { get; }

        public LockedViewModel(INavigationService navigationService, IDeviceInfoService deviceInfoService) : base(navigationService)
        {
            _deviceInfoService = deviceInfoService;
            // Both navigation actions ignore errors, so a failed push leaves the user on this
            // screen.
            ReturnToSignInAction = new ActionTracker(ReturnToSignInTask, onError: ActionTracker.IgnoreErrors);
            ResetPasswordAction = new ActionTracker(ResetPasswordInTask, onError: ActionTracker.IgnoreErrors);
        }

        /// <summary>
        /// Inserts the device's app version into the localized format string.
        /// </summary>
        public string AppVersion => string.Format(AppHelpers.Localized("VersionFormatText"), _deviceInfoService.AppVersion);
        public ICommand OnPolicyCommand
        {
            // A new command is built on every read of the property.
            get { return new Command(async () => await ShowPoliciesAsync()); }
        }

        private async Task ShowPoliciesAsync()
        {
            // Requests all policy types in the About modal.
            var preInitParam = new AboutViewModel.InitValues
            {
                PolicyType = AboutViewModel.PolicyEnum.All
            };
            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(preInitParam);
        }

        private async Task ReturnToSignInTask()
        {
            await Navigation.Push<LoginPMAViewModel>();
        }

        private async Task ResetPasswordInTask()
        {
            await Navigation.Push<ForgotPinEnterEmailViewModel>();
        }

        protected override async Task InitImplementation()
        {
            // There is nothing to load, so initialization only yields.
            await Task.Yield();
        }
    }
}
