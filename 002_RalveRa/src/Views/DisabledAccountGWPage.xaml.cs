/*
 * Page for DisabledAccountRenderViewModel that loads its XAML layout and hides the navigation bar
 * when hosted in a NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.UI.Views;

namespace RalveRa.Views
{
    public partial class DisabledAccountGWPage : BaseContentPage<ViewModels.DisabledAccountRenderViewModel>
    {
        public DisabledAccountGWPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
