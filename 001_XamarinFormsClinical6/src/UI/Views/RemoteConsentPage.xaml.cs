/*
 * Shows the remote consent screen without a navigation bar. The back button and the tap both run
 * one routine, which closes the side menu and returns to the root page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Views;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteConsentPage : BaseContentPage<RemoteConsentViewModel>
    {
        #region [Constructor]
        public RemoteConsentPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.CustomBackButtonAction = () => HandleTapped(this, null);
        }
        #endregion

        #region [Metodos]
        private void HandleTapped(object sender, EventArgs e)
        {
            // Two entries means this page sits directly above the root. In that case the side menu
            // is forced closed, not toggled.
            if(this.Navigation?.NavigationStack?.Count == 2)
            {
                var dashBoardMasterPage = MainService.HomePage.Value as DashboardMasterPage;
                if (dashBoardMasterPage != null)
                    dashBoardMasterPage.IsPresented = false;
            }

            // Pops every page above the root, whatever the stack depth.
            this.Navigation.PopToRootAsync().GetAwaiter();
        }
        #endregion
    }
}
