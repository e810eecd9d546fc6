/*
 * Loads a user guide PDF link for display. Init first builds the content service with the cached
 * auth token, then runs the load action, which reads the "article" content and takes the first
 * article's path URL. Load errors inside the action are swallowed so the page still ends up
 * loaded, and the refresh command reruns the same load. IsPdfAvailable follows UrlPdf so the view
 * can show or hide the document.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK.Services;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class UserGuideViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Null until ConfigureServices runs; ActionTask calls through it, so loading before
        /// configuration fails inside ActionTask's catch and leaves UrlPdf unchanged.
        /// </summary>
        IContentService _contentService;
        readonly ICacheService _cacheService;
        private readonly IDialogService _dialogService;
        public JsonApiHttpService ServiceSDK;
        private bool _isBusy;
        private bool isRefreshing;
        private bool isLoaded;
        string _urlPdf;
        #endregion
        #region Propierties
        public ActionTracker ViewAction { get; }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");

            }
        }

        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }

            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }

            set
            {
                isLoaded = value;
                OnPropertyChanged("IsLoaded");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    await ActionTask();
                });
            }
        }

        public UserGuideViewModel(INavigationService navigationService, ICacheService cacheService, IDialogService dialogService) : base(navigationService)
        {
            _cacheService = cacheService;
            _dialogService = dialogService;
            // Errors that escape ActionTask make the tracker pop this page off the navigation
            // stack.
            ViewAction = new ActionTracker(ActionTask, onError: OnPop);
            // Created here without a token; ConfigureServices adds the cached token later.
            ServiceSDK = new JsonApiHttpService { BaseUrl = EnvironmentConfig.ApiRoot };

        }

        private async Task OnPop(Exception arg)
        {
            await Navigation.Pop();
        }

        public string UrlPdf
        {
            get
            {
                return _urlPdf;
            }

            set
            {
                // Skipping equal values avoids redundant notifications; IsPdfAvailable is derived
                // from UrlPdf, so both are raised together.
                if (_urlPdf == value)
                    return;
                _urlPdf = value;
                OnPropertyChanged("UrlPdf");
                OnPropertyChanged("IsPdfAvailable");

            }
        }

        public bool IsPdfAvailable => !string.IsNullOrEmpty(UrlPdf);
        public string Title => "User Guide";


        #endregion
        #region Methods

        //Data Action
        public virtual async Task ActionTask()
        {
            try
            {
                var data = (await _contentService.Get("article")).FirstOrDefault();
                // The first content entry must hold a non-empty "article" array, and the URL is
                // read from path.url of its first element. Example: two articles yield only the
                // first one's URL.
                if (data != null && data["article"] != null && ((Newtonsoft.Json.Linq.JArray)data["article"]).Count > 0)
                {
                    UrlPdf = ((Newtonsoft.Json.Linq.JArray)data["article"])[0]["path"]["url"].ToString();
                }

            }
            catch
            { }

            // Runs whether or not the fetch succeeded, so a refresh always stops its spinner and
            // the page is marked loaded.
            IsRefreshing = false;
            OnPropertyChanged("HasAppoiments");
            IsLoaded = true;
        }

        public bool HasAppoimentsError => false;

        public bool HasAppoiments => false;

        /// <summary>Display any unauthorized token error to the user, using the SDK's error details.</summary>
        /// <param name="errorResponse">The SDK error response.</param>
        private async Task UnauthorizedAccess(ErrorResponse errorResponse)
        {
            if (!errorResponse.Errors.Any())
                return;

            var firstError = errorResponse.Errors.First();
            await _dialogService.ShowAlert(firstError.Title, firstError.Detail);
        }

        /// <summary>Sets the token and host on each service. Must be awaited so that the token can be fetch from the cache.</summary>
        private async Task ConfigureServices()
        {
            // Both services receive the token currently cached; this must be awaited before the
            // load action for the content call to carry that token.
            ServiceSDK.AuthToken = await _cacheService.GetAuthToken();
            ServiceSDK.BaseUrl = EnvironmentConfig.ApiRoot;

            this._contentService = new ContentService
            {
                AuthToken = await _cacheService.GetAuthToken(),
                BaseUrl = EnvironmentConfig.ApiRoot
            };
        }

        protected override async Task InitImplementation()
        {
            // Order matters: the content service must exist before ViewAction runs ActionTask.
            await this.ConfigureServices();
            await this.ViewAction.Run();
        }
        #endregion
    }
}
