/*
 * Carries the selected video from the list page to the player page as its init parameter.
 */
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class VideoPlayerInitParam
    {
        public VideoPlayerInitParam(VideoContent videoContent)
        {
            VideoContent = videoContent;
        }
        public VideoContent VideoContent { get; set; }
    }
}
