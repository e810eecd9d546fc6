/*
 * A web view the signing of a consent runs in; the platform sets IsClosing when the page it shows
 * is done (the signer closes it).
 */
namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty IsClosingProperty =
            BindableProperty.Create(nameof(IsClosing), typeof(bool), typeof(CustomWebView), false, BindingMode.TwoWay);

        public bool IsClosing { get => (bool)GetValue(IsClosingProperty); set => SetValue(IsClosingProperty, value); }
    }
}
