/*
 * Shows the dialogs through the app's main page.
 */
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class DialogService : IDialogService
    {
        public Task ShowAlert(string title, string message, string ok = null)
        {
            // When no ok text is given, the button shows the localized "OkTitle" text; the task
            // completes once the alert is dismissed.
            return Application.Current.MainPage.DisplayAlert(title, message, ok ?? AppHelpers.Localized("OkTitle"));
        }

        public Task<bool> ShowDialog(string title, string message, string accept, string cancel)
        {
            // Completes with true for the accept button and false for cancel.
            return Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }
    }
}
