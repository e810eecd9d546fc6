/*
 * Loads the appointments page's XAML, then fetches the elements named _appointmentsPage and grTop
 * into fields. FindByName returns null for a name the markup lacks, leaving that field null.
 */
#pragma warning disable 1591

namespace Xamarin.Forms.Clinical6.Views {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI/Views/AppointmentsPage.xaml")]
    public partial class AppointmentsPage : global::Xamarin.Forms.Clinical6.UI.Views.BaseContentPage<global::Xamarin.Forms.Clinical6.Core.ViewModels.AppointmentsViewModel> {
        
        private global::Xamarin.Forms.Clinical6.UI.Views.BaseContentPage<global::Xamarin.Forms.Clinical6.Core.ViewModels.AppointmentsViewModel> _appointmentsPage;
        
        private global::Xamarin.Forms.Grid grTop;
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AppointmentsPage));
            _appointmentsPage = this.FindByName<global::Xamarin.Forms.Clinical6.UI.Views.BaseContentPage<global::Xamarin.Forms.Clinical6.Core.ViewModels.AppointmentsViewModel>>("_appointmentsPage");
            grTop = this.FindByName<global::Xamarin.Forms.Grid>("grTop");
        }
    }
}
#pragma warning restore 1591
