/*
 * Lists video consultations. Each time the page appears, it loads data unless a load is already
 * running, then turns auto-refresh on. Auto-refresh is switched off again when the page
 * disappears, and tapped rows are deselected at once.
 */
using System;
using Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult;
using Xamarin.Forms.Clinical6.Views;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views.VideoConsult
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoConsultListPage : BaseContentPage<VideoConsultListViewModel>
    {
        #region [Constructor]
        public VideoConsultListPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion

        #region [Events]

        /// <summary>
        /// Clearing the selection removes the row highlight and lets the same row be tapped again.
        /// </summary>
        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }

        #endregion

        #region [Overrides]

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops auto-refresh while the page is hidden; OnAppearing turns it back on.
            this.ViewModel.AutoRefreshEnable = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // If a load is already in progress, the whole block is skipped, so auto-refresh is not
            // restarted either.
            if (!this.ViewModel.LoadDataAction.IsBusy)
            {
                await this.ViewModel.LoadDataAction.Run();
                this.ViewModel.AutoRefreshEnable = true;
                this.ViewModel.AutoRefresh();
            }
        }

        #endregion

        #region [Metodos]
        private void HandleTapped(object sender, EventArgs e)
        {
            if (this.Navigation?.NavigationStack?.Count == 2)
            {
                var dashBoardMasterPage = MainService.HomePage?.Value as DashboardMasterPage;
                if (dashBoardMasterPage != null)
                    dashBoardMasterPage.IsPresented = !dashBoardMasterPage.IsPresented;
            }

            this.ViewModel.Navigation.Pop();
        }
        #endregion
    }
}
