/*
 * Stand-in for the ZXing.Mobile package: the scanner reads the picture the phone's camera (a
 * device stand-in) holds and decodes it with ZXing.Net; no picture is a cancelled scan (no result).
 */
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    // The phone's camera: the picture it sees now (an encoded image such as a PNG), or null.
    public static class PhoneCamera
    {
        public static byte[] Picture { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public Task<Result> Scan()
        {
            var picture = PhoneCamera.Picture;
            if (picture == null)
                return Task.FromResult<Result>(null);
            using (var bitmap = SKBitmap.Decode(picture).Copy(SKColorType.Rgba8888))
            {
                var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                return Task.FromResult(new BarcodeReaderGeneric().Decode(source));
            }
        }
    }
}
