/*
 * The dashboard's side menu: the study's menu entries, loaded from the server, each opening the
 * screen its action names on the dashboard's navigation; and signing out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK.Services;
using Newtonsoft.Json;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        // The screen each menu action opens.
        public static readonly Dictionary<string, Func<INavigationService, Models.Menu, Task>> Actions = new Dictionary<string, Func<INavigationService, Models.Menu, Task>>
        {
            ["alerts"] = (navigation, menu) => navigation.Push<AlertsViewModel>(),
            ["appointments"] = (navigation, menu) => navigation.Push<AppointmentsViewModel>(),
            ["activity_history"] = (navigation, menu) => navigation.Push<FlowSurveyHistoryViewModel>(),
            ["site_contacts"] = (navigation, menu) => navigation.Push<SiteContactsViewModel>(),
            ["video_consults"] = (navigation, menu) => navigation.Push<VideoConsult.VideoConsultListViewModel>(),
            ["remote_consent"] = async (navigation, menu) =>
            {
                // The lambdas are static, so they make their own SDK instance to read the user's
                // consent grants.
                var clinical6 = new Clinical6SDK.Clinical6Instance();
                var grants = await clinical6.GetChildren<List<Clinical6SDK.Models.ConsentGrants>>(clinical6.User, new Clinical6SDK.Models.ConsentGrants().Type);
                // Only the first grant is opened; with none, choosing the entry does nothing.
                if (grants.Count > 0)
                    await navigation.Push<RemoteConsentViewModel, Clinical6SDK.Models.ConsentGrants>(grants[0]);
            },
            ["payments"] = async (navigation, menu) =>
            {
                // Resolved from the container each time the entry is chosen.
                var payments = AppContainer.Current.Resolve<IAmazonPaymentService>();
                var balance = await payments.GetAmazonPayments(new Clinical6SDK.Clinical6Instance().User.Id.ToString());
                // The balance read for the current user's id is passed on to the redeem page.
                await navigation.Push<AmazonRedeemPaymentViewModel, Clinical6SDK.Models.AmazonPayment>(balance);
            },
            ["consent_status"] = (navigation, menu) => navigation.Push<ConsentStatusViewModel>(),
            ["user_guide"] = (navigation, menu) => navigation.Push<UserGuideViewModel>(),
            ["videos"] = (navigation, menu) => navigation.Push<VideoListViewModel>(),
            ["information_pages"] = (navigation, menu) => navigation.Push<GenericHtmlListViewModel, GenericHtmlListInitParam>(new GenericHtmlListInitParam(menu.Title)),
        };

        readonly ICacheService _cacheService;
        /// <summary>
        /// Empty until InitImplementation loads the menus.
        /// </summary>
        Models.Menu[] _menus = new Models.Menu[0];

        public MenuViewModel(INavigationService navigationService, ICacheService cacheService) : base(navigationService)
        {
            _cacheService = cacheService;
            SignOutAction = new ActionTracker(SignOutTask);
        }

        public Models.Menu[] Menus { get => _menus; set => SetProperty(ref _menus, value); }

        public ActionTracker SignOutAction { get; }

        public ICommand OpenCommand => new Command<Models.Menu>(async menu =>
        {
            // A null menu, a null action or an action with no entry in Actions is ignored.
            if (menu?.Action == null || !Actions.TryGetValue(menu.Action, out var open))
                return;
            // Reading Value builds the dashboard if the Lazy has not built it yet; when it is the
            // dashboard, its drawer closes before the new screen is pushed.
            if (MainService.HomePage.Value is DashboardMasterPage dashboard)
                dashboard.IsPresented = false;
            await open(Navigation, menu);
        });

        protected override async Task InitImplementation()
        {
            // A raw GET with the cached auth token; the JSON is parsed below.
            var json = await (await Service()).SendRaw(HttpMethod.Get, "/v3/mobile_menus", null);
            // Each level of the payload may be null, giving an empty menu. Entries whose action is
            // not a key of Actions are dropped, so every listed entry opens a screen: for "alerts"
            // and an unknown "foo", only alerts is shown.
            Menus = JsonConvert.DeserializeObject<MenuPayload>(json)?.Json?.Menus?.Where(m => m.Action != null && Actions.ContainsKey(m.Action)).ToArray() ?? new Models.Menu[0];
        }

        async Task<Clinical6BaseService> Service()
        {
            // A new service is built on each call with the token read from the cache at that
            // moment.
            return new Clinical6BaseService { BaseUrl = EnvironmentConfig.ApiRoot, AuthToken = await _cacheService.GetAuthToken() };
        }

        // Ends the session on the server and on the phone, and goes back to sign-in.
        async Task SignOutTask()
        {
            try
            {
                // The session request is sent before ClearAll, because Service reads the auth
                // token from the cache.
                await (await Service()).SendRaw(HttpMethod.Delete, "/v3/mobile_users/sessions", null);
            }
            catch (Exception ex)
            {
                // A failed server sign-out is only logged, so the local sign-out below still runs.
                Console.WriteLine($"Sign out Exception: {ex}");
            }
            await _cacheService.ClearAll();
            Settings.SetBoleanProperty("IsLoginIn", false);
            await Xamarin.Essentials.SecureStorage.SetAsync("UserPin", string.Empty);
            // A new Lazy, so the next sign-in builds a fresh dashboard instead of showing the old
            // one.
            MainService.HomePage = new Lazy<Page>(() => new DashboardMasterPage());
            await Navigation.StartLogin<LoginPMAViewModel>();
        }
    }
}
