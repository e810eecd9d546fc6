/*
 * Shows one alert row by pushing five bindable properties (archive command, its parameter,
 * creation time, message and title) into the cell's tap gesture and labels. All five properties
 * share one change callback, which re-copies every value on each change. As a result, the order in
 * which bindings arrive does not matter, and no state is kept outside the bindable properties.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertsViewCell : ViewCell
    {
        public AlertsViewCell()
        {
            // Creates the named tap gesture and labels that OnDataChanged writes to. Bindings can
            // only set properties after construction, so these fields already exist when the
            // callback first fires.
            InitializeComponent();
        }

        /// <summary>
        /// Becomes the tap gesture's command parameter, so a tap on the alert passes this object to
        /// ArchiveCommand.
        /// </summary>
        public static readonly BindableProperty ArchiveCommandParameterProperty =
            BindableProperty.Create("ArchiveCommandParameter", typeof(object), typeof(AlertsViewCell), null, BindingMode.TwoWay, null, OnDataChanged);
        public object ArchiveCommandParameter
        {
            get { return GetValue(ArchiveCommandParameterProperty); }
            set { SetValue(ArchiveCommandParameterProperty, value); }
        }

        public static readonly BindableProperty ArchiveCommandProperty =
            BindableProperty.Create("ArchiveCommand", typeof(ICommand), typeof(AlertsViewCell), null, BindingMode.TwoWay, null, OnDataChanged);
        public ICommand ArchiveCommand
        {
            get { return (ICommand)GetValue(ArchiveCommandProperty); }
            set { SetValue(ArchiveCommandProperty, value); }
        }

        public static readonly BindableProperty CreatedAtProperty =
            BindableProperty.Create("CreatedAt", typeof(string), typeof(AlertsViewCell), string.Empty, BindingMode.TwoWay, null, OnDataChanged);
        public string CreatedAt
        {
            get { return (string)GetValue(CreatedAtProperty); }
            set { SetValue(CreatedAtProperty, value); }
        }

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create("Message", typeof(string), typeof(AlertsViewCell), string.Empty, BindingMode.TwoWay, null, OnDataChanged);
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(AlertsViewCell), string.Empty, BindingMode.TwoWay, null, OnDataChanged);
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Change callback shared by all five properties. It does not check which value changed; it
        /// copies every property into the view, so a single change costs five assignments. The
        /// as-cast skips any bindable that is not an AlertsViewCell.
        /// </summary>
        static void OnDataChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            AlertsViewCell alertsViewCell = bindable as AlertsViewCell;
            if (alertsViewCell != null)
            {
                alertsViewCell.AlertTapGesture.Command = alertsViewCell.ArchiveCommand;
                alertsViewCell.AlertTapGesture.CommandParameter = alertsViewCell.ArchiveCommandParameter;
                alertsViewCell.AlertCreatedAt.Text = alertsViewCell.CreatedAt;
                alertsViewCell.AlertMessage.Text = alertsViewCell.Message;
                alertsViewCell.AlertTitle.Text = alertsViewCell.Title;

            }
        }
    }
}
