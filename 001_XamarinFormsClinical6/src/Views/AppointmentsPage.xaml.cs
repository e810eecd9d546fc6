/*
 * Shows appointments without a navigation bar. Back first toggles the dashboard side menu when
 * this page is the only one above the root, and then always pops through the view model's
 * navigation.
 */
using System;
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Controls;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Views
{
    public partial class AppointmentsPage: BaseContentPage<AppointmentsViewModel>
    {
        public AppointmentsPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Both hardware and custom back presses run HandleTapped.
            CustomBackButtonAction = () => HandleTapped(this, null);
        }


        private void HandleTapped(object sender, EventArgs e)
        {
            // Only a stack of exactly root plus this page toggles the menu; deeper stacks just
            // pop.
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                if (MainService.HomePage.Value is DashboardMasterPage masterDetailPage)
                    masterDetailPage.IsPresented = !masterDetailPage.IsPresented;
            }

            this.ViewModel.Navigation.Pop();
        }

    }
}
