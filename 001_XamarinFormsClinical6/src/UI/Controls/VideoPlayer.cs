/*
 * The video player control: plays the video its Source names (the platform draws it), and the
 * source a player is given.
 */
namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public abstract class VideoSource : Element
    {
    }

    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null,
                propertyChanged: (player, oldSource, newSource) => SetInheritedBindingContext((BindableObject)newSource, player.BindingContext));

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Source != null)
                SetInheritedBindingContext(Source, BindingContext);
        }
    }
}
