/*
 * Code-behind for the consultation access room. It only builds the XAML layout and leaves
 * everything else to the detail view model and the base page.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views.VideoConsult
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoConsultAccessRoomPage : BaseContentPage<VideoConsultDetailViewModel>
    {
        #region [Constructor]
        public VideoConsultAccessRoomPage()
        {
            InitializeComponent();
        }

        #endregion
    }
}
