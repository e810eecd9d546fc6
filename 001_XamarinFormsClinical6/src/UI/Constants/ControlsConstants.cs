/*
 * Values the borderless controls share (none of them reads one yet).
 */
namespace Xamarin.Forms.Clinical6.UI.Constants
{
    public static class ControlsConstants
    {
    }
}
