/*
 * Shows the disabled-account screen bound to DisabledAccountViewModel, building its XAML layout
 * and hiding the navigation bar along with that bar's back button.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Login
{
	public partial class DisabledAccountPage : BaseContentPage<DisabledAccountViewModel>
	{
		public DisabledAccountPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}
    }
}
