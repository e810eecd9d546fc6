/*
 * The list of information pages over GenericHtmlListViewModel.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class GenericHtmlListPage : BaseContentPage<GenericHtmlListViewModel>
    {
        public GenericHtmlListPage()
        {
            InitializeComponent();
        }
    }
}
