/*
 * Shows the withdrawn-account screen without a navigation bar, binding it to the
 * WithdrawnAccountViewModel from the Core.ViewModels namespace.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Login
{
	public partial class WithdrawnAccountPage : BaseContentPage<WithdrawnAccountViewModel>
	{
		public WithdrawnAccountPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
