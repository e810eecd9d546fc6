/*
 * Builds the biometrics settings page from its XAML layout, bound through the base page to
 * BiometricsSettingsViewModel.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Biometrics
{
    public partial class BiometricsSettingsPage : BaseContentPage<BiometricsSettingsViewModel>
    {
        public BiometricsSettingsPage()
        {
            this.InitializeComponent();
        }
    }
}
