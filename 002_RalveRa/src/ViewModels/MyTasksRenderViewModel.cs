/*
 * Drives a home screen for a study participant: the list of open flow tasks, consent and
 * eligibility state, the study week, contact details for the participant's site, and the
 * notification badge. Startup runs InitImplementation, which loads the task list, reads a stored
 * consent flag, loads site details and then runs RefreshStatus. Later refreshes come from the
 * 10-second AutoRefresh timer, the pull-to-refresh RefreshCommand, and the callbacks fired when an
 * opened flow is exited or submitted. Each of these calls LoadData, which is guarded by
 * loadingTable so that overlapping calls return at once. Many computed properties (HasFlows,
 * NoDataAvaiable, the Site* placeholders) are recalculated only when explicit OnPropertyChanged
 * calls name them, so new loaders must raise the same notifications.
 */
using System;
using Clinical6SDK.Helpers;
using Device = Xamarin.Forms.Device;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Clinical6SDK.Common.Exceptions;
using RalveRa.Models;
using Clinical6SDK;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6;
using Xamarin.Forms.Clinical6.Views;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.ViewModels;

namespace RalveRa.ViewModels
{
    /// <summary>
    /// View model behind the task list; it inherits navigation and InitImplementation plumbing from
    /// BaseViewModel.
    /// </summary>
    public class MyTasksRenderViewModel : BaseViewModel
    {
        private readonly IUserService _userService;
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Backs IsDataAvailable, which is cleared while LoadConsultationStatusTask runs and set
        /// again when it finishes or when onTaskError handles a failure.
        /// </summary>
        private bool _isDataAvailable;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Public SDK service whose AuthToken is refreshed from the cache on every LoadData call;
        /// its BaseUrl is fixed in the constructor.
        /// </summary>
        public Clinical6BaseService ServiceSDK;
        private readonly IApiRequestFactory _apiRequestFactory;

        private string _Phone;
        private string _sitePiName;
        /// <summary>
        /// The getter substitutes the localized NotAvailable text for a null or empty value, so the
        /// view never shows a blank field; the setter stores the raw value and raises a change only
        /// when it differs.
        /// </summary>
        public string SitePiName
        {
            get
            {
                return string.IsNullOrEmpty(_sitePiName) ? AppHelpers.Localized ("NotAvailable") : _sitePiName;
            }
            set 
            {
                if (_sitePiName != value)
                {
                    _sitePiName = value;
                    OnPropertyChanged("SitePiName");
                }
            } 
        }

        private string _siteEmail;
        /// <summary>
        /// Reads and writes like SitePiName: a placeholder on read when empty, and a notification
        /// only on a real change.
        /// </summary>
        public string SiteEmail
        {
            get
            {
                return string.IsNullOrEmpty(_siteEmail) ? AppHelpers.Localized ("NotAvailable") : _siteEmail;
            }
            set
            {
                if (_siteEmail != value)
                {
                    _siteEmail = value;
                    OnPropertyChanged("SiteEmail");
                }
            }
        }

        /// <summary>
        /// The primary contact's phone, filled by ViewSiteTask; it uses the same
        /// placeholder-on-empty getter as the other site fields.
        /// </summary>
        public string Phone
        {
            get
            {
                return string.IsNullOrEmpty(_Phone) ? AppHelpers.Localized ("NotAvailable") : _Phone;
            }
            set 
            {
                if (_Phone != value)
                {
                    _Phone = value;
                    OnPropertyChanged("Phone");
                }
            }
        }

        private string _siteName;
        /// <summary>
        /// Site display name from ViewSiteTask; it follows the same empty-to-placeholder rule.
        /// </summary>
        public string SiteName
        {
            get
            {
                return string.IsNullOrEmpty(_siteName) ? AppHelpers.Localized ("NotAvailable") : _siteName;
            }
            set 
            {
                if (_siteName != value)
                {
                    _siteName = value;
                    OnPropertyChanged("SiteName");
                }
            }
        }

        private string _siteAddress;
        /// <summary>
        /// Street part of the site address, built in ViewSiteTask from Address or AddressLine1 plus
        /// AddressLine2.
        /// </summary>
        public string SiteAddress
        {
            get
            {
                return string.IsNullOrEmpty(_siteAddress) ? AppHelpers.Localized("NotAvailable") : _siteAddress;
            }
            set
            {
                if (_siteAddress != value)
                {
                    _siteAddress = value;
                    OnPropertyChanged("SiteAddress");
                }
            }
        }

        private string _siteZipCode;
        /// <summary>
        /// Holds city, state and postal code joined with ", " by ViewSiteTask, despite its name.
        /// </summary>
        public string SiteZipCode
        {
            get
            {
                return string.IsNullOrEmpty(_siteZipCode) ? AppHelpers.Localized("NotAvailable") : _siteZipCode;
            }
            set
            {
                if (_siteZipCode != value)
                {
                    _siteZipCode = value;
                    OnPropertyChanged("SiteZipCode");
                }
            }
        }

        private bool _autoRefreshEnable = true;
        /// <summary>
        /// Controls the AutoRefresh timer: the timer callback returns this value, so setting it to
        /// false ends the timer at its next tick.
        /// </summary>
        public bool AutoRefreshEnable
        {
            get
            {
                return _autoRefreshEnable;
            }
            set 
            {
                if (_autoRefreshEnable != value)
                {
                    _autoRefreshEnable = value;
                    OnPropertyChanged("AutoRefreshEnable");
                }
            }
        }

        /// <summary>
        /// Chooses the singular resource only when ActivitiesNumber is exactly 1; zero and every
        /// other count use the plural format, e.g. 3 formats the plural text with 3.
        /// </summary>
        public string ActivitiesTitle
        {
            get
            {
                return ActivitiesNumber == 1 ? string.Format(AppHelpers.Localized("HomeYouHaveActivity"), ActivitiesNumber) : string.Format(AppHelpers.Localized("HomeYouHaveActivities"), ActivitiesNumber);
            }
        }

        private int _activitiesNumber;
        /// <summary>
        /// Maintained by the HasFlows getter rather than by the loaders; its setter also raises
        /// ActivitiesTitle so the heading follows the count.
        /// </summary>
        public int ActivitiesNumber
        {
            get
            {
                return _activitiesNumber;
            }
            set
            {
                if (_activitiesNumber != value)
                {
                    _activitiesNumber = value;
                    OnPropertyChanged("ActivitiesNumber");
                    OnPropertyChanged("ActivitiesTitle");
                }
            }
        }

        /// <summary>
        /// Formats the current week against a fixed total of 12, which matches the cap applied in
        /// LoadProfileData.
        /// </summary>
        public string WeekTitle
        {
            get
            {
                return string.Format(AppHelpers.Localized("HomeWeek"), WeekNumber, 12);
            }
        }

        private int _weekNumber;
        /// <summary>
        /// Starts at 1 from the constructor and is recomputed by LoadProfileData; the setter also
        /// raises WeekTitle.
        /// </summary>
        public int WeekNumber
        {
            get
            {
                return _weekNumber;
            }
            set
            {
                if (_weekNumber != value)
                {
                    _weekNumber = value;                 
                    OnPropertyChanged("WeekNumber");
                    OnPropertyChanged("WeekTitle");
                }
            }
        }

        private bool _isLoadingProfile;
        /// <summary>
        /// True while LoadProfileData is fetching the profile; it is cleared after the fetch even
        /// when the fetch throws, because the inner catch swallows the error.
        /// </summary>
        public bool IsLoadingProfile
        {
            get
            {
                return _isLoadingProfile;
            }
            set
            {
                if (_isLoadingProfile != value)
                {
                    _isLoadingProfile = value;
                    OnPropertyChanged("IsLoadingProfile");
                }
            }
        }

        public bool IsDataAvailable
        {
            get
            {
                return _isDataAvailable;
            } 
            set
            {
                if (_isDataAvailable != value)
                {
                    _isDataAvailable = value;
                    OnPropertyChanged("IsDataAvailable");
                }
            }
        }

        private string _patientName;
        /// <summary>
        /// The getter returns the localized welcome sentence with the name inserted, not the raw
        /// name, and returns an empty string when no name is set.
        /// </summary>
        public string PatientName
        {
            get 
            { 
                return !string.IsNullOrEmpty(_patientName) ? string.Format(AppHelpers.Localized("HomeWelcome"), _patientName) : string.Empty;
            }
            set
            {
                if (_patientName != value)
                {
                    _patientName = value;
                    OnPropertyChanged("PatientName");
                }
            }
        }

        /// <summary>
        /// Creates the three ActionTrackers, each pairing a task with an error handler: load and
        /// refresh failures are logged, while a failure to open the mail link shows an alert.
        /// </summary>
        public MyTasksRenderViewModel(INavigationService navigationService, IUserService userService, IDialogService dialogService, ICacheService cacheService, IClinical6Instance clinical6Instance, IApiRequestFactory apiRequestFactor) : base(navigationService)
        {
            // Set before the rest of construction so WeekTitle reads week 1 until a profile has
            // been loaded.
            WeekNumber = 1; 
            _dialogService = dialogService;
            _userService = userService;
            _cacheService = cacheService;
            Clinical6Instance = clinical6Instance;

            LoadConsultationStatus = new ActionTracker(LoadConsultationStatusTask, null, onTaskError); 
            RefreshStatus = new ActionTracker(RefreshStatusTask, null, onTaskError);
            Callsite = new ActionTracker(CallSiteTask, null, onPhoneTaskError);
            ServiceSDK = new Clinical6BaseService();
            ServiceSDK.BaseUrl = EnvironmentConfig.ApiRoot;
            _apiRequestFactory = apiRequestFactor;
        }

        /// <summary>
        /// Starts a platform timer that fires every 10 seconds; a tick is skipped when a previous
        /// RefreshStatus run is still busy, so refreshes never stack up.
        /// </summary>
        public void AutoRefresh()
        {
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (_autoRefreshEnable)
                    {
                        if (!RefreshStatus.IsBusy)
                        {
                            RefreshStatus.Run();
                        }
                    }

                    // Returning false here is what stops Device.StartTimer, so turning
                    // AutoRefreshEnable off ends the loop permanently; a new AutoRefresh call is
                    // needed to restart it.
                    return _autoRefreshEnable;
                });
        }

        /// <summary>
        /// Error path for the load and refresh trackers: it logs the exception and sets
        /// IsDataAvailable back to true so the view leaves its loading state even after a failure.
        /// </summary>
        private Task onTaskError(Exception ex)
        {
            Console.WriteLine(ex.ToString());
            IsDataAvailable = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Error path for Callsite, shown to the user as an alert because opening the mail composer
        /// was a direct user action.
        /// </summary>
        private async Task onPhoneTaskError(Exception ex)
        {
            await _dialogService.ShowAlert("Error", AppHelpers.Localized ("HomePageNoPhoneCall"), AppHelpers.Localized("OkTitle"));
        }

        /// <summary>
        /// Startup order: tasks for the stored site member, consent flag from settings, site
        /// contact details, then a full RefreshStatus, which reloads tasks and server-side
        /// registration status.
        /// </summary>
        protected override async Task InitImplementation()
        {
            // Expects the application properties to already hold the site member id as a boxed int
            // under "SiteMember".
            SiteMember = (int)Application.Current.Properties["SiteMember"];
            await LoadData(SiteMember);
            // A missing stored value counts as "consent_not_complete", so consent is required
            // unless the saved status is exactly "consent_complete", ignoring case.
            var consentStatus = string.IsNullOrEmpty(Settings.GetProperty("ConsetStatus")) ? "consent_not_complete" : Settings.GetProperty("ConsetStatus");
            IsConsentRequired = consentStatus.ToLower() == "consent_complete" ? false : true;
            await ViewSiteTask();
            await RefreshStatus.Run();
        }

        private bool _isLoading = true;
        /// <summary>
        /// Starts as true so NoDataAvaiable reports no data until the first LoadData reaches its
        /// finally block.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if(_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        private bool _isConsentRequired;
        /// <summary>
        /// When consent becomes required and tasks are listed, the setter empties Flows in place;
        /// the list reference is unchanged, so callers raise HasFlows and NoDataAvaiable afterwards
        /// to update the view.
        /// </summary>
        public bool IsConsentRequired
        {
            get
            {
                return _isConsentRequired;
            }
            set
            {
                if (_isConsentRequired != value)
                {
                    _isConsentRequired = value;
                    OnPropertyChanged("IsConsentRequired");
                    if (HasFlows)
                        if (_isConsentRequired)
                            if (Flows != null)
                                Flows.Clear();
                }
            }
        }

        private bool _isEligibilityPending;
        /// <summary>
        /// Set by LoadConsentStatusData when the registration status is "new"; it forces
        /// NoDataAvaiable to true.
        /// </summary>
        public bool IsEligibilityPending
        {
            get
            {
                return _isEligibilityPending;
            }
            set
            {
                if (_isEligibilityPending != value)
                {
                    _isEligibilityPending = value;
                    OnPropertyChanged("IsEligibilityPending");
                }
            }
        }

        /// <summary>
        /// Asks the server for the user's registration status, keyed by the email kept in secure
        /// storage, and maps it onto the consent and eligibility flags or sends the user to the
        /// disabled-account page.
        /// </summary>
        public async Task LoadConsentStatusData()
        {
            var email = string.Empty;
            try
            {
                // A secure storage failure is only logged, and the request then goes ahead with
                // whatever email value is left.
                email = await Xamarin.Essentials.SecureStorage.GetAsync("NewSavedEmail");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            var parameters = _apiRequestFactory.GetRegistrationStatusRequest(email);
            var client = new Clinical6MobileUserService();
            client.BaseUrl = EnvironmentConfig.ApiRoot;
            // A separate mobile user service is built here, with the cached auth token, instead of
            // using Clinical6Instance.
            client.AuthToken = await _cacheService.GetAuthToken();

            try
            {
                var response = (await client.GetRegistrationStatusWithResponse<JsonApiSerializer.JsonApi.DocumentRoot<Xamarin.Forms.Clinical6.Core.Models.Responses.ResgistrationStatusResponse>>(parameters));
                var resultado = response.Data.Value.ToLower();

                // "consent" and "consenting" both mean consent is still required; any other status
                // clears the flag.
                IsConsentRequired = resultado == "consent" || resultado == "consenting" ? true : false;

                IsEligibilityPending = resultado == "new" ? true : false;

                // These four statuses end participation: the method navigates away and returns
                // early, so the property notifications at the end are not raised.
                if (resultado == "study_complete" || resultado == "withdrawn" || resultado == "screening_failed" || resultado == "inactive")
                {
                    await Navigation.Push<DisabledAccountViewModel>();
                    return;
                }
                else
                {
                    // Pending eligibility or required consent hides all tasks by emptying the
                    // current list in place.
                    if ((HasFlows && IsEligibilityPending) || (HasFlows && IsConsentRequired)) 
                         Flows.Clear();
                }
            }
            catch {}

            OnPropertyChanged("HasFlows");
                                OnPropertyChanged("IsConsentRequired");
            OnPropertyChanged("IsEligibilityPending");
        }

        /// <summary>
        /// Guard that keeps LoadData from running twice at once, since the timer, the refresh
        /// command and the flow callbacks can all call it concurrently.
        /// </summary>
        private bool loadingTable;

        /// <summary>
        /// Loads the participant's open flow tasks for the given site member into Flows; a null or
        /// 0 site member, or a load already running, makes it return without touching Flows or
        /// IsLoading.
        /// </summary>
        public async Task LoadData(int? siteMember)
        {

            try
            {
                if (siteMember == null)
                {
                    return;
                }

                if (siteMember == 0) return;
                if (loadingTable) return; 

                loadingTable = true;

                var userId = await _cacheService.GetUserId();

                // Refreshes the token on ServiceSDK, although the task query below goes through
                // Clinical6Instance.
                ServiceSDK.AuthToken = await _cacheService.GetAuthToken();
                Options requestOptions = new Options();
                // The server-side filters keep only sub-task occurrences that the participant
                // executes and that are marked for display in the app.
                requestOptions.Url = $"/v3/trials/site_members/{siteMember}/study/sub_task_occurrences?filters[sub_task_definition][system_executed]=false&filters[sub_task_definition][site_user_executed]=false&filters[sub_task_definition][show_in_pma]=true";
                try
                {
                    var subTaskOccurences = await Clinical6Instance.Get<List<StudySubTaskOccurrence>>(null, requestOptions);

                    List<FlowItemModel> newFlows = null;
                    if (subTaskOccurences != null)
                    {
                        newFlows = new List<FlowItemModel>();
                        foreach (var subTaskOccurence in subTaskOccurences)
                        {
                            // Keeps only occurrences backed by a flow connection whose status is
                            // not completed, expired or skipped; occurrences of every other type
                            // are ignored.
                            if (subTaskOccurence.Taskable.Type == "c6__flow_connections" && subTaskOccurence.Status != "completed" && subTaskOccurence.Status != "expired" && subTaskOccurence.Status != "skipped")
                            {
                                // The cast is valid because the type check above only admits
                                // "c6__flow_connections" taskables.
                                var flow = ((FlowConnection)subTaskOccurence.Taskable).Flow;
                                FlowItemModel newItem = new FlowItemModel();
                                newItem.Name = subTaskOccurence.SubTaskDefinition.Title;
                                if (!string.IsNullOrEmpty(subTaskOccurence.SubTaskDefinition.Body))
                                {
                                    newItem.Description = subTaskOccurence.SubTaskDefinition.Body;
                                }

                                if (subTaskOccurence.SubTaskDefinition.Image != null && !string.IsNullOrEmpty(subTaskOccurence.SubTaskDefinition.Image.Url))
                                {
                                    newItem.ImageTask = subTaskOccurence.SubTaskDefinition.Image.Url;
                                }

                                newItem.ButtonTitle = subTaskOccurence.SubTaskDefinition.Button;
                                // Stores the flow id as the item's PermanentLink;
                                // ExecuteLoadFlowCommand later fetches the full flow by this id.
                                newItem.PermanentLink = flow.Id.ToString(); 
                                newItem.Task = subTaskOccurence;
                                newFlows.Add(newItem);
                            }
                        }
                    }

                    // Flows is replaced only when the ordered list of task ids changes: old [4, 7]
                    // with new [4, 7] keeps the existing list and avoids rebinding on every poll,
                    // while new [7, 4] or [4] replaces it.
                    if (Flows != null && newFlows != null)
                    {
                        if (!newFlows.Select(f => f.Task.Id).SequenceEqual(Flows.Select(f => f.Task.Id)))
                        {
                            Flows?.Clear();
                            Flows = newFlows;
                        }
                    }
                    else
                    {
                        // With no previous list, or a null server result, the new value is
                        // assigned directly, so Flows may become null.
                        Flows?.Clear();
                        Flows = newFlows;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
                finally
                {
                    // Raising HasFlows makes the view call its getter, which also updates
                    // ActivitiesNumber and so the heading.
                    OnPropertyChanged("HasFlows");
                    IsLoading = false;
                    OnPropertyChanged("NoDataAvaiable");
                    loadingTable = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                // The outer catch only resets the guard; this path is reached when reading the
                // cache throws, before the inner finally exists.
                loadingTable = false;
            }
        }

        /// <summary>
        /// Not stored: it is recomputed each time the view is notified. It is true while loading,
        /// while consent or eligibility blocks tasks, or when no task is listed.
        /// </summary>
        public bool NoDataAvaiable
        {
            get
            {
                if (IsConsentRequired || IsEligibilityPending || IsLoading)
                {
                    return true;
                }
                else
                {
                    return !HasFlows || IsLoading;
                }
            }
        }

        private List<FlowItemModel> _flows;
        public List<FlowItemModel> Flows
        {
            get
            {
                return _flows;
            }
            set
            {
                if (_flows != value)
                {
                    _flows = value;
                    OnPropertyChanged("Flows");
                }
            }
        }

        private bool _isRefreshing;
        /// <summary>
        /// The setter raises a change on every assignment, with no equality check, so the
        /// pull-to-refresh spinner always hears both the start and the end.
        /// </summary>
        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        /// <summary>
        /// Each read builds a new Command. The refresh order is server consent status, tasks,
        /// profile and week, and then notifications for the derived flags so the empty-state view
        /// matches the new data.
        /// </summary>
        public ICommand RefreshCommand
        {
            get 
            {
                return new Command(
                    async () =>
                    {
                        IsRefreshing = true;
                        IsLoading = true;
                        await LoadConsentStatusData();
                        await LoadData(SiteMember);

                        OnPropertyChanged("HasFlows");

                        await LoadProfileData();

                        OnPropertyChanged("IsConsentRequired");
                        OnPropertyChanged("IsEligibilityPending");
                        OnPropertyChanged("NoDataAvaiable");
                        IsLoading = false;
                        IsRefreshing = false;
                    });
            }
        }

        private Command _loadFlowCommand;

        /// <summary>
        /// Created once and reused; the bound cell object is passed to ExecuteLoadFlowCommand as
        /// its parameter.
        /// </summary>
        public Command OnLoadFlowCommand
        {
            get { return _loadFlowCommand ?? (_loadFlowCommand = new Command<object>(ExecuteLoadFlowCommand)); }
        }

        /// <summary>
        /// A getter with a side effect: each read sets ActivitiesNumber to the list count, or to 0
        /// when Flows is null or empty, then reports whether any tasks exist.
        /// </summary>
        public bool HasFlows
        {
            get
            {
                if (Flows?.Count > 0)
                {
                    ActivitiesNumber = Flows.Count;
                }
                else
                {
                    ActivitiesNumber = 0;
                }
                return Flows?.Count > 0;
            }
        }


        /// <summary>
        /// Runs LoadConsultationStatusTask; failures go to onTaskError.
        /// </summary>
        public ActionTracker LoadConsultationStatus { get; }                                                   
        public IClinical6Instance Clinical6Instance { get; private set; }
        /// <summary>
        /// Runs RefreshStatusTask for InitImplementation and the AutoRefresh timer; its IsBusy flag
        /// is what the timer checks.
        /// </summary>
        public ActionTracker RefreshStatus { get; }
        /// <summary>
        /// Runs CallSiteTask; failures raise the alert in onPhoneTaskError.
        /// </summary>
        public ActionTracker Callsite { get; }
        /// <summary>
        /// Opens the tapped task's flow: it fetches the full flow, prepares or resumes a draft,
        /// attaches completion callbacks and then navigates to the flow page.
        /// </summary>
        private async void ExecuteLoadFlowCommand(object cell)
        {
            // Taps are ignored while any load is running, which also blocks a second tap until
            // this method finishes.
            if (IsLoading)
                return;
            FlowProcessInitValues initValues = null;
            try
            {
                try
                {
                    IsLoading = true;
                    var flowItem = cell as FlowItemModel;
                    var idUser = Convert.ToInt32(await _cacheService.GetUserId());

                    var occurrence = flowItem.Task;
                    var flow = ((FlowConnection)occurrence.Taskable).Flow;
                    // The list only carries the flow id, so the full flow is fetched to get its
                    // name and permanent link.
                    var singleFlow = await Clinical6Instance.Get(new Flow { Id = flow.Id });

                    flowItem.Name = singleFlow.Name;
                    var simpleFlow = new Xamarin.Forms.Clinical6.Core.Models.SimpleFlowSummary();
                    simpleFlow.PermanentLink = singleFlow.PermanentLink;
                    initValues = new FlowProcessInitValues(simpleFlow, flowItem.Task.Title, idUser);

                    // Without a draft one is saved first so progress has somewhere to live; an
                    // existing draft supplies its progress and asks the flow page to show earlier
                    // answers.
                    if (occurrence.SubTaskDraft == null)
                    {
                        try
                        {
                            var draft = await occurrence.SaveAsDraft();
                            if (draft != null)
                            {
                                occurrence.SubTaskDraft = draft;
                                initValues.FlowDataGroup = occurrence.SubTaskDraft.TaskableProgress;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed draft save is only logged; the flow still opens, just
                            // without a FlowDataGroup.
                            Console.WriteLine(ex);
                        }
                    }
                    else
                    {
                        initValues.FlowDataGroup = occurrence.SubTaskDraft.TaskableProgress;
                        initValues.LoadPreviousAnswers = true;
                    }

                    // On exit both callbacks are removed from initValues before the task list is
                    // reloaded, which detaches this handler pair.
                    initValues.CallBackOnExitFlow += async () => 
                    {
                        initValues.CallBackOnFlowSubmited = null;
                        initValues.CallBackOnExitFlow = null;


                        await LoadData(SiteMember);
                    };
                    // On submit the answers and the "completed" status are written to the
                    // occurrence and sent to the server; the following LoadData then drops the
                    // task, because completed occurrences are filtered out.
                    initValues.CallBackOnFlowSubmited += async (Xamarin.Forms.Clinical6.Core.ViewModels.FlowProcess obj) =>
                    {
                        IsLoading = true;
                        flowItem.Task.FlowDataGroup = obj.FlowDataGroup;
                        flowItem.Task.Status = "completed";
                        try
                        {
                            // An update failure is only logged, and the list is still reloaded.
                            await Clinical6Instance.Update(flowItem.Task);
                        }
                        catch (Exception ex)
                        {
                           Console.WriteLine(ex.Message);
                        }

                        initValues.CallBackOnFlowSubmited = null;
                        initValues.CallBackOnExitFlow = null;

                        await LoadData(SiteMember);

                        IsLoading = false;
                    };
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"ExecuteLoadFlowCommand Exception: {ex}");
                }
            }
            finally
            {
                // Navigation sits in finally, so once initValues exists the flow page opens even
                // if a later step threw; a failure before that point leaves the user on this page.
                if (initValues != null)
                    await Navigation.Push<FlowProcessFillViewModel, FlowProcessInitValues>(initValues);
                IsLoading = false;
            }
        }
        /// <summary>
        /// 0 means no site member is known yet; LoadData does nothing for 0 and
        /// LoadConsultationStatusTask then falls back to the application properties.
        /// </summary>
        private int? _siteMember = 0;
        public int? SiteMember
        {
            get { return _siteMember; }
            set
            {
                if (_siteMember != value)
                {
                    _siteMember = value;
                    OnPropertyChanged("SiteMember");
                }
            }
        }
        /// <summary>
        /// Fetches the participant profile, takes the site member and first name from the current
        /// user, derives the study week, then pushes the device time zone to the server.
        /// </summary>
        public async Task LoadProfileData()
        {
            try
            {
                IsLoadingProfile = true;

                
                try
                {
                    var parameters = new Options { Url = ($"/v3/mobile_users/{Clinical6Instance.User.Id}/profile") };
                    var profile = await Clinical6Instance.Get(new Profile(), parameters);
                    // SiteMember and PatientName come from Clinical6Instance.User after the
                    // profile fetch, not from the returned profile object.
                    SiteMember = Clinical6Instance.User.SiteMember.Id;
                    PatientName = Clinical6Instance.User.Profile.FirstName;
                    var subscriptorDate = profile.RandomizedAt;

                    // The screening date, when present, takes precedence over the randomization
                    // date as the start of the count.
                    if (profile.ScreenedAt != null)
                    {
                        subscriptorDate =  profile.ScreenedAt;
                    }

                    if (subscriptorDate != null)
                    {
                        int noOfWeeks = 1;

                        try
                        {
                            var dif = (DateTime.UtcNow.ToLocalTime() - Convert.ToDateTime(subscriptorDate).ToLocalTime()).TotalDays;
                            noOfWeeks = Convert.ToInt32((DateTime.UtcNow.ToLocalTime() - Convert.ToDateTime(subscriptorDate).ToLocalTime()).TotalDays / 7);
                            // Whole-week bands with upper bounds included, capped at 12: 7.0 days
                            // or less (including negative) is week 1, 10.5 days is week 2, 14.0
                            // days is still week 2, and 100 days is week 12.
                            if (dif <= 7)
                            {
                                noOfWeeks = 1;
                            }
                            else if (dif > 7 && dif <= 14)
                            {
                                noOfWeeks = 2;
                            }
                            else if (dif > 14 && dif <= 21)
                            {
                                noOfWeeks = 3;
                            }
                            else if (dif > 21 && dif <= 28)
                            {
                                noOfWeeks = 4;
                            }
                            else if (dif > 28 && dif <= 35)
                            {
                                noOfWeeks = 5;
                            }
                            else if (dif > 35 && dif <= 42)
                            {
                                noOfWeeks = 6;
                            }
                            else if (dif > 42 && dif <= 49)
                            {
                                noOfWeeks = 7;
                            }
                            else if (dif > 49 && dif <= 56)
                            {
                                noOfWeeks = 8;
                            }
                            else if (dif > 56 && dif <= 63)
                            {
                                noOfWeeks = 9;
                            }
                            else if (dif > 63 && dif <= 70)
                            {
                                noOfWeeks = 10;
                            }
                            else if (dif > 70 && dif <= 77)
                            {
                                noOfWeeks = 11;
                            }
                            else if (dif > 77)
                            {
                                noOfWeeks = 12;
                            }
                        }
                        catch
                        {
                            noOfWeeks = 1;
                        }
                        if (noOfWeeks == 0)
                        {
                            noOfWeeks = 1;
                        }
                        WeekNumber = noOfWeeks;
                    }
                    else
                    {
                        WeekNumber = 1;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                IsLoadingProfile = false;
                // The time zone update uses the user's cached Profile and runs even when the
                // profile fetch failed, because the inner catch swallowed that error.
                await UpdateTimeZone(Clinical6Instance.User.Profile);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the user's pending notifications, keeps the "api" channel ones, sorts them newest
        /// first, and hands them to ProcessNotifications to update the tab badge.
        /// </summary>
        public async Task LoadNotificationsAsync()
        {
            try
            {
                //get all pending notifications
                var parameters = new Options { UriQuery = new { state = new[] { "pending" } } };
                var notificationsSite = await Clinical6Instance.GetChildren<List<Notification>>(Clinical6Instance.User, new Notification().Type, parameters);
                //filter them by api channel
                var notificationPendings = notificationsSite?.Where(c => c.ChannelType == "api")?.ToList();

                //order by date
                var sortedNotifications = notificationPendings?.OrderByDescending(o => o.CreatedAt)?.ToList();
                ProcessNotifications(sortedNotifications);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Counts unread, unarchived notifications and pushes the count to the dashboard tab badge;
        /// with nothing unarchived it returns early and leaves the badge at its previous value.
        /// </summary>
        private void ProcessNotifications(IEnumerable<Notification> sortedNotifications)
        {
            var unarchivedNotifications = sortedNotifications?.Where(x => !x.ArchivedAt.HasValue);
            if (unarchivedNotifications == null || !unarchivedNotifications.Any())
            {
                return;
            }

            var listNotification = unarchivedNotifications.ToList();
            List<Swipeable> Notifications = new List<Swipeable>();
            listNotification.ForEach(x =>
            {
                var wrappedItem = new Swipeable
                {
                    Item = x,
                    Title = x.Title,
                    Description = x.Message
                };
                Notifications.Add(wrappedItem);
            });

            // The badge counts only items with no ReadAt: 3 unarchived notifications, 1 of them
            // read, give a badge of 2.
            int badgeNumber = Notifications.Where(x => !(((Notification)x.Item).ReadAt.HasValue)).Count();

            // The badge is only updated when the home page is a DashboardMasterPage whose Detail
            // is a NavigationPage showing a DashboardTabPage; in any other layout nothing happens.
            var dashboard = MainService.HomePage?.Value as DashboardMasterPage;

            if (dashboard != null)
            {
                var tab = (dashboard.Detail as NavigationPage)?.CurrentPage as DashboardTabPage;
                tab?.DashboardTabPageBadgeEvent(null, badgeNumber);
            }
        }

        /// <summary>
        /// Full load used by LoadConsultationStatus: IsDataAvailable stays false from the start
        /// until profile data has loaded, and onTaskError restores it if any step throws.
        /// </summary>
        public async Task LoadConsultationStatusTask()
        {      
            IsDataAvailable = false;
            // Falls back to the stored site member when none has been set yet, so LoadData is not
            // skipped for 0.
            if (SiteMember == 0)
            {
                SiteMember = (int)Application.Current.Properties["SiteMember"];
            }
            await LoadData(SiteMember);
            await LoadConsentStatusData();

            OnPropertyChanged("HasFlows");

            await LoadProfileData();

            IsDataAvailable = true;

            OnPropertyChanged("IsConsentRequired");
            OnPropertyChanged("IsEligibilityPending");
            OnPropertyChanged("NoDataAvaiable");
            await LoadNotificationsAsync();

        }

        /// <summary>
        /// Lighter refresh for the timer and startup: tasks, server consent status and
        /// notifications, without the profile or IsDataAvailable changes.
        /// </summary>
        public async Task RefreshStatusTask()
        {
            await LoadData(SiteMember);
            await LoadConsentStatusData();
            OnPropertyChanged("HasFlows");
            OnPropertyChanged("IsConsentRequired");
            OnPropertyChanged("IsEligibilityPending");
            OnPropertyChanged("NoDataAvaiable");
            await LoadNotificationsAsync();
        }

        /// <summary>
        /// Despite its name this opens a mail link to the site email with a fixed subject, and only
        /// when the launcher reports that the URI can be opened.
        /// </summary>
        public async Task CallSiteTask()
        {
            var uri = new Uri($"mailto:{SiteEmail}?subject= Contact");

            if (await Xamarin.Essentials.Launcher.CanOpenAsync(uri))
            {
                await Xamarin.Essentials.Launcher.OpenAsync(uri);
            }
        }

        /// <summary>
        /// Reads the site id stored in application properties under "Site.Id", returning "N/A" when
        /// the key is absent or reading fails; ViewSiteTask treats "N/A" as unparsable.
        /// </summary>
        public string SiteId
        {
            get 
            {
                try
                {
                    return Application.Current.Properties.ContainsKey ("Site.Id") ? Application.Current.Properties ["Site.Id"].ToString () : "N/A";
                }
                catch
                {
                    return "N/A";
                }
            }
        }

        /// <summary>
        /// Sends the device's time zone id to the server for the user whose id is taken from the
        /// profile's Id; any failure is logged and never reaches the caller.
        /// </summary>
        public async Task UpdateTimeZone(Profile profile)
        {
            try
            {
                if (profile != null)
                {
                    var user = new User();
                    user.Id = profile.Id;
                    TimeZoneInfo tzi = null;
                    try
                    {
                        // The platform-specific manager supplies the zone id; an id unknown to
                        // TimeZoneInfo falls through to the match below.
                        tzi = TimeZoneInfo.FindSystemTimeZoneById(DependencyService.Get<ITimeZoneManager>().GetTimeZoneId());
                    }
                    catch (TimeZoneNotFoundException)
                    {
                    }
                    if (tzi == null)
                    {
                        // Fallback picks the first system zone whose base offset, standard name
                        // and daylight name all equal the local zone's.
                        tzi = TimeZoneInfo.GetSystemTimeZones().Where(c => c.BaseUtcOffset == TimeZoneInfo.Local.BaseUtcOffset && c.StandardName == TimeZoneInfo.Local.StandardName && c.DaylightName == TimeZoneInfo.Local.DaylightName).FirstOrDefault();
                    }
                    user.TimeZone = tzi.Id;
                    try
                    {
                        await _userService.UpdateUserProfileTimezoneWithErrorResponse<User>(user, "Time Zone Updated");
                        Console.WriteLine("<<<< Time Zone Updated! >>>>");
                    }
                    catch (Clinical6ServerException ex)
                    {
                        // Server rejections are logged with their error response rather than
                        // rethrown.
                        Console.WriteLine("<<<< " + ex.ErrorResponse?.ToString() + " >>>>");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the site named by SiteId and its contacts, and fills the site name, address lines,
        /// phone, email and contact name shown on the page.
        /// </summary>
        public async Task ViewSiteTask()
        {
            int parseSiteId;
            // An unparsable SiteId triggers _userService.GetSites and one more parse attempt; if
            // that also fails, parseSiteId stays 0.
            if(!int.TryParse(SiteId, out parseSiteId))
            {
                await _userService.GetSites();
                int.TryParse(SiteId, out parseSiteId);
            }
            try
            {
                var currentSite = await Clinical6Instance.Get(new Site { Id = parseSiteId });
                var contacts = await Clinical6Instance.GetChildren<List<SiteContact>>(currentSite, new SiteContact().Type);

                // The first contact flagged as primary supplies the phone, email and name; with no
                // primary contact those fields are null and read as the NotAvailable placeholder.
                Phone = contacts.Where(c => c.IsPrimaryContact == true).FirstOrDefault()?.Phone;
                SiteName = currentSite.Name;
                SiteAddress = currentSite.Location.Address;

                // AddressLine1, when present, replaces the plain Address value, and AddressLine2
                // is appended after a comma.
                if (!string.IsNullOrEmpty(currentSite.Location.AddressLine1))
                {
                    SiteAddress = currentSite.Location.AddressLine1;
                }
                if (!string.IsNullOrEmpty(currentSite.Location.AddressLine2))
                {
                    SiteAddress = $"{SiteAddress}, {currentSite.Location.AddressLine2}";
                }

                // City, state and postal code are joined with ", " in that order, each one only
                // when it is non-empty.
                if (!string.IsNullOrEmpty(currentSite.Location.City))
                {
                    SiteZipCode = currentSite.Location.City;
                }

                if (!string.IsNullOrEmpty(currentSite.Location.State))
                {
                    SiteZipCode = $"{SiteZipCode}, {currentSite.Location.State}";
                }

                if (!string.IsNullOrEmpty(currentSite.Location.PostalCode))
                {
                    SiteZipCode = $"{SiteZipCode}, {currentSite.Location.PostalCode}";
                }

                SiteEmail = contacts.Where(c => c.IsPrimaryContact == true).FirstOrDefault()?.Email;

                SitePiName = contacts.Where(c => c.IsPrimaryContact == true).FirstOrDefault()?.FirstName;
                // Reads SitePiName back through its getter, so the last name is appended to either
                // the first name or the placeholder text.
                SitePiName = $"{SitePiName}, {contacts.Where(c => c.IsPrimaryContact == true).FirstOrDefault()?.LastName}";

            }
            catch (Exception ex)
            {
                // Any failure in the site or contact lookup is only logged, and fields set before
                // the failure keep their new values.
                Console.WriteLine(ex);
            }
        }
    }
}
