/*
 * Waiting room for a video consultation. On every appearance it checks the connection and asks the
 * view model to report when there is no internet.
 */
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views.VideoConsult
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoConsultRoomPage : BaseContentPage<VideoConsultWaitingRoomViewModel>
    {
        #region [Constructor]
        public VideoConsultRoomPage()
        {
            InitializeComponent();
            call.Ended += (sender, e) => ViewModel.DiplayAlert(null);
        }
        #endregion

        #region [Overrrides]
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only Internet and ConstrainedInternet count as online; None, Local and Unknown all
            // trigger the warning. Changes while the page is shown are not checked here.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet 
                && Connectivity.NetworkAccess != NetworkAccess.ConstrainedInternet)
            {
                this.ViewModel.CallNoInternet();
            }
        }
        #endregion
    }
}
