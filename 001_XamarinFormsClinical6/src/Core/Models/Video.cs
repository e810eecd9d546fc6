/*
 * Title, image and video URL strings for one video shown in the app.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Video
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public string VideoUrl { get; set; }
    }
}
