/*
 * View model for the expired-password screen that builds on the base screen logic. It adds an app
 * version label and a command that opens the policy screen modally through the navigation service.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;

using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace RalveRa.ViewModels
{
    public class PasswordExpiredRenderViewModel : PasswordExpiredViewModel
    {
        readonly IDeviceInfoService _deviceInfoService;

        public PasswordExpiredRenderViewModel(INavigationService navigationService, IDeviceInfoService deviceInfoService) : base(navigationService)
        { 
            _deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// Fills the localized format with the device's app version. For example, a format "Version
        /// {0}" and version "2.1" give "Version 2.1".
        /// </summary>
        public string AppVersion => string.Format(AppHelpers.Localized("VersionFormatText"), _deviceInfoService.AppVersion);

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand OnPolicyCommand => new Command(async() => await ShowPoliciesAsync());

        async Task ShowPoliciesAsync()
        {
            // POLICY
            var newModel = new AboutViewModel.InitValues { PolicyType = AboutViewModel.PolicyEnum.Policy};
            await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(newModel);
        }

        /// <summary>
        /// Only yields, so initialization loads nothing at this level.
        /// </summary>
        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }
    }
}
