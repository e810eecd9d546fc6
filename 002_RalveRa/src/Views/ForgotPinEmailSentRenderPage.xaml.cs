/*
 * Builds a page typed to ForgotPinEmailSentViewModel from its XAML layout, with the navigation bar
 * hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace RalveRa.Views
{
	public partial class ForgotPinEmailSentRenderPage : BaseContentPage<ForgotPinEmailSentViewModel>
    {
        public ForgotPinEmailSentRenderPage ()
		{
            InitializeComponent();
            // This attached setting only takes effect while the page is hosted in a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
