/*
 * The page after a password reset over ForgotPinResetSuccessViewModel: back to sign-in.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.ViewModels.Login;
namespace Xamarin.Forms.Clinical6.Login
{
	public partial class ForgotPinResetSuccessPage : BaseContentPage<ForgotPinResetSuccessViewModel>
	{
		public ForgotPinResetSuccessPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
