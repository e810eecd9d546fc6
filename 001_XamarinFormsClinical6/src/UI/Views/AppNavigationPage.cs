/*
 * The navigation page that holds the signed-in app.
 */
namespace Xamarin.Forms.Clinical6.UI.Views
{
    public class AppNavigationPage : NavigationPage
    {
        public AppNavigationPage(Page root) : base(root)
        {
        }
    }
}
