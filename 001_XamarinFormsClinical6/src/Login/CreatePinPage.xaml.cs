/*
 * Choosing a password, typed twice, over CreatePinViewModel.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;
namespace Xamarin.Forms.Clinical6.Login
{
	public partial class CreatePinPage : BaseContentPage<CreatePinViewModel>
	{
		public CreatePinPage()
		{
			// The base constructor runs first, so the CreatePinViewModel is already resolved and
			// bound before this XAML loads.
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
