/*
 * Subclasses the library's DisabledAccountViewModel without adding or overriding anything, so all
 * behavior comes from the base class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Clinical6;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;

namespace RalveRa.ViewModels
{
    public class DisabledAccountRenderViewModel : DisabledAccountViewModel
    {
        /// <summary>
        /// Passes both services straight to the base constructor; this type keeps no state of its
        /// own.
        /// </summary>
        public DisabledAccountRenderViewModel(INavigationService navigationService, IDeviceInfoService deviceInfoService) : base(navigationService, deviceInfoService)
        {
        }
    }
}
