/*
 * The navigation service: login pages live in a LoginNavigationPage, the signed-in app in an
 * AppNavigationPage; pushes inside the dashboard go to its detail navigation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class NavigationService : INavigationService
    {
        public INavigation Navigation
        {
            get
            {
                // When the main page is a NavigationPage showing a MasterDetailPage whose Detail
                // is a NavigationPage, and no modal is open, pushes go to the detail's stack;
                // otherwise they use the main page's navigation, which is null when there is no
                // main page.
                var main = Application.Current.MainPage;
                if (main is NavigationPage navigationPage && navigationPage.CurrentPage is MasterDetailPage master
                    && master.Detail is NavigationPage detail && main.Navigation.ModalStack.Count == 0)
                    return detail.Navigation;
                return main?.Navigation;
            }
        }

        public Page CreatePage<TViewModel>(object parameter) where TViewModel : BaseViewModel
        {
            // Pages are looked up in DependencyConfig.ViewModelPages, and an unregistered view
            // model throws.
            if (!DependencyConfig.ViewModelPages.TryGetValue(typeof(TViewModel), out var pageType))
                throw new InvalidOperationException($"No page is registered for {typeof(TViewModel).Name}");

            // The page type needs a parameterless constructor; the page's own BindingContext is
            // taken as the view model, and it gets the parameter before the page is pushed.
            var page = (Page)Activator.CreateInstance(pageType);
            (page.BindingContext as BaseViewModel)?.SetInitParam(parameter);
            return page;
        }

        static Task InitPage(Page page)
        {
            // A page whose BindingContext is not a BaseViewModel simply completes.
            return (page.BindingContext as BaseViewModel)?.Init() ?? Task.CompletedTask;
        }

        public Task Push<TViewModel>() where TViewModel : BaseViewModel => Push<TViewModel, object>(null);

        public async Task Push<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel
        {
            var page = CreatePage<TViewModel>(parameter);
            var navigation = Navigation;
            // With a modal open, the push goes onto the topmost modal page's navigation so the new
            // page appears within it.
            if (navigation.ModalStack.Count > 0)
                navigation = navigation.ModalStack.Last().Navigation;
            await navigation.PushAsync(page);
            // Init runs only after the push has completed.
            await InitPage(page);
        }

        public Task PushModal<TViewModel>() where TViewModel : BaseViewModel => PushModal<TViewModel, object>(null);

        public async Task PushModal<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel
        {
            var page = CreatePage<TViewModel>(parameter);
            // Modals are always pushed onto the main page's modal stack, never onto the
            // dashboard's detail navigation.
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
            await InitPage(page);
        }

        public Task Pop() => Navigation.PopAsync();

        public Task PopModal() => Application.Current.MainPage.Navigation.PopModalAsync();

        public Task PopToRoot() => Navigation.PopToRootAsync();

        public Task StartLogin<TViewModel>() where TViewModel : BaseViewModel => StartLogin<TViewModel, object>(null);

        public async Task StartLogin<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel
        {
            var page = CreatePage<TViewModel>(parameter);
            // Replacing MainPage drops whatever stack was there before; Init then runs for the new
            // login root.
            Application.Current.MainPage = new LoginNavigationPage(page);
            await InitPage(page);
        }

        public Task StartMainApp(Page page)
        {
            // The page arrives already built, so no view model Init is run here.
            Application.Current.MainPage = new AppNavigationPage(page);
            return Task.CompletedTask;
        }

        public async Task SwitchPage<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel
        {
            var navigation = Navigation;
            // The page that was on top before the push is removed afterwards, so the new page
            // takes its place; for example, stack [A,B] becomes [A,C].
            var previous = navigation.NavigationStack.LastOrDefault();
            await Push<TViewModel, TParameter>(parameter);
            if (previous != null && navigation.NavigationStack.Count > 1)
                navigation.RemovePage(previous);
        }

        /// <summary>
        /// This starts a new login stack with the view model's page; the animated flag is not
        /// passed on.
        /// </summary>
        public Task NavigatePage<TViewModel>(bool animated) where TViewModel : BaseViewModel => StartLogin<TViewModel>();
    }
}
