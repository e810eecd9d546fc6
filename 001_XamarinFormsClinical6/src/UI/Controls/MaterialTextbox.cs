/*
 * A text box with a coloured frame: MatBorderColor takes the colour as text, so a view model can
 * turn the frame red on an error. LostFocusAndBlank tells a page the user left it empty.
 */
namespace Xamarin.Forms.Clinical6.UI.Controls
{
    /// <summary>
    /// Wraps an Entry in a Frame. Each text-box property reaches the Entry through a binding whose
    /// source is this control. Only the border colour is pushed into the Frame, by the change
    /// handler.
    /// </summary>
    public class MaterialTextbox : ContentView
    {
        /// <summary>
        /// Two-way by default, and the inner Entry binds back two-way, so a bound view model gets
        /// each change the Entry reports.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MaterialTextbox), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty PlaceHolderTextProperty = BindableProperty.Create(nameof(PlaceHolderText), typeof(string), typeof(MaterialTextbox));
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(MaterialTextbox), false);
        public static readonly BindableProperty KeyboardTypeProperty = BindableProperty.Create(nameof(KeyboardType), typeof(Keyboard), typeof(MaterialTextbox), Keyboard.Default);
        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnType), typeof(MaterialTextbox), ReturnType.Default);
        /// <summary>
        /// The handler parses the text with ColorTypeConverter, so a name such as "Red" or a hex
        /// value such as "#FF0000" colours the frame. Null or empty text becomes "Default".
        /// </summary>
        public static readonly BindableProperty MatBorderColorProperty = BindableProperty.Create(nameof(MatBorderColor), typeof(string), typeof(MaterialTextbox),
            propertyChanged: (b, o, n) => ((MaterialTextbox)b)._frame.BorderColor = (Color)new ColorTypeConverter().ConvertFromInvariantString(string.IsNullOrEmpty((string)n) ? "Default" : (string)n));
        /// <summary>
        /// The Entry's focus handlers write this value, so a page binds it to read whether the user
        /// left the box empty.
        /// </summary>
        public static readonly BindableProperty LostFocusAndBlankProperty = BindableProperty.Create(nameof(LostFocusAndBlank), typeof(bool), typeof(MaterialTextbox), false);

        readonly Frame _frame;

        public MaterialTextbox()
        {
            var entry = new Entry();
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(PlaceHolderText), source: this));
            entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(KeyboardType), source: this));
            entry.SetBinding(Entry.ReturnTypeProperty, new Binding(nameof(ReturnKeyType), source: this));
            // On leaving the box it reads this control's Text. Leaving it empty sets true, and
            // leaving it holding "a" sets false.
            entry.Unfocused += (s, e) => LostFocusAndBlank = string.IsNullOrEmpty(Text);
            // Cleared when the box gets focus again, so the flag stays true only between leaving
            // the box blank and coming back to it.
            entry.Focused += (s, e) => LostFocusAndBlank = false;
            // Until MatBorderColor is first set, the frame keeps its own default BorderColor,
            // because the handler runs only on a change.
            _frame = new Frame { Padding = new Thickness(8, 0), HasShadow = false, Content = entry };
            Content = _frame;
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public string PlaceHolderText { get => (string)GetValue(PlaceHolderTextProperty); set => SetValue(PlaceHolderTextProperty, value); }

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }

        public Keyboard KeyboardType { get => (Keyboard)GetValue(KeyboardTypeProperty); set => SetValue(KeyboardTypeProperty, value); }

        public ReturnType ReturnKeyType { get => (ReturnType)GetValue(ReturnKeyTypeProperty); set => SetValue(ReturnKeyTypeProperty, value); }

        public string MatBorderColor { get => (string)GetValue(MatBorderColorProperty); set => SetValue(MatBorderColorProperty, value); }

        public bool LostFocusAndBlank { get => (bool)GetValue(LostFocusAndBlankProperty); set => SetValue(LostFocusAndBlankProperty, value); }

        // Heights the platforms give the text box.
        public double IOSTextBoxHeight { get; set; }

        /// <summary>
        /// These are plain properties, not bindable ones, so XAML can give them constant values but
        /// cannot bind them.
        /// </summary>
        public double DroidTextBoxHeight { get; set; }
    }
}
