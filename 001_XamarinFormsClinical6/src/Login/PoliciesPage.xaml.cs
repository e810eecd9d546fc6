/*
 * Displays the policies screen bound to PoliciesViewModel, with its XAML layout built in the
 * constructor and no navigation bar shown.
 */
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.UI;

namespace Xamarin.Forms.Clinical6.Login
{
	public partial class PoliciesPage : BaseContentPage<PoliciesViewModel>
	{
		
		public PoliciesPage ()
		{
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

        }
	}
}
