/*
 * Choosing the study address over EndpointChangeViewModel.
 */
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class EndpointChangePage : BaseContentPage<EndpointChangeViewModel>
    {
        /// <summary>
        /// Builds the page for choosing the study address, with EndpointChangeViewModel as its view
        /// model type.
        /// </summary>
        public EndpointChangePage()
        {
            // InitializeComponent loads this partial class's XAML, so named elements exist only
            // after it returns.
            InitializeComponent();
        }
    }
}
