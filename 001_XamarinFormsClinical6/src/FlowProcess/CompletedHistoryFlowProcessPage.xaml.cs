/*
 * Lists completed flow-process history with a custom back action. When this page sits directly
 * above the navigation root, going back also toggles the dashboard side menu, and the page is then
 * popped through the view model's navigation.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using System;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.FlowProcess
{
    public partial class CompletedHistoryFlowProcessPage : BaseContentPage<FlowCompletedSurveyProcessViewModel>
    {
        public CompletedHistoryFlowProcessPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Sends hardware and custom back presses through HandleTapped instead of the default
            // pop.
            CustomBackButtonAction = () => HandleTapped(this, null);
        }


        private void HandleTapped(object sender, EventArgs e)
        {
            // A count of 2 means only the root lies below this page. A null Navigation or stack
            // yields null, which never equals 2, so only the pop runs.
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                if (MainService.HomePage.Value is DashboardMasterPage masterDetailPage)
                    masterDetailPage.IsPresented = !masterDetailPage.IsPresented;
            }

            this.ViewModel.Navigation.Pop();
        }
    }
}
