using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Views;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views
{
	public partial class RemoteConsentCompletedPage : BaseContentPage<RemoteConsentCompletedViewModel>
	{
		public RemoteConsentCompletedPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			CustomBackButtonAction = () =>
			{
				HandleTapped(this, null);
			};
		}

		async void HandleTapped(object sender, EventArgs e)
		{
			//If we are at the hamburger we need to close it if one of these screens are showing first
			if (Navigation?.NavigationStack?.Count == 2)
			{
				if (MainService.HomePage.Value is DashboardMasterPage dm)
					dm.IsPresented = false;
			}

			try
			{
				await ViewModel.Navigation.StartMainApp(MainService.HomePage.Value);
			}
			catch
			{
				//Was probably called from the Language change on dashboard - we need to do a pop instead
				await ViewModel.Navigation.PopToRoot();
			}
		}
	}
}
