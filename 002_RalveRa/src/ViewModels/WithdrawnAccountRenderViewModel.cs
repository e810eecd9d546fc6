/*
 * View model for the withdrawn-account screen that adds nothing to its base and passes both
 * services straight through.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.Services;

namespace RalveRa.ViewModels
{
    public class WithdrawnAccountRenderViewModel : WithdrawnAccountViewModel
    {
        public WithdrawnAccountRenderViewModel(INavigationService navigationService, IDeviceInfoService deviceInfoService) : base(navigationService, deviceInfoService)
        {
        }
    }
}
