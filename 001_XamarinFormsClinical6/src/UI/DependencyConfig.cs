/*
 * Registers the framework's services, view models and pages with the app's container. An app
 * registers its own view model and page in place of the framework's with RegisterRenderViewModel.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Clinical6SDK;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Biometrics;
using Xamarin.Forms.Clinical6.Login;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.ViewModels.Login;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.UI
{
    /// <summary>
    /// Configure fills both the Autofac builder and the ViewModelPages map. It must therefore run
    /// before the container is built and before any page is looked up for a view model. A later
    /// RegisterPage or RegisterRenderViewModel call for the same view model replaces its entry in
    /// the map.
    /// </summary>
    public static class DependencyConfig
    {
        // The page shown for each view model.
        public static Dictionary<Type, Type> ViewModelPages { get; } = new Dictionary<Type, Type>();

        // The app's own home view model (one that renders no framework view model): the dashboard's first tab.
        public static Type HomeViewModel { get; private set; }

        public static void Configure(ContainerBuilder builder)
        {
            // The services registered with SingleInstance are created once, and every resolve
            // shares that object and its state. The payment, barcode, mobile user service and
            // instance registrations below have no such call, so each resolve builds a new one.
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            builder.RegisterType<CacheService>().As<ICacheService>().SingleInstance();
            builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<DeviceInfoService>().As<IDeviceInfoService>().SingleInstance();
            builder.RegisterType<LanguageService>().As<ILanguageService>().SingleInstance();
            builder.RegisterType<LoggingService>().As<ILoggingService>().SingleInstance();
            builder.RegisterType<ApiRequestFactory>().As<IApiRequestFactory>().SingleInstance();
            builder.RegisterType<PolicyVerificationService>().As<IPolicyVerificationService>().SingleInstance();
            builder.RegisterType<FlowProcessService>().As<IFlowProcessService>().SingleInstance();
            builder.RegisterType<AmazonPaymentService>().As<IAmazonPaymentService>();
            builder.RegisterType<ZXingBarcodeService>().As<IBarcodeService>();
            builder.RegisterType<Clinical6SDK.Services.Clinical6MobileUserService>().As<Clinical6SDK.Services.IClinical6MobileUserService>();
            builder.RegisterType<Clinical6Instance>().As<IClinical6Instance>();

            // Each RegisterPage call registers the view model and also maps it to its page.
            RegisterPage<AppInitViewModel, AppInitPage>(builder);
            RegisterPage<NoInternetViewModel, NoInternetPage>(builder);
            RegisterPage<VerificationCodeViewModel, VerificationCodePage>(builder);
            RegisterPage<EndpointChangeViewModel, EndpointChangePage>(builder);
            RegisterPage<UserLoadViewModel, UserLoadPage>(builder);
            RegisterPage<FlowProcessSplashViewModel, FlowProcessSplashPage>(builder);
            // A view model registered alone, like this one, gets no entry in ViewModelPages here,
            // so the map gives it no page unless another call adds one.
            RegisterViewModel<LoginPMAViewModel>(builder);
            RegisterPage<AboutViewModel, AboutPage>(builder);
            RegisterPage<PoliciesViewModel, PoliciesPage>(builder);
            RegisterPage<LockedViewModel, LockedPage>(builder);
            RegisterPage<PasswordExpiredViewModel, PasswordExpiredPage>(builder);
            RegisterPage<DisabledAccountViewModel, DisabledAccountPage>(builder);
            RegisterPage<WithdrawnAccountViewModel, WithdrawnAccountPage>(builder);
            RegisterPage<SessionTimeOutViewModel, SessionTimeOutPage>(builder);
            RegisterPage<BiometricsSettingsViewModel, BiometricsSettingsPage>(builder);
            RegisterPage<AlertsViewModel, AlertsPage>(builder);
            RegisterViewModel<ForgotPinEnterEmailViewModel>(builder);
            RegisterViewModel<ForgotPinEmailSentViewModel>(builder);
            RegisterPage<TermsOfUseViewModel, TermsOfUsePage>(builder);
            RegisterPage<ForgotPinResetViewModel, ForgotPinResetPage>(builder);
            RegisterPage<ForgotPinResetSuccessViewModel, ForgotPinResetSuccessPage>(builder);
            RegisterPage<CreatePinViewModel, CreatePinPage>(builder);
            RegisterPage<PinEntryViewModel, PinEntryPage>(builder);
            RegisterPage<EmailEntryViewModel, EmailEntryPage>(builder);
            RegisterPage<AppointmentsViewModel, AppointmentsPage>(builder);
            RegisterViewModel<MenuViewModel>(builder);
            RegisterPage<SiteContactsViewModel, SiteContactsPage>(builder);
            RegisterPage<UserGuideViewModel, UserGuidePage>(builder);
            RegisterPage<GenericHtmlListViewModel, GenericHtmlListPage>(builder);
            RegisterPage<GenericHtmlViewModel, GenericHtmlPage>(builder);
            RegisterPage<VideoListViewModel, VideoListPage>(builder);
            RegisterPage<VideoPlayerViewModel, VideoPlayerPage>(builder);
            RegisterPage<RemoteConsentViewModel, RemoteConsentPage>(builder);
            RegisterPage<AmazonRedeemPaymentViewModel, UI.Views.AmazonPayments.AmazonRedeemPaymentPage>(builder);
            RegisterPage<AmazonRedeemPaymentConfirmViewModel, UI.Views.AmazonPayments.AmazonRedeemPaymentConfirmPage>(builder);
            RegisterPage<AmazonRedeemPaymentFinishViewModel, UI.Views.AmazonPayments.AmazonRedeemPaymentFinishPage>(builder);
            RegisterPage<RemoteConsentCompletedViewModel, RemoteConsentCompletedPage>(builder);
            RegisterPage<ConsentStatusViewModel, UI.Views.Login.ConsentStatusPage>(builder);
            RegisterPage<Core.ViewModels.VideoConsult.VideoConsultListViewModel, UI.Views.VideoConsult.VideoConsultListPage>(builder);
            RegisterPage<Core.ViewModels.VideoConsult.VideoConsultWaitingRoomViewModel, UI.Views.VideoConsult.VideoConsultRoomPage>(builder);
            RegisterPage<Core.ViewModels.VideoConsult.VideoConsultDetailViewModel, UI.Views.VideoConsult.VideoConsultAccessRoomPage>(builder);
            RegisterPage<FlowSurveyHistoryViewModel, FlowProcess.FlowSurveyHistoryPage>(builder);
            RegisterPage<CompletedHistoryViewModel, FlowProcess.CompletedHistoryPage>(builder);
            // Also registers this view model under its base view model when the rules in
            // RegisterRenderViewModel allow it.
            RegisterRenderViewModel<FlowCompletedSurveyProcessViewModel, FlowProcess.CompletedHistoryFlowProcessPage>(builder);
        }

        /// <summary>
        /// Registers TViewModel for resolving as itself and maps it to TPage. Calling it again for
        /// the same view model replaces the mapped page.
        /// </summary>
        public static void RegisterPage<TViewModel, TPage>(ContainerBuilder builder) where TViewModel : BaseViewModel where TPage : Page
        {
            RegisterViewModel<TViewModel>(builder);
            ViewModelPages[typeof(TViewModel)] = typeof(TPage);
        }

        // Shows TPage over TViewModel wherever the framework navigates to TViewModel's base view model.
        public static void RegisterRenderViewModel<TViewModel, TPage>(ContainerBuilder builder) where TViewModel : BaseViewModel where TPage : Page
        {
            RegisterPage<TViewModel, TPage>(builder);
            // Only the direct base type is checked, one level up the hierarchy.
            var baseType = typeof(TViewModel).BaseType;
            // The base must be concrete, non-generic and not BaseViewModel itself. For example,
            // take a subclass S of a concrete framework view model B: resolving B then builds S,
            // and navigating to B shows TPage.
            if (!baseType.IsGenericType && baseType != typeof(BaseViewModel) && !baseType.IsAbstract)
            {
                // Autofac resolves a service from its latest registration, so this replaces B's
                // own AsSelf registration when it is made after it.
                builder.RegisterType<TViewModel>().As(baseType);
                // The base now maps to the subclass's page, so navigating to either type shows
                // TPage.
                ViewModelPages[baseType] = typeof(TPage);
            }
            else if (baseType == typeof(BaseViewModel) && typeof(TViewModel).Assembly != typeof(BaseViewModel).Assembly && HomeViewModel == null)
            {
                // Only the first view model from outside the framework assembly that derives
                // straight from BaseViewModel is kept; later ones leave HomeViewModel as it is. A
                // generic or abstract base matches neither branch and gets only the plain mapping.
                HomeViewModel = typeof(TViewModel);
            }
        }

        /// <summary>
        /// Registers the view model for resolving by its concrete type only, with Autofac's default
        /// of a new instance on each resolve.
        /// </summary>
        static void RegisterViewModel<TViewModel>(ContainerBuilder builder) where TViewModel : BaseViewModel
        {
            builder.RegisterType<TViewModel>().AsSelf();
        }
    }
}
