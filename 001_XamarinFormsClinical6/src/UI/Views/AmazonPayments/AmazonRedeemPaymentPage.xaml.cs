/*
 * First gift-card redemption screen, shown without a navigation bar. The back button and the tap
 * share one handler, which may toggle the side menu and then pops one page.
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.UI.Views.AmazonPayments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmazonRedeemPaymentPage : BaseContentPage<AmazonRedeemPaymentViewModel>
    {
        #region [Constructor]
        public AmazonRedeemPaymentPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.CustomBackButtonAction = () => HandleTapped(this, null);
        }
        #endregion

        #region [Metodos]
        private void HandleTapped(object sender, EventArgs e)
        {
            // A count of two means the stack holds the root plus this page.
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                var dashBoardMasterPage = MainService.HomePage?.Value as DashboardMasterPage;
                if (dashBoardMasterPage != null)
                    dashBoardMasterPage.IsPresented = !dashBoardMasterPage.IsPresented;
            }

            // The pop uses the view model's navigation, not the page's own Navigation that the
            // count check above reads.
            this.ViewModel.Navigation.Pop();
        }
        #endregion
    }
}
