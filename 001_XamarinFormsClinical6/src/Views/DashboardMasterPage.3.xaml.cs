/*
 * Builds the dashboard's side menu and detail layout by loading its XAML onto the page.
 */
#pragma warning disable 1591

namespace Xamarin.Forms.Clinical6.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI/Views/DashboardMasterPage.xaml")]
    public partial class DashboardMasterPage : global::Xamarin.Forms.MasterDetailPage {
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(DashboardMasterPage));
        }
    }
}
#pragma warning restore 1591
