/*
 * Shows the session-timeout screen without a navigation bar and asks its view model to refresh the
 * screen each time the page appears.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Controls;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Login
{
	public partial class SessionTimeOutPage : BaseContentPage<SessionTimeOutViewModel>
	{
		
		public SessionTimeOutPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
            // The refresh runs on a thread-pool thread and is not awaited, so the page appears
            // without waiting for it to finish.
            Task.Run(async () => { await this.ViewModel.RefreshScreen(); });
		}

	}
}
