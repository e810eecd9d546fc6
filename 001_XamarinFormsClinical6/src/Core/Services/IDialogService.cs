/*
 * Shows alerts and yes/no dialogs over the current page.
 */
using System.Threading.Tasks;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IDialogService
    {
        Task ShowAlert(string title, string message, string ok = null);

        // True when the user picks accept.
        Task<bool> ShowDialog(string title, string message, string accept, string cancel);
    }
}
