/*
 * A temperature picker that lets a user choose a value on a Celsius or Fahrenheit scale and writes
 * the choice back to a StepInput. The input constructor hooks the input's ChangeRange to
 * ChangeScale, picks the starting scale from the stored value, then builds the first list.
 * ChangeScale fills ItemsSource with every tenth of a degree between the scale's minimum and
 * maximum. Setting SelectedItem runs OnSelectedItemPropertyChanged, which copies the choice into
 * Input.Value and validates it. The focus and selection flags drive the floating title's look, and
 * PickerUnfocused resets them when nothing is picked.
 */
using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Helpers;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldScale : ContentView
    {
        private bool _contolIsfocused;
        private bool _contolIsSelected;
        private string _titleHolder;
        /// <summary>
        /// Set only by the input constructor; the parameterless constructor leaves it null.
        /// </summary>
        private StepInput Input;
        /// <summary>
        /// True once the input constructor has run; ChangeScale does nothing until then, so a
        /// control built without an input never fills its list.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// True only during the first ChangeScale call, which must restore the stored value instead
        /// of clearing the selection.
        /// </summary>
        private bool _inputInit;
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string TitleHolder
        {
            get
            {
                return _titleHolder;
            }
            set
            {
                _titleHolder = value;
                OnPropertyChanged(nameof(TitleHolder));
            }
        }

        public bool ContolIsfocused
        {
            get
            {
                return _contolIsfocused;
            }
            set
            {
                _contolIsfocused = value;
                OnPropertyChanged(nameof(ContolIsfocused));
            }
        }


        public bool ContolAlredySelected
        {
            get
            {
                return _contolIsSelected;
            }
            set
            {
                _contolIsSelected = value;
                OnPropertyChanged(nameof(ContolAlredySelected));
            }
        }

        public Style PickerStyle
        {
            get { return (Style)GetValue(PickerStyleProperty); }
            set { SetValue(PickerStyleProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }


        static void OnSelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as FlowFieldScale).OnSelectedItemPropertyChanged(oldValue, newValue);
        }

        void OnSelectedItemPropertyChanged(object oldValue, object newValue)
        {
            // Selections that arrive before the list is built are ignored.
            if (ItemsSource == null)
            {
                return;
            }

            if (newValue == null)
            {
                // A cleared selection marks the input as not validated and leaves the stored value
                // unchanged.
                Input.Isvalidated = false;
                return;
            }
            else
            {
                Input.Isvalidated = true;
            }
            
            ContolIsfocused = true;
            if (newValue is FlowInputChoice)
            {
                // The selection is replaced by the choice's Code and Input.Value takes its Id.
                // Setting the property here runs this handler again with the Code.
                SetValue(SelectedItemProperty, (newValue as FlowInputChoice).Code);
                Input.Value = (newValue as FlowInputChoice).Id.ToString();
                Input.Validate();
            }
            else if (newValue is string)
            {

                var local = CultureInfo.CurrentCulture.NumberFormat;
                var separator = local.NumberDecimalSeparator;

                // The picker shows the current culture's decimal separator, but Input.Value always
                // stores a dot. With a comma culture, "36.5" is displayed as "36,5" and stored as
                // "36.5". Setting the property runs this handler again, and that second pass
                // yields the same string, so it stops there.
                SetValue(SelectedItemProperty, newValue.ToString().Replace(".", separator));
                Input.Value = newValue.ToString().Replace(",", ".");
                Input.Validate();
                holderTitle.IsVisible = true;
                ContolIsfocused = false;
                ContolAlredySelected = true;
            }
        }
        
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Scale label that the list was last built for, used to skip needless rebuilds.
        /// </summary>
        string currentGroupDisplayed = string.Empty;

        public FlowFieldScale()
        {
            InitializeComponent();
        }

        public FlowFieldScale(StepInput input)
        {
            InitializeComponent();
            Input = input;
            // Lets the input switch the picker between scales.
            Input.ChangeRange = ChangeScale;
            this.picker.Unfocused += PickerUnfocused;


            // Starts on Fahrenheit unless the stored value parses and lies inside the Celsius
            // range. For example, with a Celsius range of 35 to 42, "37.5" chooses Celsius and
            // "99.1" stays Fahrenheit.
            string currentState = AppHelpers.Localized("ControlTemperatureF");
            float initValue;
            if(float.TryParse(Input.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out initValue)){
                var minvalueC = input.ValidationDetails.Celsius.Min;
                var maxvalueC = input.ValidationDetails.Celsius.Max;
                if(initValue >= minvalueC && initValue <= maxvalueC){
                    currentState = AppHelpers.Localized("ControlTemperatureC");
                }
            }

            _inited = true;
            _inputInit = true;
            this.ChangeScale(currentState);
            _inputInit = false;
        }

        ~FlowFieldScale()
        {
            this.picker.Unfocused -= PickerUnfocused;
            _inited = false;
        }

        void PickerUnfocused(object sender, FocusEventArgs e)
        {
            // A negative SelectedIndex means nothing is chosen, so the floating title and both
            // flags go back to their empty state.
            if (picker.SelectedIndex < 0)
            {
                holderTitle.IsVisible = false;
                ContolIsfocused = false;
                ContolAlredySelected = false;
            }
        }

        public void ChangeScale(string groupFilter)
        {
            if (!_inited) {
                return;
            }
            // Skips the rebuild only when both the remembered scale and the picker title already
            // match.
            if(currentGroupDisplayed == groupFilter){
                if (picker.Title == groupFilter) {
                    return;
                }
            }
            currentGroupDisplayed = groupFilter;
            var items = new System.Collections.Generic.List<string>();

            var minvalueC = Input.ValidationDetails.Celsius.Min;
            var maxvalueC = Input.ValidationDetails.Celsius.Max;

            // The Celsius bounds apply unless the label equals the localized Fahrenheit label.
            if (groupFilter == AppHelpers.Localized("ControlTemperatureF")){

                minvalueC = Input.ValidationDetails.Fahrenheit.Min;
                maxvalueC = Input.ValidationDetails.Fahrenheit.Max;

            }

            var value = minvalueC;

            var local = CultureInfo.CurrentCulture.NumberFormat;
            var separator = local.NumberDecimalSeparator;

            // The do-while adds the minimum even when the maximum is below it. Each step is
            // rounded to one decimal so float drift cannot skip or repeat a value. Removing the
            // separator followed by "0" hides whole-number decimals: 36.0 shows as "36" and 36.1
            // stays "36.1".
            do
            {
                //first thing to add min
                items.Add(string.Format("{0:F1}", value).Replace(separator + "0", ""));

                value = (float)Math.Round(value + 0.1F, 1);

            } while (value <= maxvalueC);


            ItemsSource = items;
            var enbledPicker = true;

            //set up initial value
            if (_inputInit)
            {
                // On the first build the stored value is reselected. With no stored value, the
                // generic title is shown and the picker is disabled.
                SelectedItem = Input.Value;
                if (Input.Value == null)
                {
                    Title = AppHelpers.Localized("ControlTemperature");
                    enbledPicker = false;
                }
                else
                {
                    picker.Title = groupFilter;
                }

            }
            else
            {
                // A later switch of scale clears the selection, because the old value belongs to
                // the other scale.
                SelectedItem = null;
                Title = AppHelpers.Localized("ControlTemperature");
                picker.Title = groupFilter;
            }


            //set up if is Enabled
            picker.IsEnabled = enbledPicker;



            ContolIsfocused = true;
            // The focused flag is raised and then dropped again on Android only.
            if (Device.RuntimePlatform == "Android")
            {
                ContolIsfocused = false;
            }
        }

        /// <summary>
        /// Looked up once when the type is first used and applied as the default PickerStyle.
        /// </summary>
        static readonly Style _defaultPickerStyle = (Style)AppHelpers.GetResource("flowFieldPicker");
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(FlowFieldScale), null, BindingMode.OneWay);
        public static readonly BindableProperty PickerStyleProperty = BindableProperty.Create(nameof(PickerStyle), typeof(Style), typeof(FlowFieldScale), _defaultPickerStyle, BindingMode.OneWay);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(FlowFieldScale), null, BindingMode.TwoWay, null);
        /// <summary>
        /// Two-way. Every change passes through OnSelectedItemPropertyChanged, which keeps Input in
        /// step.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(FlowFieldScale), null, BindingMode.TwoWay, null, OnSelectedItemPropertyChanged);

    }
}
