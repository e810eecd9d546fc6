/*
 * A form area that shows its content and, while FormBusy is busy, a busy indicator over it.
 */
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    /// <summary>
    /// Content written inside the element in XAML goes to FormContent, whose change handler moves
    /// it into the inner ContentView, so the grid that holds the indicator is never replaced.
    /// </summary>
    [ContentProperty(nameof(FormContent))]
    public class ActionForm : ContentView
    {
        public static readonly BindableProperty FormContentProperty = BindableProperty.Create(nameof(FormContent), typeof(View), typeof(ActionForm),
            propertyChanged: (b, o, n) => ((ActionForm)b)._content.Content = (View)n);

        public static readonly BindableProperty FormBusyProperty = BindableProperty.Create(nameof(FormBusy), typeof(BusyTracker), typeof(ActionForm));

        readonly ContentView _content = new ContentView();

        public ActionForm()
        {
            var indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Both bindings go by path through FormBusy with this control as source, so the
            // indicator follows whichever tracker is set, including one assigned later.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("FormBusy.IsBusy", source: this));
            indicator.SetBinding(IsVisibleProperty, new Binding("FormBusy.IsBusy", source: this));
            // The indicator is added after the content in one grid cell, so it draws over the form
            // while shown.
            Content = new Grid { Children = { _content, indicator } };
        }

        public View FormContent { get => (View)GetValue(FormContentProperty); set => SetValue(FormContentProperty, value); }

        public BusyTracker FormBusy { get => (BusyTracker)GetValue(FormBusyProperty); set => SetValue(FormBusyProperty, value); }
    }
}
