/*
 * Sets up the Clinical6 main service, the dependency container and the main page. It polls for an
 * expired token every two seconds while the app is in the foreground, routes opened links into the
 * init flow, and sends the saved push token to the server as a device update. The constructor
 * creates the service held in _serviceClinical6, which CreateMainPage and the timers then call.
 * OnSleep and OnResume share InitialTimerEnabled to stop and restart the polling.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Clinical6SDK.Helpers;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Device = Xamarin.Forms.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Settings = Xamarin.Forms.Clinical6.Core.Helpers.Settings;
using AppHelpers = Xamarin.Forms.Clinical6.Core.Helpers.AppHelpers;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace RalveRa
{
    public partial class App : Application
  {

    private Xamarin.Forms.Clinical6.MainService _serviceClinical6;

    public App()
    {
      InitializeComponent();
      _serviceClinical6 = Xamarin.Forms.Clinical6.MainService.CreateInstance("https://study.example/", "YOUR_MOBILE_APPLICATION_KEY");
      // Records the current UTC time in ticks under "SleepTime"; the timers write it again just
      // before showing the session timeout page.
      Xamarin.Forms.Clinical6.Core.Helpers.Settings.SetProperty("SleepTime", DateTime.UtcNow.Ticks.ToString());
      AppContainer.Current.Initialize(DependencyConfig.Configure);
    }

    public void CreateMainPage()
    {
      // These flags are set before SetMainPage is called, so the page is built with PMA login and
      // biometrics on and the consent check off.
      Xamarin.Forms.Clinical6.MainService.Instance.IsLoginPMA = Xamarin.Forms.Clinical6.MainService.Instance.IsBiometricsEnabled = true;
      Xamarin.Forms.Clinical6.MainService.Instance.IsCheckCosentEnabled = false;
      MainPage = _serviceClinical6.SetMainPage(MainPage, null, false);
    }

    // A link opened on the phone (an invitation or a password reset) restarts init with it, on the
    // sign-in navigation's init page (made again when the app shows another page).
    protected override async void OnAppLinkRequestReceived(Uri uri)
    {
      base.OnAppLinkRequestReceived(uri);
      var magicLinkParams = await AppInitViewModel.BuildMagicLinkParams(uri.ToString());
      // When no parameters can be built from the link, the method returns without saving anything
      // or navigating.
      if (magicLinkParams == null)
      {
        return;
      }
      // The reset flag is saved to Properties and persisted before any navigation starts.
      Properties["ResetPassword"] = magicLinkParams.ResetPassword;
      await SavePropertiesAsync();
      // The existing init view model is reused only when the main page is a NavigationPage whose
      // root is bound to AppInitViewModel. Otherwise a new init page is built, given the home page
      // as its dashboard, and wrapped in a LoginNavigationPage.
      if (!((MainPage as NavigationPage)?.RootPage?.BindingContext is AppInitViewModel appInit))
      {
        var page = Xamarin.Forms.Clinical6.MainService.CurrentNavigationService.CreatePage<AppInitViewModel>(null);
        appInit = (AppInitViewModel)page.BindingContext;
        appInit.DashBoardPage = Xamarin.Forms.Clinical6.MainService.HomePage;
        MainPage = new Xamarin.Forms.Clinical6.UI.Views.LoginNavigationPage(page);
      }
      else
      {
        // Returns to the init page so the link run starts from the root.
        await MainPage.Navigation.PopToRootAsync();
      }
      await appInit.RunWithMagicLink(magicLinkParams);
    }

    public void SetLoggingConfig(string config)
    {
      var loggingService = AppContainer.Current.Resolve<ILoggingService>();
      loggingService.SetConfig(config);
    }

    /// <summary>
    /// The timer callbacks return this flag, and returning false stops a Device timer. Setting it
    /// to false in OnSleep therefore ends the polling at the next tick.
    /// </summary>
    private bool InitialTimerEnabled = true;
    protected override void OnStart()
    {
      // Handle when your app starts
      Device.StartTimer(TimeSpan.FromSeconds(2), () =>
      {
        // When the token has expired, SleepTime is reset and the session timeout page is pushed.
        if (_serviceClinical6.CheckExpirtionToken())
        {
          Settings.SetProperty("SleepTime", DateTime.UtcNow.Ticks.ToString());
          Xamarin.Forms.Clinical6.MainService.CurrentNavigationService.NavigatePage<SessionTimeOutViewModel>(false);
        }
        return InitialTimerEnabled;
      });
      AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" +
           "android=YOUR_ANDROID_APP_SECRET", typeof(Analytics), typeof(Crashes));
    }

    protected override void OnSleep()
    {
            // Handle when your app sleeps
            InitialTimerEnabled = false;
    }

    protected override void OnResume()
    {
        // Handle when your app resumes
        InitialTimerEnabled = true;
        // The earlier timer stopped once it returned false, so a new one is started after the flag
        // is set back to true.
        Device.StartTimer(TimeSpan.FromSeconds(2), () =>
        {
            if (_serviceClinical6.CheckExpirtionToken())
            {
                Settings.SetProperty("SleepTime", DateTime.UtcNow.Ticks.ToString());
                Xamarin.Forms.Clinical6.MainService.CurrentNavigationService.NavigatePage<SessionTimeOutViewModel>(false);
            }
            return InitialTimerEnabled;
        });

    }

    public void ShowMessage(string title, string message, string idAlert = "")
    {
      // DisplayAlert is called on the main thread, so callers on any thread can use this method.
      Device.BeginInvokeOnMainThread(() =>
      {
        MainPage?.DisplayAlert(title, message, AppHelpers.Localized("OkTitle"));
      });
    }

    /// <summary>
    /// Because this is async void, no caller can observe a failure, so exceptions are caught and
    /// written to the console here.
    /// </summary>
    public static async void UpdateDevice()
    {
      try
      {
        // A missing or empty stored token becomes an empty string, which makes
        // UpdateDeviceTokenAsync return null without a request.
        Console.WriteLine(await UpdateDeviceTokenAsync(String.IsNullOrEmpty(Settings.GetProperty("PushDevicetoken")) ? string.Empty : Settings.GetProperty("PushDevicetoken")));		
      }
      catch (Exception e)
      {
        Console.WriteLine(e);
      }
    }

    private static async Task<object> UpdateDeviceTokenAsync(string deviceTokenString)
    {
      if (string.IsNullOrEmpty(deviceTokenString))
      {
        return null;
      }
      var apiUri = Xamarin.Forms.Clinical6.Core.EnvironmentConfig.ApiRoot;
      string technologyString = null;

      // On platforms other than Android and iOS, technologyString stays null.
      if (Device.RuntimePlatform == "Android")
      {
        technologyString = "android";
      }
      else if (Device.RuntimePlatform == "iOS")
      {
        technologyString = "ios";
      }
      
      // The request is sent with the cached auth token, and the device record uses the cached
      // device id and a fixed app version of "1.0".
      var service = new JsonApiHttpService()
      {
        BaseUrl = apiUri,
        AuthToken = await new CacheService().GetAuthToken()
      };

      var device = new Clinical6SDK.Helpers.Device()
      {
        Id = await new CacheService().GetDeviceId(),
        MobileApplicationKey = Xamarin.Forms.Clinical6.Core.EnvironmentConfig.MobileApplicationKey,
        Technology = technologyString,
        AppVersion = "1.0",
        PushId = deviceTokenString
      };

      return await service.Update<Clinical6SDK.Helpers.Device>(device);
    }
  }
}
