/*
 * Confirms a gift-card redemption on a page without a navigation bar. The back button is sent to
 * the tap handler, so both behave the same.
 */
using System;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Views;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views.AmazonPayments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmazonRedeemPaymentConfirmPage : BaseContentPage<AmazonRedeemPaymentConfirmViewModel>
    {
        #region [Constructor]
        public AmazonRedeemPaymentConfirmPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.CustomBackButtonAction = () => HandleTapped(this, null);
        }
        #endregion

        #region [Metodos]
        private void HandleTapped(object sender, EventArgs e)
        {
            // When only the root lies below this page, the side menu is toggled. HomePage is
            // null-checked, so a missing home page skips this step and the pop still runs.
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                var dashBoardMasterPage = MainService.HomePage?.Value as DashboardMasterPage;
                if (dashBoardMasterPage != null)
                    dashBoardMasterPage.IsPresented = !dashBoardMasterPage.IsPresented;
            }

            this.ViewModel.Navigation.Pop();
        }
        #endregion
    }
}
