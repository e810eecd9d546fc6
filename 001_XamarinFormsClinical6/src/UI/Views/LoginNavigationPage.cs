/*
 * The navigation page that holds the start and sign-in pages.
 */
namespace Xamarin.Forms.Clinical6.UI.Views
{
    public class LoginNavigationPage : NavigationPage
    {
        public LoginNavigationPage(Page root) : base(root)
        {
        }
    }
}
