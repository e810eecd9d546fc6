/*
 * Page bound to WithdrawnAccountRenderViewModel through BaseContentPage, which builds its XAML
 * layout and shows no navigation bar.
 */
using RalveRa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.UI.Views;

namespace RalveRa.Views
{

    public partial class WithdrawnAccountPageRender : BaseContentPage<WithdrawnAccountRenderViewModel>
    {
        public WithdrawnAccountPageRender()
        {
            InitializeComponent();

			// This setting only takes effect when the page is shown inside a NavigationPage.
			NavigationPage.SetHasNavigationBar(this, false);
        }

    }

}
