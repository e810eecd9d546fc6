/*
 * A page's own navigation bar: a back button (text, Command and Clicked) and the title.
 */
using System;
using System.Windows.Input;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    /// <summary>
    /// No rows or columns are defined, so the title and the button share one cell: the label is
    /// centred and the button sits at the start edge, drawn above the title because it is added
    /// later.
    /// </summary>
    public class CustomNavigationBar : Grid
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomNavigationBar));
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(CustomNavigationBar));
        /// <summary>
        /// The button shows unless a page sets this to false.
        /// </summary>
        public static readonly BindableProperty ButtonIsVisibleProperty = BindableProperty.Create(nameof(ButtonIsVisible), typeof(bool), typeof(CustomNavigationBar), true);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CustomNavigationBar));

        /// <summary>
        /// Raised on each tap alongside Command, so a page can use either one or both.
        /// </summary>
        public event EventHandler Clicked;

        public CustomNavigationBar()
        {
            var button = new Button { HorizontalOptions = LayoutOptions.Start };
            // These bindings take the bar itself as source, so they read only the bar's own
            // properties and ignore the page's binding context.
            button.SetBinding(Button.TextProperty, new Binding(nameof(ButtonText), source: this));
            button.SetBinding(IsVisibleProperty, new Binding(nameof(ButtonIsVisible), source: this));
            button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            // Raises the tap again with the bar as sender instead of the inner button.
            button.Clicked += (s, e) => Clicked?.Invoke(this, e);
            var title = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            Children.Add(title);
            Children.Add(button);
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public string ButtonText { get => (string)GetValue(ButtonTextProperty); set => SetValue(ButtonTextProperty, value); }

        public bool ButtonIsVisible { get => (bool)GetValue(ButtonIsVisibleProperty); set => SetValue(ButtonIsVisibleProperty, value); }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    }
}
