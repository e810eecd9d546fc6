/*
 * Subclasses DatePicker without adding members, so it behaves exactly as the base control.
 */
using Xamarin.Forms;
using static Xamarin.Forms.Clinical6.UI.Constants.ControlsConstants;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class BorderLessDatePicker : DatePicker
    {
        public BorderLessDatePicker()
        {
        }
    }
}
