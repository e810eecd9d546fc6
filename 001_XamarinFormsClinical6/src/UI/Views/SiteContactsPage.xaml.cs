/*
 * The site's contacts over SiteContactsViewModel.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class SiteContactsPage : BaseContentPage<SiteContactsViewModel>
    {
        public SiteContactsPage()
        {
            // InitializeComponent loads this partial page's XAML, so it must run before its
            // elements are used.
            InitializeComponent();
        }
    }
}
