/*
 * Reuses all PMA login page behaviour for the session time-out screen. The constructor passes
 * every service to LoginPMAViewModel and then sets the IsLoginIn setting to false.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    public class SessionTimeOutViewModel : LoginPMAViewModel
    {
        public SessionTimeOutViewModel(INavigationService navigationService, IUserService userService, IDialogService dialogService, ICacheService cacheService, ILanguageService languageService, IDeviceInfoService deviceService, IPolicyVerificationService policyVerificationService) 
            : base(navigationService, userService, dialogService, cacheService, languageService, deviceService, policyVerificationService)
        {
            Settings.SetBoleanProperty("IsLoginIn", false);
        }

        /// <summary>
        /// Overrides the base initialisation without calling it, so LoginPMAViewModel's own
        /// InitImplementation does not run here.
        /// </summary>
        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }
    }
}
