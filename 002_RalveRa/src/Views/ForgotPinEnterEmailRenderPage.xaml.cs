/*
 * Code-behind for a page typed to ForgotPinEnterEmailViewModel via its base class; its constructor
 * loads the XAML layout and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Autofac;

using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.UI.Controls;

namespace RalveRa.Views
{
    public partial class ForgotPinEnterEmailRenderPage : BaseContentPage<ForgotPinEnterEmailViewModel>
    {
        public ForgotPinEnterEmailRenderPage()
        {
            InitializeComponent();

            // Takes effect only when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
