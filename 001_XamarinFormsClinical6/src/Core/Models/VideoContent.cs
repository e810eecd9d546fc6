/*
 * A video of the study's contents: its title, description and the address it plays from.
 */
using Clinical6SDK.Helpers;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class VideoContent
    {
        public VideoContent(Content content)
        {
            Content = content;
        }

        public Content Content { get; }

        public string Title => Content.Title;

        public string Description => Content["description"]?.ToString();

        public string VideoUrl => Content["video_url"]?.ToString();
    }
}
