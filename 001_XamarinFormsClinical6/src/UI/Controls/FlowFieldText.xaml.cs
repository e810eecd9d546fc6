/*
 * An entry field bound to a StepInput that takes either free text or numbers and shows a floating
 * title, an error label and a bordered frame. The input constructor normalizes decimal values and
 * chooses a binding: TextValue for text, NumberText for numbers, with CurrencyConverter when
 * bounds or MaxInput apply. The Text setter writes each edit to the input and runs validation.
 * PropertyChangedHandler then restyles the field when the input's Isvalidated changes.
 * OnUnfocusedValidation reformats numbers when focus leaves, and CheckControlForMaxLength limits
 * the entry length from Max.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Helpers;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldText : FlowFieldGroup
    {
        private string _titleHolder;
        private StepInput _input;
        /// <summary>
        /// These colors are read again in the input constructor, and restoring the valid style uses
        /// them.
        /// </summary>
        Color _defaultHolderTitleColor = AppHelpers.GetResource<Color>("FlowText");
        Color _errorTextColor = AppHelpers.GetResource<Color>("ErrorTextColor");
        Color _defaultFrameBorderColor = Color.FromHex("#B8B8B8");

        public FlowFieldText()
        {
            InitializeComponent ();
        }

        public FlowFieldText(StepInput input):base(input)
        {
            this._defaultHolderTitleColor = AppHelpers.GetResource<Color>("FlowText");
            this._errorTextColor = AppHelpers.GetResource<Color>("ErrorTextColor");
            this._defaultFrameBorderColor = Color.FromHex("#B8B8B8");


            if (input != null)
            {
                // When MaxInput is set and the number is positive and has a dot after its first
                // character, the value is rewritten with two decimals: "3.5" becomes "3.50".
                // Values of zero or less, and unparsable text, are left as they are.
                if (input.ValidationDetails?.MaxInput > 0 && !string.IsNullOrEmpty((input as NumericStepInput)?.NumberText))
                {
                    double doublevalue = 0;
                    double.TryParse((input as NumericStepInput).NumberText, out doublevalue);

                    if (doublevalue > 0)
                    {
                        //check for decimal format 
                        if ((input as NumericStepInput).NumberText.ToString().IndexOf(".") > 0)
                        {
                            input.Value = string.Format("{0:0.00}",doublevalue);
                        }
                    }

                }
            }


            // Assigned before InitializeComponent, so _input is already set if the XAML setup
            // assigns Text.
            _input = input;

            InitializeComponent();

            if (!string.IsNullOrEmpty(_input.Value))
            {
                _holderTitleLabel.IsVisible = true;
            }
            else
            {
                _holderTitleLabel.IsVisible = false;
            }

            // The input's instructions are used as the title, falling back to a localized
            // placeholder.
            Title = !string.IsNullOrEmpty(_input.Instructions) ? _input.Instructions : AppHelpers.Localized("TypeHere");

            TitleHolder = Title;



            if (input.QuestionType == FlowQuestionType.Numeric)
            {
                this.Keyboard = Keyboard.Numeric;
                SetBinding(TextProperty, new Binding("NumberText", mode: BindingMode.Default, null));
                // Numbers first bind NumberText. The bounded or MaxInput branches below replace
                // this binding with a two-way one that uses CurrencyConverter.
                _borderlessEntry.Unfocused += OnUnfocusedValidation;

                if (!string.IsNullOrEmpty(_input.Max) || !string.IsNullOrEmpty(_input.Min))
                {
                    if (!string.IsNullOrEmpty(_input.ErrorMessage))
                    {
                        _errorLabel.Text = _input.ErrorMessage;
                    }
                    else
                    {
                        string message = AppHelpers.Localized("ValueMaxMessageError");
                        // The localized template gets Min and Max filled in only when it has
                        // format placeholders; otherwise it is shown as it is.
                        if (message.HasStringFormat())
                        {
                            _errorLabel.Text = string.Format(message, _input.Min, _input.Max);
                        }
                        else
                        {
                            _errorLabel.Text = message;
                        }
                    }

                    // Removing the handler before adding it keeps it from being attached twice to
                    // the same input.
                    _input.PropertyChanged -= PropertyChangedHandler;
                    _input.PropertyChanged += PropertyChangedHandler;
                    SetBinding(TextProperty, new Binding("NumberText", BindingMode.TwoWay, new CurrencyConverter()));

                }
                else
                {
                    if (_input.ValidationDetails.MaxInput > 0)
                    {

                        SetBinding(TextProperty, new Binding("NumberText", BindingMode.TwoWay, new CurrencyConverter()));
                    }
                }
            }
            else
            {
                SetBinding(TextProperty, new Binding("TextValue", mode: BindingMode.Default, null));
            }

            CheckControlForMaxLength();
        }


        private void CheckControlForMaxLength()
        {
            var valuemax = 0;
            // Max is parsed as a whole number of characters. "10" limits the entry to 10
            // characters, while an empty or non-integer value such as "10.5" sets no limit.
            int.TryParse(this._input.Max, out valuemax);

            if (valuemax > 0)
            {
                _borderlessEntry.MaxLength = valuemax;
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                // An unchanged value returns early, which stops the two-way binding and the input
                // from feeding the same value back and forth.
                if (value == _input.Value)
                    return;

                SetValue(TextProperty, value);
                _input.Value = value;
                if (!string.IsNullOrEmpty(value))
                {
                    _holderTitleLabel.IsVisible = true;
                }
                else
                {
                    _holderTitleLabel.IsVisible = false;
                }


                // When MaxInput is set and the text has a dot after its first character,
                // validation runs only if the text parses as a double. Otherwise the input is
                // marked invalid directly.
                if (_input.ValidationDetails.MaxInput > 0)
                {
                    if (value.ToString().IndexOf(".") > 0)
                    {
                        double doublevalue;
                        if (Double.TryParse(value.ToString(), out doublevalue))
                        {
                            _input.Validate();
                        }
                        else
                        {
                            _input.Isvalidated = false;
                        }

                    }
                    else
                    {
                        _input.Validate();
                    }
                }
                else
                {
                    _input.Validate();
                }
            }
        }

        void OnUnfocusedValidation(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.Text))
            {
                double doublevalue;
                Double.TryParse(this.Text, out doublevalue);

                // Fields with MaxInput keep their text as typed. The others are reformatted
                // through ValidationExpression used as a format string. For example, "{0:0.0}"
                // turns "5" into "5.0", and text that fails to parse formats as 0.
                if (_input.ValidationDetails.MaxInput > 0)
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(_input?.ValidationExpression))
                {
                    this.Text = string.Format(_input.ValidationExpression, doublevalue);
                }
            }
        }

        void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only Isvalidated changes are handled. Any other property change leaves the styling
            // as it is.
            if (e.PropertyName == nameof(_input.Isvalidated))
            {
                if (_input.Isvalidated)
                {
                    _errorLabel.IsVisible = false;
                    _backgroundFrame.BorderColor = _defaultFrameBorderColor;
                    _holderTitleLabel.TextColor = this._defaultHolderTitleColor;
                }
                else
                {
                    // The error style is shown only for a non-empty value on a field with Min or
                    // Max. An empty invalid field keeps its current look.
                    if (!_input.Isvalidated && !string.IsNullOrEmpty(_input.Value))
                    {
                        if (!string.IsNullOrEmpty(_input.Max) || !string.IsNullOrEmpty(_input.Min))
                        {
                            this._errorLabel.IsVisible = true;
                            this._backgroundFrame.BorderColor = this._holderTitleLabel.TextColor = this._errorTextColor;
                        }
                    }
                }
            }
        }
        
		static readonly Style _defaultTextStyle = (Style)AppHelpers.GetResource("flowFieldEntry");
        /// <summary>
        /// Two-way, so edits reach the bound NumberText or TextValue, and the setter also pushes
        /// them into _input.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FlowFieldText), null, BindingMode.TwoWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(FlowFieldScale), null, BindingMode.OneWay);
        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(nameof(TextStyle), typeof(Style), typeof(FlowFieldText), _defaultTextStyle, BindingMode.OneWay);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(FlowFieldText), null, BindingMode.OneWay);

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

        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }

        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }
    }
}
