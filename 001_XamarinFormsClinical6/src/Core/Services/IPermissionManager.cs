/*
 * Asks the phone for the camera and microphone a video consultation needs; the platform
 * project provides it through the DependencyService.
 */
using System.Threading.Tasks;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IPermissionManager
    {
        // Whether both are granted now.
        bool CheckPermissions();

        // Asks for what is not granted yet; true when both are granted.
        Task<bool> CheckPermissionsAscyn();
    }
}
