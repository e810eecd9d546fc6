/*
 * The password reset page over ForgotPinResetViewModel: the mailed code and the new password twice.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;
namespace Xamarin.Forms.Clinical6.Login
{
	public partial class ForgotPinResetPage : BaseContentPage<ForgotPinResetViewModel>
	{
		public ForgotPinResetPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
