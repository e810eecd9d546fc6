/*
 * Presents the expired-password screen through PasswordExpiredViewModel; the constructor builds
 * the XAML layout and then removes the navigation bar.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Login
{
	public partial class PasswordExpiredPage : BaseContentPage<PasswordExpiredViewModel>
	{
		public PasswordExpiredPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
