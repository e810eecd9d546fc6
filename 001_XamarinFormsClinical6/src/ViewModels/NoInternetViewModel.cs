/*
 * Backs a static no-internet page whose constructor sets the localized title from the
 * NoInternetPageTitle resource, while initialisation only yields once and loads nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
    public class NoInternetViewModel : BaseViewModel
    {
        public NoInternetViewModel(INavigationService navigationService) : base(navigationService)
        {
            PageTitle = AppHelpers.Localized("NoInternetPageTitle");
        }

        protected override async Task InitImplementation()
        {
            await Task.Yield();
        }
    }
}
