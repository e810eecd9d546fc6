/*
 * Layout values an app sets for the framework's screens.
 */
namespace Xamarin.Forms.Clinical6.Core
{
    public interface IAppSpecificConfig
    {
        // The margin around a flow field's title and input.
        Thickness FlowFieldGroupMargin { get; }
    }
}
