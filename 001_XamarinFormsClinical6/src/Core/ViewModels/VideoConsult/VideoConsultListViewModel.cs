/*
 * Loads the user's video consultations into a bindable list and keeps it fresh with a
 * pull-to-refresh command and a 20-second timer. When the user picks an item, it starts a session.
 * Loading keeps only consultations whose video status is started_uploading or uploaded, ordered by
 * scheduled time, and sets NoDataAvialble when nothing qualifies. Selecting an item runs the
 * navigation action: it checks device permissions, posts a start event, caches the session, sets
 * the active-session flag and opens the waiting room with the selected cell. The timer keeps
 * running while AutoRefreshEnable is true and stops once it turns false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels.Cells;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult;
using Newtonsoft.Json.Linq;
using ZXing;
using Newtonsoft.Json;
using Xamarin.Forms.Clinical6.Core.Models;
using System.Collections.Generic;
using JsonApiSerializer.JsonApi;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.Resources;
using Clinical6SDK;
using Clinical6SDK.ViewModels;
using Clinical6SDK.Models;
using Clinical6SDK.Helpers;
using Clinical6SDK.Services.Requests;
using Clinical6SDK.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult
{
    public class VideoConsultListViewModel : BaseViewModel
    {
        public ActionTracker LoadDataAction { get; }
        public ActionTracker NavigateConsultAction;
        /// <summary>
        /// Read by the timer callback; once it is false the timer stops and no further automatic
        /// reloads happen.
        /// </summary>
        private bool _autoRefreshEnable = true;
        private ObservableCollection<VideoConsultListCellViewModel> _list;
        private VideoConsultListCellViewModel _selectedItem;
        private bool _isRefreshing;
        private bool _isBusy;
        private bool _noDataAvialble;
        public readonly ICacheService _cacheService;
        public readonly IUserService _userService;
        /// <summary>
        /// Loading below builds its own Clinical6Instance rather than using this one.
        /// </summary>
        public Clinical6Instance clinical6 { get; private set; } = new Clinical6Instance();

        public VideoConsultListViewModel(INavigationService navigationService, ICacheService cacheService, IUserService userService) : base(navigationService)
        {
            LoadDataAction = new ActionTracker(LoadDataActionTask);
            NavigateConsultAction = new ActionTracker(NavigateConsultActionTask);
            _cacheService = cacheService;
            _userService = userService;
        }


        public bool AutoRefreshEnable
        {
            get { return _autoRefreshEnable; }
            set
            {
                if (value != _autoRefreshEnable)
                {
                    _autoRefreshEnable = value;
                    OnPropertyChanged("AutoRefreshEnable");
                }
            }
        }

        public ObservableCollection<VideoConsultListCellViewModel> List
        {
            get { return _list; }
            set
            {
                if (value != _list)
                {
                    _list = value;
                    OnPropertyChanged("List");
                }
            }
        }

        public VideoConsultListCellViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Null is ignored, so clearing the selection from the view does nothing. A
                // non-null item is stored, the navigation action is started without being awaited,
                // and the item is cleared as soon as Run returns control; no change notification
                // is raised.
                if (value != null)
                {
                    _selectedItem = value;
                    NavigateConsultAction.Run();
                    _selectedItem = null;
                }
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // IsRefreshing and IsBusy notify on every set, even when the value is unchanged.
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool NoDataAvialble
        {
            get { return _noDataAvialble; }
            set
            {
                _noDataAvialble = value;
                OnPropertyChanged("NoDataAvialble");
                // Also notifies IsDataAvialble, which is derived from this value and has no setter
                // of its own.
                OnPropertyChanged("IsDataAvialble");
            }
        }

        public bool IsDataAvialble
        {
            get
            {
                return !NoDataAvialble;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Each read of this property returns a new Command that sets IsRefreshing around
                // one load.
                return new Command(async () => { IsRefreshing = true; await LoadDataAction.Run(); IsRefreshing = false; });
            }
        }

        protected override async Task InitImplementation()
        {
            // Initialization runs the load action, starts the timer and then loads again through
            // RefreshData, so the list is requested twice before the first tick 20 seconds later.
            await LoadDataAction.Run();

            AutoRefresh();

            await RefreshData();
        }

        public void AutoRefresh()
        {
            // Device.StartTimer repeats the callback while it returns true, so returning
            // _autoRefreshEnable stops the timer after the tick on which it became false.
            Device.StartTimer(TimeSpan.FromSeconds(20), () =>
            {


                if (_autoRefreshEnable)
                {

                    var networkaccess = Connectivity.NetworkAccess;

                    // Only on iOS does lost connectivity end auto-refresh and start the login
                    // flow, and that tick still calls RefreshData. Neither call here is awaited.
                    if (networkaccess != NetworkAccess.Internet && networkaccess != NetworkAccess.ConstrainedInternet && Device.RuntimePlatform=="iOS")
                    {
                        AutoRefreshEnable = false;
                        Navigation.StartLogin<AppInitViewModel>();
                    }

                    RefreshData();
                }
                return _autoRefreshEnable;
            });
        }

        public async Task RefreshData()
        {
            IsRefreshing = true;
            await LoadDataAction.Run();
            IsRefreshing = false;
        }

        public async Task LoadDataActionTask()
        {
            // Stays null when the request throws, after the page has been popped, which leads to
            // the no-data branch below.
            List<Consultation> clinicalConsultations = null;

            try
            {
                clinicalConsultations = await new Clinical6Instance().User.GetConsultations();
            }
            catch (Exception Ex)
            {
                await Navigation.Pop();
            }


            if (clinicalConsultations != null && clinicalConsultations.Count > 0)
            {
                List<VideoConsultListCellViewModel> newData = new List<VideoConsultListCellViewModel>();
                var dataVideoConsult = clinicalConsultations.Where(c => c.VideoStatus == VideoStatus.started_uploading || c.VideoStatus == VideoStatus.uploaded);

                if (dataVideoConsult != null)
                {
                    // Sorted ascending by ScheduledAt, so a consultation at 09:00 appears above
                    // one at 14:00 on the same day.
                    foreach (var s in dataVideoConsult.OrderBy(c => c.ScheduledAt))
                    {
                        newData.Add(new VideoConsultListCellViewModel(s));
                    }
                }
          
         

                // When nothing qualifies, only the flag changes, and List keeps whatever a
                // previous load put in it.
                if (newData.Count <= 0)
                {
                    NoDataAvialble = true;
                }
                else
                {
                    List = new ObservableCollection<VideoConsultListCellViewModel>(newData);
                    NoDataAvialble = false;
                }
            }
            else
            {
                NoDataAvialble = true;
            }
        }

        public async Task NavigateConsultActionTask()
        {
            // Repeats the list's status filter, so only the statuses shown in the list can start a
            // session.
            if (SelectedItem.VideoConsult.VideoStatus == VideoStatus.started_uploading || SelectedItem.VideoConsult.VideoStatus == VideoStatus.uploaded)
            {
                IPermissionManager permissionManager = DependencyService.Get<IPermissionManager>();

                // Permissions are checked twice unconditionally and a third time if the second
                // result is false. Only the last result decides whether the token request runs.
                bool hasPermissions = await permissionManager.CheckPermissionsAscyn();

                hasPermissions = await permissionManager.CheckPermissionsAscyn();

                if (!hasPermissions) hasPermissions = await permissionManager.CheckPermissionsAscyn();


                if (hasPermissions)
                {
                   await RequetsToken(SelectedItem);
                }
           }
        }

        public async Task RequetsToken(VideoConsultListCellViewModel Video)
        {
            // IsBusy stays true for the whole request and is reset after both the success path and
            // the exception path.
            IsBusy = true;
            try
            {
                var provider = new Clinical6SDK.Services.GenericJsonHttpService();

                Options option = new Options()
                {
                    Url = "/v3/video_consultation/events"
                };

                // A JSON:API body for a start_event on the chosen consultation, with its id
                // spliced in by concatenation.
                var data = "{\u2028                'data':{\u2028                    'type':'video_consultation__event',\u2028                    'attributes':{'event_type':'start_event'},\u2028                    'relationships':{\u2028                        'consultation':{\u2028                            'data':{\u2028                                'id':"+ Video.VideoConsult.Id +",\u2028                                'type':'video_consultation__consultations'\u2028                            }\u2028                        }\u2028                    }\u2028                }\u2028            }";


                var resp = await provider.Insert<DocumentRoot<VideoConsultationJoin>>(data, option);
                var consultationJoin = resp.Data;
                consultationJoin.Meta = new VideoConsultationJoinMeta();

                if (resp.Meta != null)
                {

                    var sessionInfo = resp.Meta;

                    // The API key comes from the response meta with an empty-string default, while
                    // the join token comes from the attributes' Token, not from meta.
                    JToken apikey = sessionInfo.GetOrDefault("api_key", string.Empty);
                    string jointoken = consultationJoin.attributes.Token;


                    consultationJoin.Meta.ApiKey = apikey.ToString();
                    consultationJoin.Meta.JoinToken = jointoken.ToString();

                    Video.Join = consultationJoin;
                    Video.Join.session_identity = consultationJoin.attributes.session_identity;

                    // The consultation id and the current UTC ticks are cached, and the
                    // active-session flag is set, before the waiting room opens. A response
                    // without meta skips all of this and opens nothing.
                    await _cacheService.SaveVideoSession(Video.VideoConsult.Id.ToString());
                    await _cacheService.SaveDateVideoSession(DateTime.UtcNow.Ticks.ToString());
                    Settings.SetBoleanProperty("IsVideoSessionActiove", true);
                    await Navigation.PushModal<VideoConsultWaitingRoomViewModel, VideoConsultWaitingRoomViewModel.InitValues>(new VideoConsultWaitingRoomViewModel.InitValues(Video));
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the request, the caching or the navigation are only logged.
                Console.WriteLine(ex);

            }
            IsBusy = false;
        }
    }
   
}
