/*
 * Plays a video on a page without a navigation bar. The back button runs the tap handler, which
 * pops a single page through the view model's navigation.
 */
using System;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class VideoPlayerPage : BaseContentPage<VideoPlayerViewModel>
    {
        #region [Constructor]
        public VideoPlayerPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.CustomBackButtonAction = () => HandleTapped(this, null);
        }
        #endregion

        #region [Metodos]
        private void HandleTapped(object sender, EventArgs e)
        {
            // When the stack holds only the root plus this page, the side menu's open state is
            // flipped before the pop. Deeper stacks skip this step.
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                var dashBoardMasterPage = MainService.HomePage.Value as DashboardMasterPage;
                if (dashBoardMasterPage != null)
                    dashBoardMasterPage.IsPresented = !dashBoardMasterPage.IsPresented;
            }

            this.ViewModel.Navigation.Pop();
        }
        #endregion
    }
}
