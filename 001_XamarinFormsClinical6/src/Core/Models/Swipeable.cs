/*
 * A list row that can be swiped away: the item it shows with its title and description.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Swipeable
    {
        public object Item { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }
    }
}
