/*
 * A plain pair of header and subheader text for a welcome page list.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class ListItem
    {
        public string Header { get; set; }
        public string SubHeader { get; set; }
    }
}
