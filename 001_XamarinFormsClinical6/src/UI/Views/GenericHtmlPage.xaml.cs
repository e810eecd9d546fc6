/*
 * An information page's HTML in a web view, over GenericHtmlViewModel.
 */
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class GenericHtmlPage : BaseContentPage<GenericHtmlViewModel>
    {
        public GenericHtmlPage()
        {
            InitializeComponent();
        }
    }
}
