/*
 * Runs the app's startup routing. Initialization subscribes to connectivity changes, clears local
 * data on the first launch of a build, then runs Navigate through InitAction. Navigate checks the
 * network, can switch the API root from cached settings, loads translations and public settings,
 * and tries a magic-link login if one is pending. It then makes sure an access token exists,
 * handles the magic-link-start and reset-password flags kept in Application.Current.Properties,
 * and picks a login screen from the registered email, PIN flag, PMA mode and biometrics.
 * RunWithMagicLink must set InitParam and isMagickLink before Navigate runs. The "AutomaticLogin"
 * setting links the biometric callback to SendToAutoMaticAppAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Clinical6SDK;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Views;
using System.Linq;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{


    /// <summary>
    /// View model behind the startup page. Because PageBusy is InitAction, the page's busy and
    /// error display follows each run of Navigate.
    /// </summary>
    public class AppInitViewModel : BaseViewModel
    {
        // Private Objects
        readonly IUserService _userService;
        readonly IDialogService _dialogService;
        readonly ICacheService _cacheService;
        readonly IDeviceInfoService _deviceInfoService;
        readonly ILanguageService _languageService;
        /// <summary>
        /// Only ever set to true, by the connectivity handler. Once set, DisplayLoginApp skips the
        /// biometric prompt for the rest of this view model's life.
        /// </summary>
        bool _ignoreBiometrics;
        bool _isActionButtonVisible;
        /// <summary>
        /// Set by RunWithMagicLink. While true, Navigate stops before routing a user with no email,
        /// and NavigateToExistingUser returns at once, leaving navigation to LoginFromMagicLink.
        /// </summary>
        bool isMagickLink;
        /// <summary>
        /// Makes the IsBusyChanges subscription in RunWithMagicLink rerun InitAction at most once,
        /// even if busy turns false again later.
        /// </summary>
        bool AlredySend = false;
        /// <summary>
        /// Parsed magic-link values. When non-null, Navigate tries LoginFromMagicLink before any
        /// other routing.
        /// </summary>
        MagicLinkParams InitParam;

        // Public Properties
        public IClinical6Instance clinical6 { get; private set; }

        /// <summary>
        /// Navigate and its helpers write ErrorImage, ErrorTitle and ErrorMessage here so the page
        /// can show why startup stopped.
        /// </summary>
        public ActionTracker InitAction { get; private set; }

        /// <summary>
        /// When true, a user with no registered email or no PIN goes to UserLoadViewModel instead
        /// of the email or PMA login screens.
        /// </summary>
        public bool ProcessBeforeStart { get; set; } = false;

        /// <summary>
        /// Lazy so the dashboard is built only once an automatic login has succeeded. If it is
        /// null, SendToAutoMaticAppAsync falls back to the login screens.
        /// </summary>
        public Lazy<Page> DashBoardPage { get; set; }

        /// <summary>
        /// RunWithMagicLink reads IsBusy and IsBusyChanges through this property to tell whether a
        /// Navigate run is still in progress.
        /// </summary>
        public override BusyTracker PageBusy
        {
            get { return InitAction; }
        }

        public bool IsActionButtonVisible
        {
            get => _isActionButtonVisible;
            set
            {
                _isActionButtonVisible = value;
                OnPropertyChanged(nameof(IsActionButtonVisible));
            }
        }

        /// <summary>
        /// This initializer runs first, then the constructor reads the same value again. Later
        /// changes to MainService.Instance.IsLoginPMA are not seen by this instance.
        /// </summary>
        bool isLoginPMA = MainService.Instance.IsLoginPMA;

        // Constructor
        public AppInitViewModel(
            INavigationService navigationService,
            IUserService userService,
            IDialogService dialogService,
            IDeviceInfoService deviceInfoService,
            IClinical6Instance clinical6Instance,
            ILanguageService languageService,
            ICacheService cacheService) : base(navigationService)
        {
            isLoginPMA = MainService.Instance.IsLoginPMA;

            _userService = userService;
            _dialogService = dialogService;
            _deviceInfoService = deviceInfoService;
            this.clinical6 = clinical6Instance;
            _languageService = languageService;
            _cacheService = cacheService;
            IsActionButtonVisible = true;
            
            // Navigate is the action InitAction runs, both through Run and through its Command.
            InitAction = new ActionTracker(Navigate, null, ActionTracker.IgnoreErrors);
        }

        //Method
        protected override async Task InitImplementation()
        {

            await InitViewModel();
        }

        async Task InitViewModel()
        {
            // Removing the handler before adding it keeps repeated initialization from stacking
            // handlers. Stacked handlers would rerun Navigate once per copy on each connectivity
            // change.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
           
            // Clearing happens before InitAction runs, so Navigate reads a cache emptied for the
            // new build.
            if (_deviceInfoService.IsFirstLaunchForBuild)
            {
                 await _cacheService.ClearLocalData();
            }

            await InitAction.Run();
        }

        /// <summary>
        /// Returns true as soon as GetAccessToken reports success. Otherwise it makes up to two
        /// more GetAccessToken calls, each only while HasAccessToken is still false, then trusts
        /// HasAccessToken. For example, if the first call fails and the second yields a token, the
        /// third is skipped and the result is true. On final failure it sets the localized error
        /// message and returns false.
        /// </summary>
        async Task<bool> GenerateNewAuthToken()
        {
            if(!await _userService.GetAccessToken())
            {
                if (!await _userService.HasAccessToken())
                {
                    await _userService.GetAccessToken();
                }

                if (!await _userService.HasAccessToken())
                {
                    await _userService.GetAccessToken();
                }
                if (await _userService.HasAccessToken())
                {
                    return true;
                }
                InitAction.ErrorMessage = AppHelpers.Localized("AppInitViewModelGenerateTokenError");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fetches public settings from ApiRoot, caches them and sets MainService's study logo. Any
        /// exception is logged and swallowed, so startup goes on with whatever logo was already
        /// set.
        /// </summary>
        async Task LoadSettings()
        {
         

            try
            {
                Clinical6BaseService clinical6Service = new Clinical6BaseService();
                clinical6Service.BaseUrl = EnvironmentConfig.ApiRoot;

                JsonApiHttpService jsonApiService = new JsonApiHttpService();
                jsonApiService.BaseUrl = EnvironmentConfig.ApiRoot;
                string token = await new CacheService().GetAuthToken();
                jsonApiService.AuthToken = token;
                jsonApiService = null;
                Options options = new Options
                {
                    Url = $"/v3/public_settings"
                };

                var settingsDto = await clinical6Service.Get<List<AppSettings>>(options);
                // A null list makes this comparison false, so a missing or empty response leaves
                // the cache and logo unchanged.
                if (settingsDto?.Count > 0)
                {
                    await _cacheService.SaveStudySettings(settingsDto);

                    if (MainService.Instance.IsPublicSettingsStudyLogoEnabled)
                    {

                        // The logo URL is the value of the "custom_logo" setting. If it is missing
                        // or empty, StudyLogo is not touched on any platform.
                        var logo = settingsDto.Where(c => c.Id == "custom_logo").FirstOrDefault();
                        string logoUrl = logo?.SettingsAttributes?.Value?.ToString();
                        if (!string.IsNullOrEmpty(logoUrl))
                        {
                            // iOS loads the image straight from the URL. Other platforms download
                            // the bytes first so they can be resized and kept in MainService.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                MainService
                           .Instance
                           .StudyLogo = ImageSource.FromUri(new Uri(logo?.SettingsAttributes?.Value?.ToString()));
                            }
                            else
                            {

                                using (WebClient wClient = new WebClient())
                                {
                                    try
                                    {
                                        byte[] bytes = wClient.DownloadData(settingsDto.Where(c => c.Id == "custom_logo").FirstOrDefault()?.SettingsAttributes?.Value?.ToString());

                                        if (bytes != null && bytes.Length > 0)
                                        {
                                            // The resized bytes are stored, and the stream factory
                                            // makes a new MemoryStream on each call, so the image
                                            // source can be read more than once.
                                            byte[] containerBytes = await DependencyService.Get<IImageResizer>().ResizeImage(bytes, 0, 0);

                                            MainService.Instance.StudyLogoBytes = containerBytes;
                                            MainService
                                                 .Instance
                                                 .StudyLogo = ImageSource.FromStream(() => new MemoryStream(MainService.Instance.StudyLogoBytes));
                                        }
                                        else
                                        {
                                            MainService
                                                .Instance
                                                .StudyLogo = ImageSource.FromFile("logo.png");
                                        }


                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed download or resize falls back to the bundled
                                        // logo and logs the error instead of ending the settings
                                        // load.
                                        MainService
                                                 .Instance
                                                 .StudyLogo = ImageSource.FromFile("logo.png");
                                        Console.WriteLine($"Public Settings StudyLogo Load Image Failed: {ex}");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With the study-logo feature off, the bundled logo is always used,
                        // whatever the settings contain.
                        MainService.Instance.StudyLogo = ImageSource.FromFile("logo.png");
                    }


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"LoadSettings Exception: {ex}");
            }
        }

        async Task Navigate()
        {
            // "IsLoginIn" is reset to false at the start of every run, including reruns from the
            // connectivity handler.
            Settings.SetBoleanProperty("IsLoginIn", false);

            // See if there is an internet connection or not.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Connectivity.NetworkAccess != NetworkAccess.ConstrainedInternet)
            {
                IsActionButtonVisible = false;
                InitAction.ErrorImage = "no_internet_guys";
                InitAction.ErrorTitle = AppHelpers.Localized("NoInternetErrorTitle");
                InitAction.ErrorMessage = AppHelpers.Localized("NoInternetErrorMessage2");
                
                return;
            }

            // In verification-code mode, the API root and application key come from cached study
            // settings. An empty or missing cache sends the user to enter a verification code, and
            // routing stops there.
            if (MainService.Instance.IsVerificationCodeEnabled)
            {
                var settingsDto = await _cacheService.GetAPIStudySettings();
                if (settingsDto?.Count > 0)
                {
                    var baseUrlSetting = settingsDto.Where(c => c.Id == "BaseUrl");
                    var apiKeySetting = settingsDto.Where(c => c.Id == "MobileApplicationKey");

                    // Both the BaseUrl and MobileApplicationKey settings must be present.
                    // Otherwise ApiRoot and the key keep their current values, and routing
                    // continues.
                    if (baseUrlSetting != null && baseUrlSetting.Count() > 0 && apiKeySetting != null && apiKeySetting.Count() > 0)
                    {
                        EnvironmentConfig.ApiRoot = baseUrlSetting.FirstOrDefault().SettingsAttributes.Value?.ToString();
                        // The SDK client singleton gets the same root so later calls hit the
                        // switched server.
                        ClientSingleton.Instance.BaseUrl = EnvironmentConfig.ApiRoot;
                        EnvironmentConfig.MobileApplicationKey = apiKeySetting.FirstOrDefault().SettingsAttributes.Value?.ToString();
                    }
                }
                else
                {
                    await this.Navigation.StartLogin<VerificationCodeViewModel>();
                    return;
                }
            }
            
            // Sets the current culture
            try
            {
                var languages = await _languageService.GetLanguages();

                // A cached language choice wins over the device culture.
                var currentLanguage = await _cacheService.GetCurrentLanguage();
                string currentCultureIso;

                if (currentLanguage != null)
                {
                    currentCultureIso = currentLanguage.Iso.ToLower();
                }
                else
                {
                    currentCultureIso = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
                }

                // For example, a device culture "es-MX" with no cached choice first looks for
                // "es-mx", then for "es". If neither exists, the default language from the list is
                // used.
                var language = languages?.Where(l => l.Iso.ToLower() == currentCultureIso);

                if (!language.Any() && currentCultureIso.Contains("-"))
                {
                    var index = currentCultureIso.IndexOf("-");
                    language = languages?.Where(l => l.Iso.ToLower() == currentCultureIso.Substring(0, index));
                }

                if (language.Any())
                {
                    var dto = language.FirstOrDefault();
                    await _languageService.GetTranslations(dto);
                }
                else
                {
                    var dto = languages?.FirstOrDefault(l => l.IsDefault);
                    await _languageService.GetTranslations(dto);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged. Startup continues with whatever translations are
                // already loaded.
                System.Console.WriteLine($"Retrieving Language Exception: {ex}");
            }

            // Runs after the API root may have been switched, so settings come from the same
            // server.
            await LoadSettings();

            // Read before the magic-link and reset flags are handled. Those branches blank it so
            // the no-email routing below runs.
            var email = await _userService.GetRegisteredEmail();
            bool magicSuccess = true;
            if (InitParam != null)
            {
                // On success LoginFromMagicLink has already navigated, so Navigate ends. On
                // failure it falls through to normal routing with InitAction.ErrorMessage set.
                magicSuccess = await LoginFromMagicLink();
                if (magicSuccess == true)
                    return;
            }

            if (!await _userService.HasAccessToken())
            {
                // Without a token no later user call can run, so startup stops here with the error
                // from GenerateNewAuthToken.
                if (!await GenerateNewAuthToken())
                {
                    return;
                }
            }

            try
            {
                // BuildMagicLinkParams sets "MagicLinkStart" when a link carries a query. Absent
                // keys count as false.
                bool isMagickStart = Application.Current.Properties.ContainsKey("MagicLinkStart") ?
                    Convert.ToBoolean(Application.Current.Properties["MagicLinkStart"]) : false;
                bool isForgotPassWord = Application.Current.Properties.ContainsKey("ResetPassword") ? 
                    Convert.ToBoolean(Application.Current.Properties["ResetPassword"]) : false;

                // A magic-link start forgets the registered email and the auth token and fetches a
                // fresh token. The blank email then leads into the no-email branch below, which
                // clears the flag.
                if (isMagickStart)
                {
                    email = string.Empty;
                    await _userService.SaveRegisteredEmail(string.Empty);
                    await _cacheService.ClearAuthToken();
                    await GenerateNewAuthToken();

                    if (!await _userService.HasAccessToken())
                    {
                        await GenerateNewAuthToken();
                    }

                    if (!await _userService.HasAccessToken())
                    {
                        await GenerateNewAuthToken();
                    }
                }
                else if (isForgotPassWord)
                {
                    // A password reset also clears the whole cache. The flag is set to false
                    // before navigating, so the next start does not repeat the reset.
                    email = string.Empty;
                    await _userService.SaveRegisteredEmail(string.Empty);
                    await _cacheService.ClearAll();
                    await _cacheService.ClearAuthToken();
                    await GenerateNewAuthToken();

                    if (!await _userService.HasAccessToken())
                    {
                        await GenerateNewAuthToken();
                    }

                    if (!await _userService.HasAccessToken())
                    {
                        await GenerateNewAuthToken();
                    }

                    Application.Current.Properties["ResetPassword"] = false;
                    await Navigation.StartLogin<ForgotPinResetViewModel>();                    
                    return;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"MagicLink/ResetPassword Exception: {ex}");
            }

            if (string.IsNullOrEmpty(email))
            {
                // The magic-link flag is saved as false so a later launch does not treat itself as
                // a magic-link start.
                Application.Current.Properties["MagicLinkStart"] = false;
                await Application.Current.SavePropertiesAsync();

                // With a magic link in progress, LoginFromMagicLink owns navigation. A failed link
                // stops here and leaves its error on the page.
                if(isMagickLink)
                {
                    return;
                }

                if (ProcessBeforeStart)
                {
                    await Navigation.StartLogin<UserLoadViewModel>();
                    return;
                }

                if (isLoginPMA)
                {
                    await DisplayLoginApp();
                }
                else
                {
                    await Navigation.StartLogin<EmailEntryViewModel>();
                }

            }
            else
            {
                await NavigateToExistingUser();
            }
        }

        /// <summary>
        /// Runs only when the network becomes usable. It pops back to the root page and reruns the
        /// whole startup. Biometrics are turned off for that rerun and for later calls.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet || e.NetworkAccess == NetworkAccess.ConstrainedInternet)
            {
                if (Navigation.Navigation.NavigationStack.Count > 0)
                {
                    await Navigation.Navigation.PopToRootAsync();
                }

                _ignoreBiometrics = true;
                InitAction.Command.Execute(null);
            }
        }

        /// <summary>
        /// A user with a PIN goes through DisplayLoginApp. Without a PIN, ProcessBeforeStart takes
        /// priority; otherwise PMA mode picks DisplayLoginApp and other modes go to email entry.
        /// </summary>
        async Task NavigateToExistingUser()
        {
            if(isMagickLink)
            {
                return;
            }

            var hasPin = await _userService.GetHasPin();
            var touAccepted = await _userService.GetTermsOfUseAccepted();

            if (hasPin)
            {
                await DisplayLoginApp();
            }
            else
            {
                if (ProcessBeforeStart)
                {
                    await Navigation.StartLogin<UserLoadViewModel>();
                    return;
                }
                else if (touAccepted)
                {
                    if (isLoginPMA)
                    {
                        await DisplayLoginApp();
                    }
                    else
                    {
                        await Navigation.StartLogin<EmailEntryViewModel>();
                    }
                }
                else
                {
                    if (isLoginPMA)
                    {
                        await DisplayLoginApp();
                    }
                    else
                    {
                        await Navigation.StartLogin<EmailEntryViewModel>();
                    }
                }
            }
        }

        /// <summary>
        /// Callback from the biometric prompt. The result is stored in "AutomaticLogin", which
        /// SendToAutoMaticAppAsync checks again. A failure shows the login screens with biometrics
        /// off, so the prompt is not raised again.
        /// </summary>
        async void OnAuthComplete(bool sucess, string errorMessage)
        {
            Settings.SetBoleanProperty("AutomaticLogin", sucess);

            if (sucess)
            {
                await SendToAutoMaticAppAsync();
            }
            else
            {
                await DisplayLoginApp(false);
            }
        }

        /// <summary>
        /// Biometrics are tried only when the argument, MainService's biometrics flag and the
        /// stored "isBiometricsActive" setting are all true. Every other case goes straight to the
        /// PMA or PIN login screen.
        /// </summary>
        async Task DisplayLoginApp(bool UseBiometrics = true)
        {

            try
            {
                UseBiometrics = UseBiometrics && MainService.Instance.IsBiometricsEnabled;
                bool isbiometricactived = false;
                if (Settings.GetBoleanProperty("isBiometricsActive"))
                {
                    isbiometricactived = Settings.GetBoleanProperty("isBiometricsActive");
                }

                if (UseBiometrics && isbiometricactived)
                {
                    // The switch handles Fingerprint, Face and None the same way. Any
                    // authentication type not listed in its cases leads to no navigation.
                    Xamarin.Forms.Clinical6.Helpers.LocalAuthenticationType canType = MainService.BiometricsServiceInstance.CanAuthenticationWith();
                    bool isSetup = await MainService.BiometricsServiceInstance.CanAuthenticate();
                    string emailAddress = await _userService.GetRegisteredEmail();

                    switch (canType)
                    {
                        case Xamarin.Forms.Clinical6.Helpers.LocalAuthenticationType.Fingerprint:
                        case Xamarin.Forms.Clinical6.Helpers.LocalAuthenticationType.Face:
                        case Xamarin.Forms.Clinical6.Helpers.LocalAuthenticationType.None:
                            if (!string.IsNullOrEmpty(emailAddress))
                            {
                                // The prompt is shown only when the device can authenticate and
                                // the connectivity handler has not turned biometrics off.
                                // Completion arrives through OnAuthComplete.
                                if (isSetup && !_ignoreBiometrics)
                                {
                                    MainService.BiometricsServiceInstance.AuthenticateUser(OnAuthComplete);
                                }
                                else
                                {
                                    // Every branch of this loop breaks, so its body runs at most
                                    // once. It skips navigation when the dashboard is already
                                    // showing, or when the login stack has moved past AppInitPage.
                                    while (Application.Current.MainPage is AppNavigationPage || Application.Current.MainPage is Xamarin.Forms.Clinical6.UI.Views.LoginNavigationPage)
                                    {
                                        if ((Application.Current.MainPage is AppNavigationPage) &&
                                           ((Application.Current.MainPage as AppNavigationPage).CurrentPage?.GetType() == typeof(DashboardMasterPage)))
                                        {
                                            break;
                                        }
                                        else if ((Application.Current.MainPage is LoginNavigationPage) &&
                                            ((Application.Current.MainPage as LoginNavigationPage).CurrentPage?.GetType() != typeof(AppInitPage)))
                                        {
                                            break;
                                        }
                                        else if (isLoginPMA)
                                        {
                                            if (Settings.GetBoleanProperty("AutomaticLogin"))
                                            {
                                                await SendToAutoMaticAppAsync();
                                                break;
                                            }
                                            else
                                            {
                                                await Navigation.StartLogin<Xamarin.Forms.Clinical6.ViewModels.LoginPMAViewModel>();
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            await Navigation.StartLogin<PinEntryViewModel, PinEntryNavigationParams>(new PinEntryNavigationParams
                                            {
                                                AlreadyRegistered = true
                                            });

                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no registered email there is nothing to match a biometric
                                // result against, so the login screen is shown directly.
                                if (isLoginPMA)
                                {
                                    if (Settings.GetBoleanProperty("AutomaticLogin"))
                                    {
                                        await SendToAutoMaticAppAsync();
                                    }
                                    else
                                    {
                                        await Navigation.StartLogin<Xamarin.Forms.Clinical6.ViewModels.LoginPMAViewModel>();
                                    }
                                }
                                else
                                {
                                    await Navigation.StartLogin<PinEntryViewModel, PinEntryNavigationParams>(new PinEntryNavigationParams
                                    {
                                        AlreadyRegistered = true
                                    });
                                }
                            }

                            break;
                    }
                }
                else
                {
                    if (isLoginPMA)
                    {
                        if (Settings.GetBoleanProperty("AutomaticLogin"))
                        {
                            await SendToAutoMaticAppAsync();
                        }
                        else
                        {
                            await Navigation.StartLogin<Xamarin.Forms.Clinical6.ViewModels.LoginPMAViewModel>();
                        }
                    }
                    else
                    {
                        await Navigation.StartLogin<PinEntryViewModel, PinEntryNavigationParams>(new PinEntryNavigationParams
                        {
                            AlreadyRegistered = true
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while choosing a screen falls back to the PMA login screen, in PMA
                // mode or not.
                System.Console.WriteLine(ex);

                await Navigation.StartLogin<Xamarin.Forms.Clinical6.ViewModels.LoginPMAViewModel>();
            }
        }

        /// <summary>
        /// Completes an automatic login. It reads the PIN saved in secure storage under "UserPin",
        /// validates it with the registered email, loads the profile into clinical6.User, then
        /// starts the main app with DashBoardPage. Each path that does not throw clears
        /// "AutomaticLogin", so a later start needs a fresh biometric success. Any failed step
        /// shows the login screens without biometrics.
        /// </summary>
        async Task SendToAutoMaticAppAsync()
        {
            try
            {
                Console.WriteLine($"<<<<<<<<<<<< SendToAutoMaticApp >>>>>>>>>>>>>>");

                string emailAddress = await _userService.GetRegisteredEmail();

                if (Settings.GetBoleanProperty("AutomaticLogin"))
                {
                    string apppin = await Xamarin.Essentials.SecureStorage.GetAsync("UserPin");
                    Tuple<bool, string> loginResult = await _userService.ValidateEmailAndPinWitErrorResponse(emailAddress, apppin);
                    if (loginResult.Item1)
                    {
                        clinical6.User = await clinical6.GetProfile();

                        if (DashBoardPage != null)
                        {
                            Console.WriteLine($"<<<<<<<<<<<< StartMainApp >>>>>>>>>>>>>>");
                            await this.Navigation.StartMainApp(DashBoardPage.Value);
                            Clinical6.Core.Helpers.Settings.SetBoleanProperty("AutomaticLogin", false);
                        }
                        else
                        {
                            Clinical6.Core.Helpers.Settings.SetBoleanProperty("AutomaticLogin", false);
                            await DisplayLoginApp(false);
                            return;
                        }
                    }
                    else
                    {
                        Clinical6.Core.Helpers.Settings.SetBoleanProperty("AutomaticLogin", false);
                        await DisplayLoginApp(false);
                        return;

                    }

                }
                else
                {
                    Clinical6.Core.Helpers.Settings.SetBoleanProperty("AutomaticLogin", false);
                    await DisplayLoginApp(false);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);

                await DisplayLoginApp(false);
            }




        }

        /// <summary>
        /// Forgets the PIN flag, registered email and terms acceptance in the cache, and always
        /// returns true.
        /// </summary>
        public async Task<bool> ResetLogin()
        {
            await _cacheService.SaveHasPin(false);
            await _cacheService.SaveRegisteredEmail(string.Empty);
            await _cacheService.SaveTermsOfUseAccepted(false);
            return true;
        }

        /// <summary>
        /// Takes the text after the first '?' and trims leading '#'. For example, "#/login?email=a"
        /// gives "email=a". With no '?', IndexOf returns -1, so the substring starts at 0 and
        /// "#email=a" becomes "email=a".
        /// </summary>
        static string GetQueryFromFragment(string fragment)
        {
            return string.IsNullOrEmpty(fragment) ? null : fragment.Substring(fragment.IndexOf('?') + 1).TrimStart('#');
        }

        /// <summary>
        /// One-time step guarded by Settings.PinFlagMigrationComplete. A stored registered email is
        /// taken to mean the user already has a PIN. If that fails the cache is cleared, and the
        /// flag is still set, so the step is not retried.
        /// </summary>
        async Task MigratePinSetting()
        {
            if (Settings.PinFlagMigrationComplete)
            {
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(await _userService.GetRegisteredEmail()))
                {
                    await _userService.SaveHasPin(true);
                }
            }
            catch (Exception)
            {
                await _cacheService.ClearAll();
            }

            Settings.PinFlagMigrationComplete = true;
        }

        /// <summary>
        /// Parses an invitation link into email and invitation values. Returns null when either is
        /// missing. A password-reset link returns params built with the flag true and no email or
        /// invitation.
        /// </summary>
        public static async Task<MagicLinkParams> BuildMagicLinkParams(string magicLink)
        {
            if (string.IsNullOrEmpty(magicLink))
            {
                return null;
            }

            // The Uri constructor throws on a relative or malformed string. Nothing here catches
            // it, so the caller gets the exception.
            Uri uri = new Uri(magicLink);
            string email = null;
            string invitation = null;

            if (magicLink.ToLower().IndexOf("mobile_user/patient/password?", StringComparison.Ordinal) > 0)
            {
                return new MagicLinkParams(email, invitation, true);
            }

            // A link may carry its parameters in the fragment instead of the query.
            // GetQueryFromFragment extracts them from there.
            string query = !string.IsNullOrEmpty(uri.Query) ? uri.Query : AppInitViewModel.GetQueryFromFragment(uri.Fragment);
            if (!string.IsNullOrEmpty(query))
            {
                var parts = query.TrimStart('?').Split('&');
                // Pairs that do not split into exactly two parts on '=' are dropped, including
                // values that contain '=' themselves.
                var properties = from p in parts.Select(pair => pair.Split('='))
                                 where p.Length == 2
                                 let k = p[0]
                                 let v = p[1]
                                 select new { key = k, value = v };

                // Keys match case-insensitively. For example, "?Email=a%2Bb&invitation=X" gives
                // email "a+b" after URL decoding and invitation "X". When "invitation_token" is
                // present and non-empty, it replaces "invitation".
                var lookup = properties.ToLookup(x => x.key, x => x.value, StringComparer.OrdinalIgnoreCase);
                email = WebUtility.UrlDecode(lookup["email"].FirstOrDefault());
                invitation = lookup["invitation"].FirstOrDefault();
                if (!string.IsNullOrEmpty(lookup["invitation_token"].FirstOrDefault()))
                    invitation = lookup["invitation_token"].FirstOrDefault();

                // Any link with a query clears "AppPin" in secure storage and marks a magic-link
                // start, even when null is returned below for a missing value.
                await Xamarin.Essentials.SecureStorage.SetAsync("AppPin", string.Empty);

                Application.Current.Properties["MagicLinkStart"] = true;
                await Application.Current.SavePropertiesAsync();
            }

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(invitation))
            {
                return null;
            }

            return new MagicLinkParams(email, invitation);
        }

        /// <summary>
        /// Sets isMagickLink first so a Navigate already running does not route to email entry.
        /// After initialization it stores the params and reruns InitAction. While the first run is
        /// still busy, it both runs now and subscribes to rerun once when busy turns false. Before
        /// any initialization it stores the params and calls Init, which runs Navigate.
        /// </summary>
        public async Task RunWithMagicLink(MagicLinkParams magicLinkParams)
        {
            isMagickLink = true;
            if(Initialized)
            {
                InitParam = magicLinkParams;
                await InitAction.Run();
            }
            else if(PageBusy.IsBusy && !Initialized)
            {
                PageBusy.IsBusyChanges.Subscribe(async isBusy =>
                {
                    if (isBusy == false && !AlredySend)
                    {
                        AlredySend = true;
                        InitParam = magicLinkParams;
                        await InitAction.Run();
                    }

                });

                InitParam = magicLinkParams;
                await InitAction.Run();
            }
            else
            {
                InitParam = magicLinkParams;
                await Init();
            }
        }

        /// <summary>
        /// Returns true only after it has navigated. Both failure paths leave an error message on
        /// InitAction for Navigate's fallback routing.
        /// </summary>
        async Task<bool> LoginFromMagicLink()
        {
            string emailFromEmailInvite = InitParam.Email;
            string invitation = InitParam.Invitation;

            RegistrationStatus status = await _userService.GetRegistrationStatus(emailFromEmailInvite);
            // Only New and Existing registrations can use the link. Any other status yields an
            // error naming the email.
            if (status == RegistrationStatus.New || status == RegistrationStatus.Existing)
            {
                if (await GenerateNewAuthToken())
                {
                    if (status == RegistrationStatus.New)
                    {
                        // A new user must confirm the invitation against the email. If that fails,
                        // the fresh token is cleared and the method reports the token error below.
                        if (await _userService.VerifyEmail(invitation, emailFromEmailInvite))
                        {
                            await _userService.SaveRegisteredEmail(emailFromEmailInvite);
                            await Navigation.StartLogin<TermsOfUseViewModel>();
                            return true;
                        }
                        else
                        {
                            await _cacheService.ClearAuthToken();
                        }
                    }
                    else //existing
                    {
                        // An existing user is marked as registered, terms-accepted and
                        // PIN-holding, so the next start routes straight to PIN login.
                        await _userService.SaveRegisteredEmail(emailFromEmailInvite);
                        await _userService.SaveTermsOfUseAccepted(true);
                        await _userService.SaveHasPin(true);
                        await Navigation.StartLogin<PinEntryViewModel>();
                        return true;
                    }
                }

                InitAction.ErrorMessage = AppHelpers.Localized("AppInitViewModelMagicLinkTokenError");
                return false;
            }
            else
            {
                InitAction.ErrorMessage = "Could not use the invitation link for email " + emailFromEmailInvite;
                return false;
            }
        }
    }
}
