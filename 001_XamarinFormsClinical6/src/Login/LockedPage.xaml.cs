/*
 * Shows the locked-account screen bound to LockedViewModel, loading its layout first and then
 * hiding the navigation bar.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Login
{
	public partial class LockedPage : BaseContentPage<LockedViewModel>
	{
		public LockedPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
