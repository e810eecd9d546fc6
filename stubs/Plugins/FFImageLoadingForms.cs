/*
 * Stand-in for the FFImageLoading.Forms package: CachedImage, an image view that loads (and on a
 * phone caches) its source.
 */
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}
