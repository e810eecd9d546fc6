/*
 * Receives the selected video as its init parameter and exposes it and its URL as bindable
 * properties for a player view.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class VideoPlayerViewModel : BaseViewModel<VideoPlayerInitParam>
    {
        private VideoContent _selectedVideo;
        private string _selectedVideoUrl;

        public VideoContent SelectedVideo { get => _selectedVideo; set { _selectedVideo = value; OnPropertyChanged(nameof(SelectedVideo)); } }

        public string SelectedVideoUrl { get => _selectedVideoUrl; set { _selectedVideoUrl = value; OnPropertyChanged(nameof(SelectedVideoUrl)); } }

        public ICacheService CacheService { get; private set; }

        public VideoPlayerViewModel(ICacheService cacheService)
        {
            this.CacheService = cacheService;
        }
        protected override Task InitImplementation()
        {
            // Without an init parameter both properties stay null; otherwise the URL is copied
            // from the video once, so later changes to the video's URL are not reflected.
            if (InitParam != null)
            {
                this.SelectedVideo = InitParam.VideoContent;
                this.SelectedVideoUrl = InitParam.VideoContent.VideoUrl;
            }
           return Task.CompletedTask;
        }
    }
}
