/*
 * Sets up the app's Autofac registrations. The shared UI library's own registrations run first,
 * then each app-specific view model is paired with the page that renders it, and finally the app's
 * own service registrations are added.
 */
using Autofac;
using Xamarin.Forms.Clinical6.UI;
using UI = Xamarin.Forms.Clinical6.UI;
using RalveRa.ViewModels;

using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace RalveRa
{
    internal static class DependencyConfig
    {
        public static void Configure(ContainerBuilder builder)
        {
            // This runs first because Autofac by default lets the last registration for a service
            // win. Any pairing below for a service the library already registered therefore
            // replaces the library's.
            UI.DependencyConfig.Configure(builder);

            //custom pages
            UI.DependencyConfig.RegisterRenderViewModel<MyTasksRenderViewModel, HomePage>(builder);

            // Each call links a view model type to the page type that renders it.
            UI.DependencyConfig.RegisterRenderViewModel<LoginPMARenderViewModel, Views.LoginRalveRaPage>(builder);

            UI.DependencyConfig.RegisterRenderViewModel<DisabledAccountRenderViewModel, Views.DisabledAccountGWPage>(builder);

            UI.DependencyConfig.RegisterRenderViewModel<WithdrawnAccountRenderViewModel, Views.WithdrawnAccountPageRender>(builder);

            UI.DependencyConfig.RegisterRenderViewModel<PasswordExpiredRenderViewModel, Views.PasswordExpiredRenderPage>(builder);

            UI.DependencyConfig.RegisterRenderViewModel<FlowProcessFillViewModel, Views.FlowProcessSurveyPage>(builder);

            UI.DependencyConfig.RegisterRenderViewModel<ForgotPinEmailSentViewModel, Views.ForgotPinEmailSentRenderPage>(builder);

            UI.DependencyConfig.RegisterRenderViewModel<ForgotPinEnterEmailViewModel, Views.ForgotPinEnterEmailRenderPage>(builder);

            RegisterServices(builder);
        }

        private static void RegisterServices(ContainerBuilder builder)
        {

        }
    }
}
