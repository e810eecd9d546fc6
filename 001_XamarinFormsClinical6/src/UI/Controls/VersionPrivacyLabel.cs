/*
 * The line under the sign-in forms: the app version and a privacy policy link that runs Command.
 */
using System.Windows.Input;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    /// <summary>
    /// A centred horizontal row of two 12-point labels: the version text, then the underlined
    /// privacy text.
    /// </summary>
    public class VersionPrivacyLabel : StackLayout
    {
        public static readonly BindableProperty VersionTextProperty = BindableProperty.Create(nameof(VersionText), typeof(string), typeof(VersionPrivacyLabel));
        public static readonly BindableProperty PrivacyTextProperty = BindableProperty.Create(nameof(PrivacyText), typeof(string), typeof(VersionPrivacyLabel));
        /// <summary>
        /// Bound only into the tap recognizer on the privacy label, so tapping the version text
        /// runs nothing.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(VersionPrivacyLabel));

        public VersionPrivacyLabel()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            var version = new Label { FontSize = 12 };
            // The source is this control, so the texts come from properties set on the label
            // itself, not from the page's binding context.
            version.SetBinding(Label.TextProperty, new Binding(nameof(VersionText), source: this));
            var privacy = new Label { FontSize = 12, TextDecorations = TextDecorations.Underline };
            privacy.SetBinding(Label.TextProperty, new Binding(nameof(PrivacyText), source: this));
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            // A tap anywhere on the privacy label runs Command with a null parameter, because no
            // parameter is bound.
            privacy.GestureRecognizers.Add(tap);
            Children.Add(version);
            Children.Add(privacy);
        }

        public string VersionText { get => (string)GetValue(VersionTextProperty); set => SetValue(VersionTextProperty, value); }

        public string PrivacyText { get => (string)GetValue(PrivacyTextProperty); set => SetValue(PrivacyTextProperty, value); }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }
}
