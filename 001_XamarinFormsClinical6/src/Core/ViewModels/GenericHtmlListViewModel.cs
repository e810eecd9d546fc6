/*
 * Lists content entries of type generic_html_page and opens the chosen one in a detail page. Init
 * sets the page title from the init parameter and runs LoadDataAction, guarded by IsRefreshing so
 * overlapping loads are skipped. The action fetches entries using the current API root and cached
 * auth token, wraps each in a ContentCellViewModel and replaces GenericHtmlList. AutoRefresh can
 * repeat Init on a timer while AutoRefreshEnable stays true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Xamarin.Forms.Clinical6.Cells;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class GenericHtmlListViewModel : BaseViewModel<GenericHtmlListInitParam>
    {
        private readonly INavigationService _navigationService;
        ObservableCollection<ContentCellViewModel> _genericHtmlList = null;
        public Content _selectedItem = null;
        private bool _isRefreshing = false;
        private bool _autoRefreshEnable = false;
        /// <summary>
        /// Created here rather than injected. The load method casts it back to ContentService to
        /// set its URL and token.
        /// </summary>
        private readonly IContentService _contentService = new  ContentService();

        public ObservableCollection<ContentCellViewModel> GenericHtmlList
        {
            get => _genericHtmlList;
            set
            {
                _genericHtmlList = value;
                OnPropertyChanged(nameof(GenericHtmlList));
            }
        }

        public ICommand SelectedItemCommand
        {
            get
            {
                // Each read of this property builds a new command. A null item does nothing;
                // otherwise the detail page receives the item's title and content.
                return new Command<ContentCellViewModel>((currentItem) =>
                {
                    if (currentItem is object)
                    {
                        var param = new GenericHtmlInitParam(currentItem.Content.Title, currentItem.Content);
                        _navigationService.Push<GenericHtmlViewModel, GenericHtmlInitParam>(param);
                    }

                });
            }
        }

        public Content SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool AutoRefreshEnable
        {
            get => _autoRefreshEnable;
            set
            {
                _autoRefreshEnable = value;
                OnPropertyChanged(nameof(AutoRefreshEnable));
            }
        }

        public void AutoRefresh()
        {
            // Every 20 seconds the callback reruns Init if enabled. Init's task is started without
            // awaiting, so the timer does not wait for the load. Returning AutoRefreshEnable stops
            // the timer once the flag is false.
            Device.StartTimer(TimeSpan.FromSeconds(20), () =>
            {
                if (AutoRefreshEnable)
                {
                    InitImplementation();
                }
                return AutoRefreshEnable;
            });
        }

        /// <summary>
        /// The page's busy state follows the load action.
        /// </summary>
        public override BusyTracker PageBusy => LoadDataAction;

        public ActionTracker LoadDataAction { get; }

        public GenericHtmlListViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            LoadDataAction = new ActionTracker(LoadGenericHtmlList);

        }

        protected override async Task InitImplementation()
        {
            // A call made while a load is running returns at once. The finally block clears the
            // flag even when the load throws.
            if (!IsRefreshing)
            {
                try
                {
                    IsRefreshing = true;
                    
                    PageTitle = InitParam.PageTitle;
                    await LoadDataAction.Run();
                }
                finally
                {
                    IsRefreshing = false;
                }
            }
        }

        public async Task LoadGenericHtmlList()
        {
            try
            {
                ((ContentService)_contentService).BaseUrl = EnvironmentConfig.ApiRoot;
                ((ContentService)_contentService).AuthToken = await new CacheService().GetAuthToken();
                // The service's URL and token are set just before this call on every load. The
                // query asks only for generic_html_page entries.
                var results = await _contentService.Get("generic_html_page");
                var contentCells = new List<ContentCellViewModel>();

                foreach (var item in results)
                {
                    contentCells.Add(new ContentCellViewModel(item));
                }
                // The collection is replaced whole, raising one change notification instead of one
                // per item.
                GenericHtmlList = new ObservableCollection<ContentCellViewModel>(contentCells);


            }

            catch (Exception ex)
            {
                // Failures are only logged. GenericHtmlList keeps its previous contents, which are
                // null before the first successful load.
                Console.WriteLine($"LoadGenericHtmlList Exception: {ex}");
            }
        }
    }
}
