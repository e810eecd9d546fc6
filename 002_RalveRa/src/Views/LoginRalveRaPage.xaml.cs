/*
 * The app's sign-in page: email, password, the sign-in button, the forgot-password link and the
 * version and privacy line, without a navigation bar.
 */
using RalveRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.UI.Views;

namespace RalveRa.Views
{
    public partial class LoginRalveRaPage : BaseContentPage<LoginPMARenderViewModel>
    {
        public LoginRalveRaPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
