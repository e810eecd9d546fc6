/*
 * The email step of signing in over EmailEntryViewModel.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;
namespace Xamarin.Forms.Clinical6.Login
{
	public partial class EmailEntryPage : BaseContentPage<EmailEntryViewModel>
	{
		public EmailEntryPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}
	}
}
