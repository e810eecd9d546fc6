/*
 * Choosing a new PIN, for apps that use PINs: InitParam is what to do with the chosen PIN (set
 * it normally, or reset it with an emailed code).
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class CreatePinViewModel : BaseViewModel<Func<IUserService, IReadonlyPin, Task<bool>>>
    {
        public CreatePinViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        // Keeps the chosen PIN on the phone for the next sign-in.
        public static async Task<bool> SetPinNormally(IUserService userService, IReadonlyPin pin)
        {
            await Xamarin.Essentials.SecureStorage.SetAsync("AppPin", pin.Pin);
            await userService.SaveHasPin(true);
            return true;
        }

        // Sets the chosen PIN with the reset code the user was sent.
        public static Func<IUserService, IReadonlyPin, Task<bool>> ResetPin(string code)
        {
            return async (userService, pin) => (await userService.ResetPinWithErrorResponse(code, pin.Pin, pin.Pin)).Item1;
        }

        protected override Task InitImplementation() => Task.CompletedTask;
    }
}
