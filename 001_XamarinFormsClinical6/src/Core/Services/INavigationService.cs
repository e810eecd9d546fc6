/*
 * Moves between pages by view model: creates the page registered for a view model, hands over the
 * init parameter and runs the view model's Init.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface INavigationService
    {
        INavigation Navigation { get; }

        Task Push<TViewModel>() where TViewModel : BaseViewModel;

        Task Push<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel;

        Task PushModal<TViewModel>() where TViewModel : BaseViewModel;

        Task PushModal<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel;

        Task Pop();

        Task PopModal();

        Task PopToRoot();

        Task StartLogin<TViewModel>() where TViewModel : BaseViewModel;

        Task StartLogin<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel;

        Task StartMainApp(Page page);

        Task SwitchPage<TViewModel, TParameter>(TParameter parameter) where TViewModel : BaseViewModel;

        Task NavigatePage<TViewModel>(bool animated) where TViewModel : BaseViewModel;

        Page CreatePage<TViewModel>(object parameter) where TViewModel : BaseViewModel;
    }
}
