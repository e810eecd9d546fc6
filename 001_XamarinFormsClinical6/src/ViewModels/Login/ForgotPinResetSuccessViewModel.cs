/*
 * Handles the screen shown after a PIN reset succeeds. Its sign-in action overwrites the cached
 * registered email with an empty string, then pushes either the PMA login page or the email entry
 * page depending on MainService.Instance.IsLoginPMA. Initialisation loads nothing.
 */
using System;
using System.Threading.Tasks;
using Clinical6SDK;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels.Login
{
    public class ForgotPinResetSuccessViewModel : BaseViewModel
    {
        private readonly ICacheService _cacheService;
        public ActionTracker SignInAction { get; }

        public ForgotPinResetSuccessViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService)
        {
            _cacheService = cacheService;
            SignInAction = new ActionTracker(async () => await OnSignInExecute());
        }

        private async Task OnSignInExecute()
        {
            // Awaited before either push, so the cache write finishes before the next page
            // appears.
            await _cacheService.SaveRegisteredEmail(string.Empty);

            if (MainService.Instance.IsLoginPMA)
            {
                await Navigation.Push<LoginPMAViewModel>();
            }
            else
            {
                await Navigation.Push<EmailEntryViewModel>();
            }
        }

        protected override async Task InitImplementation()
        {
            // No-op
        }
    }
}
