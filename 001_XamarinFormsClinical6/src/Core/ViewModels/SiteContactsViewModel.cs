/*
 * Lists the contacts of the user's site. On init it reads the site id from the application's
 * Properties store, fetches that site's contacts through the JSON API service and wraps each in a
 * cell view model inside a new observable collection. If no usable id is stored, it asks the user
 * service for sites and reads the store again before fetching. Change notifications for List,
 * IsBusy and IsRefreshing keep the bound view in sync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels.Cells;
using Xamarin.Forms.Clinical6.Core.Models;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class SiteContactsViewModel : BaseViewModel
    {
        #region Fields
        private ObservableCollection<SiteContactListCellViewModel> _list;
        private SiteContactListCellViewModel _selectedItem;
        public readonly ICacheService _cacheService;
        public readonly IUserService _userService;
        private bool isBusy;
        private bool _isRefreshing;
        #endregion

        public ActionTracker LoadDataAction { get; }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                this.OnPropertyChanged("IsBusy");
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }

            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        public SiteContactsViewModel(INavigationService navigationService,
           ICacheService cacheService, IUserService userService
           )
            : base(navigationService)
        {
            // The tracker wraps the same load routine and ignores its errors; InitImplementation
            // calls the routine directly rather than through the tracker.
            LoadDataAction = new ActionTracker(LoadDataActionTask, onError: ActionTracker<object>.IgnoreErrors);
            _cacheService = cacheService;
            _userService = userService;
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsRefreshing = true;
                    IsRefreshing = false;
                });
            }
        }

        #region Properties

        public ObservableCollection<SiteContactListCellViewModel> List
        {
            get { return _list; }
            set
            {
                // Notifies only when a different collection instance is assigned.
                if (value != _list)
                {
                    _list = value;
                    OnPropertyChanged("List");
                }
            }
        }

        public SiteContactListCellViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (value == null)
                    return;

                OnPropertyChanged("SelectedItem");
                OnPropertyChanged("List");
            }
        }

        #endregion
        
        public string SiteId
        {
            get
            {
                // Returns the literal "N/A" when no site id has been stored, and that value never
                // parses as a number below.
                if (!Application.Current.Properties.ContainsKey("Site.Id"))
                {
                    return "N/A";
                }
                
                return Application.Current.Properties["Site.Id"].ToString();
            }
        }
        //Data Action
        protected override async Task InitImplementation()
        {
            await LoadDataActionTask();
        }

        public async Task LoadDataActionTask()
        {
            List<Clinical6SDK.Helpers.SiteContact> siteContacts;
            siteContacts = await GetSiteContactsResponsesAsync(SiteId);
            // A new collection is assigned first, raising List's notification, and items are added
            // after; each Add then notifies through the observable collection itself.
            this.List = new ObservableCollection<SiteContactListCellViewModel>();
            foreach (var x in siteContacts)
            {
                var model = new SiteContactListCellViewModel(x);
                this.List.Add(model);
            };
        }

        private async Task<List<Clinical6SDK.Helpers.SiteContact>> GetSiteContactsResponsesAsync(string siteId)
        {
            // The service is built on each call, so it carries the auth token currently in the
            // cache.
            var service = new JsonApiHttpService { BaseUrl = EnvironmentConfig.ApiRoot, AuthToken = await _cacheService.GetAuthToken() };
            // Example: a stored "42" gives 42 at once. "N/A" fails to parse, so the sites are
            // requested and the id is read again; if it still fails, TryParse leaves 0 and
            // contacts for site 0 are requested.
            if (!int.TryParse(SiteId, out int resulSite))
            {
                await _userService.GetSites();
                int.TryParse(SiteId, out resulSite);
            }
            return await service.GetChildren<System.Collections.Generic.List<Clinical6SDK.Helpers.SiteContact>>(new Site { Id = resulSite }, new Clinical6SDK.Helpers.SiteContact().Type);
        }
    }
}
