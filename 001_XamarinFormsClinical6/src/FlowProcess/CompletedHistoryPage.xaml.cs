/*
 * Shows completed history entries and replaces the back behaviour. Back always pops through the
 * view model, and when this page is the first one above the root it also flips the dashboard menu
 * open or closed.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using System;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.FlowProcess
{
    public partial class CompletedHistoryPage : BaseContentPage<CompletedHistoryViewModel>
    {
		public CompletedHistoryPage()
		{
			this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            CustomBackButtonAction = () => HandleTapped(this, null);

        }

		private void HandleTapped(object sender, EventArgs e)
        {
            // Example: root plus this page gives Count 2, so IsPresented flips from false to true
            // before the pop; with three pages, only the pop runs.
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                if (MainService.HomePage.Value is DashboardMasterPage masterDetailPage)
                    masterDetailPage.IsPresented = !masterDetailPage.IsPresented;
            }
    
            this.ViewModel.Navigation.Pop();
        }
    }
}
