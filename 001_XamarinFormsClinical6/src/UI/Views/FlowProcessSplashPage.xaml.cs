/*
 * A flow's completed entries and the button that starts a new one, over FlowProcessSplashViewModel.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class FlowProcessSplashPage : BaseContentPage<FlowProcessSplashViewModel>
    {
        public FlowProcessSplashPage()
        {
            InitializeComponent();
        }
    }
}
