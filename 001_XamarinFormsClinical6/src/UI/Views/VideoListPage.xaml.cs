/*
 * Shows the video list without a navigation bar and sends the back button to the tap handler. When
 * the page sits directly above the root, the handler toggles the side menu, then pops one page
 * through the view model's navigation.
 */
using System;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class VideoListPage : BaseContentPage<VideoListViewModel>
    {
        #region [Constructor]
        public VideoListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.CustomBackButtonAction = () => HandleTapped(this, null);
        }
        #endregion

        #region [Metodos]
        private void HandleTapped(object sender, EventArgs e)
        {
            // This toggles rather than closes: an open menu closes, and a closed one opens.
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
