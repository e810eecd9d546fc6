using System;
using System.Globalization;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Clinical6SDK.Helpers;

namespace RalveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertsViewCell : ViewCell
    {
        /// <summary>
        /// Passed as the tap gesture's CommandParameter, so the archive command receives whatever
        /// is bound here.
        /// </summary>
        public object ArchiveCommandParameter
        {
            set { SetValue(ArchiveCommandParameterProperty, value); }
            get { return GetValue(ArchiveCommandParameterProperty); }
        }
        public static readonly BindableProperty ArchiveCommandParameterProperty = BindableProperty.Create(nameof(ArchiveCommandParameter), typeof(object), typeof(AlertsViewCell), propertyChanged: OnDataChanged);

        public ICommand ArchiveCommand
        {
            set { SetValue(ArchiveCommandProperty, value); }
            get { return (ICommand)GetValue(ArchiveCommandProperty); }
        }
        /// <summary>
        /// Attached to the cell's tap gesture, so tapping the alert runs this command rather than a
        /// swipe or context action.
        /// </summary>
        public static readonly BindableProperty ArchiveCommandProperty = BindableProperty.Create(nameof(ArchiveCommand), typeof(ICommand), typeof(AlertsViewCell), propertyChanged: OnDataChanged);

        public string CreatedAt
        {
            set { SetValue(CreatedAtProperty, value); }
            get { return (string)GetValue(CreatedAtProperty); }
        }
        public static readonly BindableProperty CreatedAtProperty = BindableProperty.Create(nameof(CreatedAt), typeof(string), typeof(AlertsViewCell), string.Empty, propertyChanged: OnDataChanged);

        public string Message
        {
            set { SetValue(MessageProperty, value); }
            get { return (string)GetValue(MessageProperty); }
        }
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(AlertsViewCell), string.Empty, propertyChanged: OnDataChanged);

        public string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(AlertsViewCell), string.Empty, propertyChanged: OnDataChanged);

        public object Item
        {
            set { SetValue(ItemProperty, value); }
            get { return GetValue(ItemProperty); }
        }
        /// <summary>
        /// Cast to Notification when refreshing; any other type or null leaves the date label
        /// empty.
        /// </summary>
        public static readonly BindableProperty ItemProperty = BindableProperty.Create(nameof(Item), typeof(object), typeof(AlertsViewCell), propertyChanged: OnDataChanged);

        public AlertsViewCell()
        {
            // Creates the named controls (AlertTapGesture, AlertCreatedAt, AlertMessage,
            // AlertTitle) that OnDataChanged writes into.
            InitializeComponent();
        }

        /// <summary>
        /// Shared by all six bindable properties: whichever one changes, every control is rewritten
        /// from the current values, so the order in which bindings arrive never leaves the cell
        /// half updated.
        /// </summary>
        static void OnDataChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The pattern match both casts and skips any bindable that is not this cell type.
            if (bindable is AlertsViewCell alertsViewCell)
            {
                alertsViewCell.AlertTapGesture.Command = alertsViewCell.ArchiveCommand;
                alertsViewCell.AlertTapGesture.CommandParameter = alertsViewCell.ArchiveCommandParameter;
                // The date label is derived from Item, not copied from a string property.
                alertsViewCell.AlertCreatedAt.Text = GetFormattedDate(alertsViewCell.Item as Notification);
                alertsViewCell.AlertMessage.Text = alertsViewCell.Message;
                alertsViewCell.AlertTitle.Text = alertsViewCell.Title;
            }
        }

        /// <summary>
        /// Expects a Notification whose CreatedAt has a value, since .Value is read directly. The
        /// quoted pipe is literal and ToUpper capitalises month and meridiem, e.g. 14:07 on the 5th
        /// of March in an English culture gives "05 MAR &lt;year&gt; | 2:07 PM".
        /// </summary>
        static string GetFormattedDate(Notification notification) => notification == null ? string.Empty : notification.CreatedAt.Value.ToString("dd MMM yyyy '|' h:mm tt", CultureInfo.CurrentUICulture).ToUpper();
    }
}
