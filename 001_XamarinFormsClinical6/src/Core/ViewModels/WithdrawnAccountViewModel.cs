/*
 * Backs a withdrawn-account screen that shows the formatted app version and lets the user open all
 * policies in a modal About page; it loads nothing at init.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK.Services;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class WithdrawnAccountViewModel : BaseViewModel
    {
        private readonly IDeviceInfoService _deviceInfoService;

        /// <summary>Creates a new instance of the <see cref="WithdrawnAccountViewModel"/> class.</summary>
        /// <param name="deviceInfoService">Service for getting details about the device for diagnostic info.</param>
        public WithdrawnAccountViewModel(INavigationService navigationService,
                                         IDeviceInfoService deviceInfoService)
        :base(navigationService)
        {
            this._deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// Evaluated on every read, inserting the device service's app version into the localized
        /// format template.
        /// </summary>
        public string AppVersion => string.Format(AppHelpers.Localized("VersionFormatText"), this._deviceInfoService.AppVersion);

        /// <summary>
        /// A new command is built on each read; it pushes AboutViewModel modally with PolicyType
        /// set to All.
        /// </summary>
        public ICommand OnPolicyCommand => new Command(async () => await ShowPoliciesAsync());
        private async Task ShowPoliciesAsync()
        {
            var parameter = new AboutViewModel.InitValues
            {
                PolicyType = AboutViewModel.PolicyEnum.All
            };
            await this.Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(parameter);
        }

        #region Overrides of BaseViewModel

        protected override async Task InitImplementation()
        {
            // Yields once and completes, since there is nothing to load.
            await Task.Yield();
        }

        #endregion
    }
}
