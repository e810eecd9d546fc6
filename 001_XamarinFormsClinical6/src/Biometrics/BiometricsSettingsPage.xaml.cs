/*
 * Loads the biometrics settings page's XAML onto the instance in InitializeComponent, which the
 * constructor must call before the page's layout exists.
 */
#pragma warning disable 1591

namespace Xamarin.Forms.Clinical6.Biometrics {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI/Views/Biometrics/BiometricsSettingsPage.xaml")]
    public partial class BiometricsSettingsPage : global::Xamarin.Forms.Clinical6.UI.Views.BaseContentPage<global::Xamarin.Forms.Clinical6.Core.ViewModels.BiometricsSettingsViewModel> {
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(BiometricsSettingsPage));
        }
    }
}
#pragma warning restore 1591
