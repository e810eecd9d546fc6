/*
 * The end of the remote consent (its Continue returns to the dashboard's first page) and the consent status
 * screen: in progress while a consent strategy is still open for the user, else complete.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Clinical6SDK;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class RemoteConsentCompletedViewModel : BaseViewModel
    {
        public RemoteConsentCompletedViewModel(INavigationService navigationService) : base(navigationService)
        {
            // The dashboard is shown already (the consent screens are on its navigation): back to its first page.
            ContinueAction = new ActionTracker(() => Navigation.PopToRoot());
        }

        public ActionTracker ContinueAction { get; }

        protected override Task InitImplementation() => Task.CompletedTask;
    }

    public class ConsentStatusViewModel : BaseViewModel
    {
        readonly IClinical6Instance _clinical6;
        bool _isComplete;

        public ConsentStatusViewModel(INavigationService navigationService, IClinical6Instance clinical6Instance) : base(navigationService)
        {
            _clinical6 = clinical6Instance;
        }

        public bool IsComplete
        {
            get => _isComplete;
            set
            {
                SetProperty(ref _isComplete, value);
                OnPropertyChanged(nameof(Status));
            }
        }

        public string Status => AppHelpers.Localized(IsComplete ? "ConsentCompletedDescription" : "MyTasksStatusCardConsentInProgressTitle");

        protected override async Task InitImplementation()
        {
            var strategies = await _clinical6.GetChildren<List<ConsentAvailableStrategyModel>>(_clinical6.User, new ConsentAvailableStrategyModel().Type);
            IsComplete = !strategies.Any();
        }
    }
}
