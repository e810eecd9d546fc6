/*
 * Declares a XAML-backed page bound to PasswordExpiredRenderViewModel through its generic base
 * class, and shows it without a navigation bar.
 */
#pragma warning disable IDE1006
using RalveRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.UI.Views;

namespace RalveRa.Views
{
    public partial class PasswordExpiredRenderPage : BaseContentPage<PasswordExpiredRenderViewModel>
    {
        public PasswordExpiredRenderPage()
        {
            InitializeComponent();
            // This only takes effect when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
