/*
 * The framework's entry point for an app: keeps the study's switches and logo, builds the start
 * page, holds the dashboard page and the navigation service, and tells when the session expired.
 */
using System;
using Autofac;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Helpers;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6
{
    public class MainService
    {
        public static MainService Instance { get; private set; }

        // The dashboard the app shows after sign-in.
        public static Lazy<Page> HomePage { get; set; }

        public static INavigationService CurrentNavigationService => AppContainer.Current.Resolve<INavigationService>();

        // The phone's biometric sign-in (a platform service).
        public static IBiometricsService BiometricsServiceInstance => DependencyService.Get<IBiometricsService>();

        // How long a signed-in user may stay inactive before the session ends.
        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(15);

        public bool IsLoginPMA { get; set; }

        public bool IsBiometricsEnabled { get; set; }

        public bool IsCheckCosentEnabled { get; set; }

        public bool IsVerificationCodeEnabled { get; set; }

        public bool IsPublicSettingsStudyLogoEnabled { get; set; } = true;

        public ImageSource StudyLogo { get; set; }

        public byte[] StudyLogoBytes { get; set; }

        public static MainService CreateInstance(string apiRoot, string mobileApplicationKey)
        {
            EnvironmentConfig.SetDefaults(apiRoot, mobileApplicationKey);
            ClientSingleton.Instance.BaseUrl = EnvironmentConfig.ApiRoot;
            Instance = new MainService();
            return Instance;
        }

        // Builds the start page (the app's init page in the login navigation) and starts its init.
        public Page SetMainPage(Page mainPage, Lazy<Page> homePage, bool processBeforeStart)
        {
            HomePage = homePage ?? new Lazy<Page>(() => new DashboardMasterPage());
            var page = CurrentNavigationService.CreatePage<AppInitViewModel>(null);
            var viewModel = (AppInitViewModel)page.BindingContext;
            viewModel.ProcessBeforeStart = processBeforeStart;
            viewModel.DashBoardPage = HomePage;
            Device.BeginInvokeOnMainThread(async () => await viewModel.Init());
            return new UI.Views.LoginNavigationPage(page);
        }

        // True when a signed-in user has been inactive for longer than the session timeout.
        public bool CheckExpirtionToken()
        {
            if (!Settings.GetBoleanProperty("IsLoginIn"))
                return false;
            if (!long.TryParse(Settings.GetProperty("SleepTime"), out var ticks))
                return false;
            return DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc) > SessionTimeout;
        }
    }
}
