/*
 * Shows the list of videos that the content service returns for the "video" kind and opens a
 * player page for the one the user picks. Init runs the load through an action tracker that also
 * drives the page's busy state, and any failure during loading shows a localized error alert.
 * IsEmpty is recomputed after each successful load so the view can show an empty state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK.Helpers;
using Clinical6SDK.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class VideoListViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IDialogService _dialogService;
        private IContentService _contentService;
        private ObservableCollection<VideoContent> _videos;
        private VideoContent _selectedItem;
        public bool _isEmpty;

        #region Propierties
        public ObservableCollection<VideoContent> Videos { get => _videos; set { _videos = value; OnPropertyChanged(nameof(Videos)); } }
        public ICommand SelectedItemCommand
        {
            get
            {
                return new Command<VideoContent>((VideoContent currentItem) =>
                {
                    if (currentItem != null)
                    {
                        SelectedItem = currentItem;
                       // Null selections are ignored; the chosen item is stored and passed to the
                       // player page wrapped in VideoPlayerInitParam, and the push is not awaited.
                       _navigationService.Push<VideoPlayerViewModel, VideoPlayerInitParam>(new VideoPlayerInitParam(SelectedItem));
                    }
                });

            }
        }
        public VideoContent SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");

            }
        }
        public string Title { get => AppHelpers.Localized("VideoListTitle"); }
        public bool IsEmpty { get => _isEmpty; set { _isEmpty = value; OnPropertyChanged(nameof(IsEmpty)); } }
        public ActionTracker LoadVideosAction { get; }
        /// <summary>
        /// The page's busy state follows the video load tracker.
        /// </summary>
        public override BusyTracker PageBusy => LoadVideosAction;
        #endregion
        public VideoListViewModel(
            INavigationService navigationService, IDialogService dialogService) : base(navigationService)
        {
            this._navigationService = navigationService;
            this._dialogService = dialogService;
            // Created without a base URL or token; LoadVideos sets both before each fetch.
            this._contentService = new ContentService();
            LoadVideosAction = new ActionTracker(LoadVideos, onError: ActionTracker<object>.IgnoreErrors);
        }
        protected override async Task InitImplementation()
        {
            await LoadVideosAction.Run();
        }

        private async Task LoadVideos()
        {
            // The casts rely on the field still holding the ContentService built in the
            // constructor, and a fresh CacheService supplies the token on every load.
            try
            {
                ((ContentService)_contentService).BaseUrl = EnvironmentConfig.ApiRoot;
                ((ContentService)_contentService).AuthToken = await new CacheService().GetAuthToken();
                List<Content> data = await _contentService.Get("video");
                // A new collection replaces the old one, so a reload never keeps stale items; if
                // any step throws before this line, the previous list and IsEmpty stay as they
                // were.
                Videos = new ObservableCollection<VideoContent>();
                data.ForEach(x => Videos.Add(new VideoContent(x)));
                this.IsEmpty = !this.Videos.Any();
            }
            catch
            {
                await ShowMessage();
            }
        }

        private async Task ShowMessage()
        {
            await _dialogService.ShowAlert(AppHelpers.Localized("VideoListViewModelErrorHeaderText"),
                AppHelpers.Localized("VideoListViewModelVideoErrorText"), AppHelpers.Localized("VideoListViewModelOkText"));
        }
    }
}
