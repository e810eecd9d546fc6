/*
 * Backs the waiting room of a video consultation and decides where the user goes when it ends. The
 * screen receives the list cell carrying the join details, and CloseAction simply closes the
 * modal. When the session ends, DiplayAlert asks whether to return to the consultation list or to
 * the home dashboard. Each route checks connectivity and falls back to the login flow when
 * offline, and returning to the list clears the active-session setting.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Resources;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.ViewModels.Cells;
using Xamarin.Forms.Clinical6.Views;
using Clinical6SDK.Models;
using Xamarin.Essentials;

namespace Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult
{
    public class VideoConsultWaitingRoomViewModel : BaseViewModel<VideoConsultWaitingRoomViewModel.InitValues>
    {
        public class InitValues
        {
            public VideoConsultListCellViewModel Video { get;  }

            public InitValues(VideoConsultListCellViewModel video)
            {
                Video = video;
            }
        }

        public ActionTracker CloseAction { get; }

        /// <summary>
        /// Invoked through CallNoInternet; when no handler is assigned, that call does nothing.
        /// </summary>
        public Action NotInternetCallBack { get; set; }

        public VideoConsultWaitingRoomViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseAction = new ActionTracker(NavigateToRoomActionTask);

        }

        protected override Task InitImplementation()
        {
            return Task.CompletedTask;
        }

        public void CallNoInternet()
        {
            NotInternetCallBack?.Invoke();
        }

        public async Task NavigateToRoomActionTask()
        {
            await Navigation.PopModal();
        }

        public async Task NavigateToRoomListTask()
        {
            Settings.SetBoleanProperty("IsVideoSessionActiove", false);
            // Pops the root navigation page's stack directly, not through the navigation service,
            // and only when the main page is a NavigationPage.
            if (Application.Current.MainPage is NavigationPage)
            {
                NavigationPage page = ((NavigationPage)Application.Current.MainPage);
                await page.PopAsync();
            }

            var networkaccess = Connectivity.NetworkAccess;

            if (networkaccess != NetworkAccess.Internet && networkaccess != NetworkAccess.ConstrainedInternet)
            {
                await Navigation.StartLogin<AppInitViewModel>();
            }
        }

        public async Task NavigateToNoInternetTask()
        {
            Settings.SetBoleanProperty("IsVideoSessionActiove", true);
        }


        public async Task NavigateToRoomDashboardTask()
        {

            var networkaccess = Connectivity.NetworkAccess;

            if (networkaccess != NetworkAccess.Internet && networkaccess != NetworkAccess.ConstrainedInternet)
            {
                await Navigation.StartLogin<AppInitViewModel>();
                return;
            }

            // When the main page is not a NavigationPage, nothing happens after the connectivity
            // check.
            if (Application.Current.MainPage is NavigationPage)
            {

                DashboardMasterPage masterDetail = MainService.HomePage?.Value as DashboardMasterPage;

                if (masterDetail!=null)
                {
                    // Closes the dashboard's side menu before the main app is restarted with the
                    // home page.
                    masterDetail.IsPresented = false;
                }

               

                await Navigation.StartMainApp(MainService.HomePage?.Value);
            }
        }
        bool displatAlerts = false;
        public async void DiplayAlert(Action<bool> callBack)
        {

            // displatAlerts is set once and never cleared in this class, so each instance shows
            // this alert at most once.
            if (displatAlerts)
            {
                return;
            }
            displatAlerts = true;
            string message = AppHelpers.Localized("VideoConsultEnd");
            string messageYes = AppHelpers.Localized("GoVideoConsults");
            string messageNo = AppHelpers.Localized("GoHome");

            bool ans = await Application.Current.MainPage.DisplayAlert(string.Empty, message, messageYes, messageNo);
            // The caller's callback gets the answer before navigation starts; true routes to the
            // consultation list and false to the dashboard.
            callBack?.Invoke(ans);
            if (ans)
            {
          
                await NavigateToRoomListTask();
            }
            else
            {
               await NavigateToRoomDashboardTask();
            }
        }
    }
}
