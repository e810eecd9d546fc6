/*
 * Scales an image with the phone's own imaging (a platform service).
 */
using System.Threading.Tasks;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IImageResizer
    {
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height);
    }
}
