/*
 * A view model whose initialization only writes a console line and completes synchronously; it
 * keeps the user and dialog services it is constructed with but performs no loading itself.
 */
using System.Threading.Tasks;
using System;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class UserLoadViewModel : BaseViewModel
    {
        private readonly IUserService _userService;
        private readonly IDialogService _dialogService;

        public UserLoadViewModel(INavigationService navigationService,
                                    IUserService userService,
                                    IDialogService dialogService)
        : base(navigationService)
        {
            _userService = userService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Returns an already completed task, so navigation to this page never waits on init.
        /// </summary>
        protected override Task InitImplementation()
        {
            Console.WriteLine("InitImplementation");
            return Task.CompletedTask;
        }
    }
}
