/*
 * Adds a bindable string Uri to the Forms VideoSource base, so a video address can be set in code
 * or bound in XAML.
 */
using Xamarin.Forms;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    /// <summary>
    /// A XF VideoSource implementation with a Uri property.
    /// </summary>
    public class UriVideoSource : VideoSource
    {
        /// <summary>
        /// The default is null, and binding is one way, so changes flow from a bound source into
        /// the control only.
        /// </summary>
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(
                propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(UriVideoSource),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.OneWay);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}
