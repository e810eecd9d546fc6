/*
 * A row of a content list (an information page): the content and its title.
 */
using Clinical6SDK.Helpers;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.Cells
{
    public class ContentCellViewModel : ObservableObject
    {
        public ContentCellViewModel(Content content)
        {
            Content = content;
        }

        public Content Content { get; }

        public string Title => Content.Title;
    }
}
