/*
 * Label effects the platform renders: centred text and underlined text.
 */
namespace Xamarin.Forms.Clinical6.UI.Effects
{
    public class CenterTextEffect : RoutingEffect
    {
        public CenterTextEffect() : base("Clinical6.CenterTextEffect")
        {
        }
    }

    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect() : base("Clinical6.UnderlineEffect")
        {
        }
    }
}
