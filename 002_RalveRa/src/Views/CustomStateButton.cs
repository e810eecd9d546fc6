/*
 * Subclasses Button without adding members, so it behaves exactly like Button.
 */
using Xamarin.Forms;

namespace RalveRa.Views
{
    public class CustomStateButton: Button
    {
        public CustomStateButton()
        {
        }
    }
}
