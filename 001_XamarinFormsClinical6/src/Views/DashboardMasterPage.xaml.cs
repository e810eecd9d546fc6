/*
 * Hosts the dashboard's side menu and detail area. Swipe gestures are switched off on every
 * appearance, so other pages open and close the menu through IsPresented.
 */
namespace Xamarin.Forms.Clinical6.Views
{
    public partial class DashboardMasterPage : MasterDetailPage
    {
        public DashboardMasterPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.IsGestureEnabled = false;
        }
    }
}
