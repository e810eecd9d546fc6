/*
 * Loads the alerts page's XAML, then looks up the element named _stackLayout into a field. The
 * lookup works only after the load.
 */
#pragma warning disable 1591

namespace Xamarin.Forms.Clinical6.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI/Views/AlertsPage.xaml")]
    public partial class AlertsPage : global::Xamarin.Forms.Clinical6.UI.Views.BaseContentPage<global::Xamarin.Forms.Clinical6.Core.ViewModels.AlertsViewModel> {
        
        private global::Xamarin.Forms.StackLayout _stackLayout;
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AlertsPage));
            _stackLayout = this.FindByName<global::Xamarin.Forms.StackLayout>("_stackLayout");
        }
    }
}
#pragma warning restore 1591
