/*
 * Base of every view model: page title and busy state, the navigation service, and a one-time
 * Init that the navigation service calls after it shows the page.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public abstract class BaseViewModel : ObservableObject
    {
        string _pageTitle;
        bool _initialized;

        // For view models that take no navigation service: the app's current one.
        protected BaseViewModel() : this(MainService.CurrentNavigationService)
        {
        }

        protected BaseViewModel(INavigationService navigationService)
        {
            Navigation = navigationService;
        }

        public INavigationService Navigation { get; }

        public virtual BusyTracker PageBusy { get; } = new BusyTracker();

        public string PageTitle { get => _pageTitle; set => SetProperty(ref _pageTitle, value); }

        public bool Initialized { get => _initialized; private set => SetProperty(ref _initialized, value); }

        // Closes the page: pops a modal page, else the page on top of the stack.
        public virtual ICommand OnCloseCommand => new Command(async () =>
        {
            if (Navigation.Navigation.ModalStack.Count > 0)
                await Navigation.PopModal();
            else
                await Navigation.Pop();
        });

        public async Task Init()
        {
            await InitImplementation();
            Initialized = true;
        }

        protected abstract Task InitImplementation();

        // Hands over the navigation parameter; BaseViewModel<T> keeps it as InitParam.
        internal virtual void SetInitParam(object parameter)
        {
        }
    }

    public abstract class BaseViewModel<T> : BaseViewModel
    {
        protected BaseViewModel()
        {
        }

        protected BaseViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        T _initParam;

        public T InitParam { get => _initParam; set => SetProperty(ref _initParam, value); }

        internal override void SetInitParam(object parameter)
        {
            if (parameter is T value)
                InitParam = value;
        }
    }
}
