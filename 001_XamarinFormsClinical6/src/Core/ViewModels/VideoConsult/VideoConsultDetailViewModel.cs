/*
 * Drives the screen shown before a video consultation starts: initialization requests join details
 * for the consultation passed in, and a later action opens the waiting room. The request posts a
 * JSON:API body to the join endpoint, copies the API key and join token from the response meta
 * onto the shared list cell, and sets DataLoaded. A failed response, or one without meta, pops the
 * page. Because the waiting room receives the same cell object, the join details stored here are
 * what it sees.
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
using Clinical6SDK.Services;
using Newtonsoft.Json.Linq;
using JsonApiSerializer.JsonApi;
using Newtonsoft.Json;
using ZXing;
using Clinical6SDK;
using Clinical6SDK.Models;
using Clinical6SDK.ViewModels;
using Clinical6SDK.Services.Requests;


namespace Xamarin.Forms.Clinical6.Core.ViewModels.VideoConsult
{
    public class VideoConsultDetailViewModel : BaseViewModel<VideoConsultDetailViewModel.InitValues>
    {
        public class InitValues
        {
            public VideoConsultListCellViewModel Video { get;  }

            public InitValues(VideoConsultListCellViewModel video)
            {
                Video = video;
            }
        }

        public static INavigation AppNavigation { get; internal set; }
        public ActionTracker LoadDataAction { get; }
        public ActionTracker NavigateToRoomAction { get; }
        private bool _dataLoaded = false;
        public readonly ICacheService _cacheService;

        public VideoConsultDetailViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService)
        {
            _cacheService = cacheService;
            NavigateToRoomAction = new ActionTracker(NavigateToRoomActionTask);
            // The load tracker is given a delegate that reports whether the room navigation
            // tracker is busy.
            LoadDataAction = new ActionTracker(LoadDataActionTask, NavigateToRoomActionIsBusy);
        }

        public bool DataLoaded
        {
            get
            {
                return _dataLoaded;
            }
            set
            {
                // Raises change notification only on an actual change, so setting true twice
                // notifies once.
                if (_dataLoaded!=value)
                {
                    _dataLoaded = value;
                    OnPropertyChanged("DataLoaded");
                }
            }
        }

        bool NavigateToRoomActionIsBusy() => NavigateToRoomAction.IsBusy;


        protected override async Task InitImplementation()
        {
            await LoadDataAction.Run();
        }

        public async Task NavigateToRoomActionTask()
        {
            // On Android the waiting room opens only if the permission manager reports that
            // permissions are granted; otherwise the action ends without navigating. Other
            // platforms skip the check.
            if (Device.RuntimePlatform==Device.Android)
            {
                IPermissionManager permissionManager = DependencyService.Get<IPermissionManager>();

                bool hasPermissions = permissionManager.CheckPermissions();
                if (hasPermissions)
                {
                   await LoadVc();

                }
            }
            else
            {
                await LoadVc();
            }
   
        }

        public async Task LoadDataActionTask()
        {
            var provider = new Clinical6SDK.Services.GenericJsonHttpService();

            Options option = new Options()
            {
                Url = "/v3/video_consultation_join"
            };


            // The body is built by concatenation, splicing in the consultation id and the first
            // participant's id. Participants must hold at least one entry, and this line runs
            // before the try block, so an empty list throws out of the method rather than popping
            // the page.
            var data = "{\u2028                'data':{\u2028                    'attributes':{},\u2028                    'relationships':{\u2028                        'video_consultation':{\u2028                            'data':{\u2028                                'id':"+ InitParam.Video.VideoConsult.Id +",\u2028                                'type':'video_consultations'\u2028                            }\u2028                        },\n                        'video_consultation_participant':{\n                            'data':{\n                                'id':" + InitParam.Video.VideoConsult.Participants[0].Id + ",\n                                'type':'video_consultation_participants'\n                            }\n                        }\u2028                    }\u2028                }\u2028            }";

            try
            {
                var resp = await provider.Insert<DocumentRoot<VideoConsultationJoin>>(data, option);
                var consultationJoin = resp.Data;
                consultationJoin.Meta = new VideoConsultationJoinMeta();

                if (resp.Meta != null)
                {

                    var sessionInfo = resp.Meta;

                    // GetOrDefault supplies an empty string when a key is absent, so a missing key
                    // leaves ApiKey or JoinToken empty rather than failing.
                    JToken apikey = sessionInfo.GetOrDefault("api_key", string.Empty);
                    JToken jointoken = sessionInfo.GetOrDefault("join_token", string.Empty);


                    consultationJoin.Meta.ApiKey = apikey.ToString();
                    consultationJoin.Meta.JoinToken = jointoken.ToString();
                    // Storing the join on the cell passed in makes it visible to the waiting room,
                    // which is created with that same cell.
                    InitParam.Video.Join = consultationJoin;
                    InitParam.Video.Join.session_identity = consultationJoin.attributes.session_identity;
                    DataLoaded = true;

                }
                else
                {
                    await Navigation.Pop();
                }
            }
            catch
            {
                // Any failure of the request, or of reading its result, closes this page.
                await Navigation.Pop();
            }


        }


        private async Task LoadVc()
        {
            try
            {
                // Errors from the modal push are only written to the console, so the calling
                // action completes normally.
                await Navigation.PushModal<VideoConsultWaitingRoomViewModel, VideoConsultWaitingRoomViewModel.InitValues>(new VideoConsultWaitingRoomViewModel.InitValues(InitParam.Video));
            }
            catch (Exception ee)
            {
                Console.WriteLine(ee.ToString());
            }

        }

    }
}
