/*
 * Shows the about page bound to AboutViewModel, building its XAML layout on construction.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Views
{
    public partial class AboutPage : BaseContentPage<AboutViewModel>
    {
        public AboutPage()
        {
            this.InitializeComponent();
        }
    }
}
