/*
 * Renders a time-entry field for a flow step and writes the chosen time back to the step's
 * StepInput. A borderless TimePicker holds the selection. Taps and changes to its Time are copied
 * into the Time property, which stores the time as an "HH:mm" string in the StepInput bound as
 * BindingContext and then re-validates it. CheckMinMaxTime then marks the StepInput invalid when
 * the time falls outside its configured bounds or the time it depends on. The StepInput
 * constructor must run for this path to work, because it sets Input and subscribes to the picker.
 */
using System;
using System.Threading.Tasks;
using Humanizer;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Helpers;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldDatePickerExtended : FlowFieldGroup
    {
        public static readonly new BindableProperty TimeProperty =
        BindableProperty.Create("Time", typeof(TimePicker), typeof(FlowFieldDatePicker), null, BindingMode.TwoWay);


        public static readonly new BindableProperty MaxDateProperty =
            BindableProperty.Create("MaxDate", typeof(DateTime), typeof(FlowFieldDatePicker), DateTime.Today.AddYears(1), BindingMode.TwoWay);

        public static readonly new BindableProperty FormatProperty =
            BindableProperty.Create("Format", typeof(string), typeof(FlowFieldDatePicker), null, BindingMode.OneWay);

        /// <summary>
        /// The getter creates a TimePicker holding the current local time the first time it is read
        /// while no picker is set. The setter shows or hides the holder title, stores the time in
        /// the StepInput, re-runs its validation and raises the change.
        /// </summary>
        public new TimePicker Time
        {
            get
            {
                return _time == null ? _time = new TimePicker { Time = DateTime.Now.ToLocalTime().TimeOfDay } : _time;
            }
            set
            {
                _time = value;
                if (_time != null)
                {
                    _holderTitleLabel.IsVisible = true;
                }
                else
                {
                    _holderTitleLabel.IsVisible = false;
                }
                // For example, a time of 14:05 is stored as "14:05". A null value throws when its
                // Time is read, and "00:00" is stored instead.
                try
                {
                    (BindingContext as StepInput).Value = (DateTime.Today + value.Time).ToString("HH:mm");
                }
                catch
                {
                    (BindingContext as StepInput).Value = "00:00";
                }
                Input.Validate();
                OnPropertyChanged(nameof(Time));
            }
        }
        public string TitleHolder
        {
            get { return _titleHolder; }
            set
            {
                _titleHolder = value;
                OnPropertyChanged("TitleHolder");
            }
        }

        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }
        public TimePicker _time;
        private string _titleHolder;

        /// <summary>
        /// Set only by the StepInput constructor, so it is null after the parameterless
        /// constructor.
        /// </summary>
        StepInput Input;

        /*Constructors*/

        public FlowFieldDatePickerExtended()
        {
            InitializeComponent();
            Required = true;
        }
        /// <summary>
        /// The order matters. BindingContext and Input are set before any Time assignment, because
        /// the Time setter and CheckMinMaxTime both read them.
        /// </summary>
        public FlowFieldDatePickerExtended(StepInput input) : base(input)
        {
            InitializeComponent();
            input.XFControl = this;
            BindingContext = input;
            Input = input;
            // The picker displays 12-hour time with AM/PM, while the stored value stays 24-hour
            // "HH:mm".
            _borderLessTimePicker.Time = DateTime.Now.ToLocalTime().TimeOfDay;
            Format = "hh:mm tt";

            // Removing the handler before adding it keeps a single DatePropertyChanged
            // subscription on the picker.
            _borderLessTimePicker.PropertyChanged -= DatePropertyChanged;
            _borderLessTimePicker.PropertyChanged += DatePropertyChanged;

            /*Subject Discharge Page*/

            if (Application.Current.MainPage is NavigationPage)
            {
                var _mainPage = Application.Current.MainPage as NavigationPage;
                
                //check if it is subject dischargeprofilepage
                if (_mainPage.CurrentPage is ContentPage && _mainPage.CurrentPage.Title?.Equals(AppHelpers.Localized("UserDeathInformatioTitle")) == true)
                {
                    // On the page whose title matches the localized death-information title,
                    // MaxDate is limited to today.
                    MaxDate = DateTime.Today;
                }

            }




            // Instructions take priority over Title for the holder text.
            if (!string.IsNullOrEmpty(input.Instructions))
            {
                TitleHolder = input.Instructions;
            }
            else if (!string.IsNullOrEmpty(input.Title))
            {
                TitleHolder = input.Title;
            }

            // A stored value such as "14:05" parses to today at 14:05, so only its time of day,
            // 14:05, is kept. The picker and the placeholder text swap visibility so the saved
            // time is shown.
            if (Input.Value != null && !string.IsNullOrEmpty(Input.Value))
            {
                var dateTimeValue = Convert.ToDateTime(Input.Value);
                var timeSpanValue = dateTimeValue.TimeOfDay;
                Time = new TimePicker { Time = timeSpanValue };
                _borderLessTimePicker.Time = timeSpanValue;
                _borderLessTimePicker.IsVisible = true;
                _txtTime.IsVisible = false;
                CheckMinMaxTime();
            }

        }



        /// <summary>
        /// Resets the input to valid, then each failing check marks it invalid. The checks are the
        /// minimum, the maximum, the dependent value and an empty stored value. The work is
        /// synchronous, and an already completed task is returned.
        /// </summary>
        public Task CheckMinMaxTime()
        {


            Input.IsErrorMessageVisible = false;
            Input.Isvalidated = true;

            var minDate = Input.ValidationDetails.MinValue?.ToString();
            var maxDate = Input.ValidationDetails.MaxValue?.ToString();

            var actualTimeSpan = _borderLessTimePicker.Time;
                // Seconds are dropped, so 09:00:45 compares equal to a minimum of "09:00".
                actualTimeSpan = new TimeSpan(actualTimeSpan.Hours, actualTimeSpan.Minutes, 0);

            TimeSpan minTimeParsed = default;
            if (!string.IsNullOrEmpty(minDate) && TimeSpan.TryParse(minDate, out minTimeParsed))
            {
                if (actualTimeSpan < minTimeParsed)
                {
                    Input.IsErrorMessageVisible = true;
                    Input.Isvalidated = false;
                }
            }
            TimeSpan maxTimeParsed = default;
            if (!string.IsNullOrEmpty(maxDate) && TimeSpan.TryParse(maxDate, out maxTimeParsed))
            {              
                if (actualTimeSpan > maxTimeParsed)
                {
                    Input.IsErrorMessageVisible = true;
                    Input.Isvalidated = false;
                }
            }


            // The dependent value acts as a further lower bound. For example, with a dependent
            // value of "10:00", a time of 09:30 is invalid.
            TimeSpan dependentValueParsed;
            if (!string.IsNullOrEmpty(Input.DependentValue) && TimeSpan.TryParse(Input.DependentValue, out dependentValueParsed))
            {
                if (actualTimeSpan < dependentValueParsed)
                {
                    Input.IsErrorMessageVisible = true;
                    Input.Isvalidated = false;
                }
            }

            // An empty stored value is invalid even when the picked time lies within the bounds.
            if (string.IsNullOrEmpty(Input.Value))
            {
                Input.IsErrorMessageVisible = true;
                Input.Isvalidated = false;
            }

            // Fills {0} with the minimum and {1} with the maximum. For example, "08:00" and
            // "17:30" become "08:00 AM" and "05:30 PM". A bound that did not parse stays zero and
            // prints as "12:00 AM". The formatted text replaces ErrorMessage itself.
            if (Input.IsErrorMessageVisible && !string.IsNullOrEmpty(Input.ErrorMessage) && Input.ErrorMessage.HasStringFormat())
            {
                var minTimeFormatted = new DateTime() + minTimeParsed;
                var maxTimeFormatted = new DateTime() + maxTimeParsed;

                Input.ErrorMessage = string.Format(Input.ErrorMessage, minTimeFormatted.ToString("hh:mm tt"), maxTimeFormatted.ToString("hh:mm tt"));
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Does nothing when the picker is disabled. Otherwise it reveals and focuses the picker,
        /// opens it explicitly on Android, and hides the placeholder text.
        /// </summary>
        private async void OnHandleTapped(object sender, EventArgs e)
        {

            if (!_borderLessTimePicker.IsEnabled) return;


            _borderLessTimePicker.IsVisible = true;
            _borderLessTimePicker.Focus();
            if (Device.RuntimePlatform == Device.Android)
            {
                _borderLessTimePicker.ShowPicker.Invoke();
            }

        
            _txtTime.IsVisible = false;


            // Copies the picker's current time straight away. Times picked later arrive through
            // DatePropertyChanged.
            Time = new TimePicker { Time = _borderLessTimePicker.Time };
            await CheckMinMaxTime();
        }

        /// <summary>
        /// Reacts only to the picker's "Time" property. It copies the new time into Time and then
        /// re-checks the bounds.
        /// </summary>
        private async void DatePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Time")
            {
                Time = new TimePicker { Time = _borderLessTimePicker.Time };
                await CheckMinMaxTime();
            }

        }

    }
}
