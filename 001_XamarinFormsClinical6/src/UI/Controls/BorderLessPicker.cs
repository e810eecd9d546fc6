/*
 * Subclasses Picker without adding members, so it keeps the base behavior.
 */
using Xamarin.Forms;
using static Xamarin.Forms.Clinical6.UI.Constants.ControlsConstants;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class BorderLessPicker : Picker
    {
        public BorderLessPicker()
        {
        }
    }
}
