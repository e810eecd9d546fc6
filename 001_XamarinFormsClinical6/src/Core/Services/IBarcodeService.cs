/*
 * Scans a barcode with the phone's camera: the code's text, or null when nothing was scanned.
 */
using System.Threading.Tasks;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IBarcodeService
    {
        Task<string> Scan();
    }
}
