/*
 * Final gift-card payment screen, shown without a navigation bar. Unlike the earlier payment
 * steps, it sets no custom back action.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views.AmazonPayments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmazonRedeemPaymentFinishPage : BaseContentPage<AmazonRedeemPaymentFinishViewModel>
    {
        #region [Constructor]
        public AmazonRedeemPaymentFinishPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion
    }
}
