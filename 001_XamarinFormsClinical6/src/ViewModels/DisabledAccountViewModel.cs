/*
 * Backs the screen shown when an account is disabled. It exposes the app version as localized text
 * and a command that opens the policies in a modal, and initialization has no work to do.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
	public class DisabledAccountViewModel: BaseViewModel
	{
		private readonly IDeviceInfoService _deviceInfoService;

		public DisabledAccountViewModel(INavigationService navigationService, IDeviceInfoService deviceInfoService)
			: base(navigationService)
		{
			_deviceInfoService = deviceInfoService;
		}


		public string AppVersion
		{
			get
			{
				// The localized format text receives the device's app version as its first
				// argument.
				return string.Format(AppHelpers.Localized("VersionFormatText"), _deviceInfoService.AppVersion);
			}
		}

		public ICommand OnPolicyCommand => new Command(async () => await ShowPoliciesAsync());

		private async Task ShowPoliciesAsync()
		{
			var policyParams = new AboutViewModel.InitValues()
			{
				PolicyType = AboutViewModel.PolicyEnum.All
			};

			// Opens the about screen modally with every policy type listed.
			await Navigation.PushModal<AboutViewModel, AboutViewModel.InitValues>(policyParams);
		}

		protected override async Task InitImplementation()
		{
			await Task.Yield();
		}
	}
}
