/*
 * The user guide over UserGuideViewModel: its PDF's link, which the phone opens when tapped.
 */
using System;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class UserGuidePage : BaseContentPage<UserGuideViewModel>
    {
        public UserGuidePage()
        {
            InitializeComponent();
        }

        async void OnPdfTapped(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(ViewModel.UrlPdf));
        }
    }
}
