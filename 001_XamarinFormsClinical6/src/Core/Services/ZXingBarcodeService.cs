/*
 * Opens the ZXing mobile barcode scanner, waits for a scan and returns the decoded text, or null
 * when no result comes back.
 */
using System;
using System.Threading.Tasks;
using ZXing.Mobile;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class ZXingBarcodeService: IBarcodeService
    {
        public async Task<string> Scan()
        {
            var scanner = new MobileBarcodeScanner();

            var result = await scanner.Scan();
            return result?.Text;
        }
    }
}
