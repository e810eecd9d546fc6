/*
 * Sign-in with a PIN, for apps that use PINs instead of passwords (this app signs in with a
 * password, so it shows no page for it).
 */
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class PinEntryNavigationParams
    {
        public bool AlreadyRegistered { get; set; }
    }

    public class PinEntryViewModel : BaseViewModel<PinEntryNavigationParams>
    {
        public PinEntryViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        protected override Task InitImplementation() => Task.CompletedTask;
    }

    /*
     * The email step of the PIN sign-in, for apps that don't sign in with a password.
     */
    public class EmailEntryViewModel : BaseViewModel
    {
        public EmailEntryViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        protected override Task InitImplementation() => Task.CompletedTask;
    }
}
