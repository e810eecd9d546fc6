/*
 * Defines the answer models for flow inputs. MakeFromDto maps the question type to a subclass:
 * choice, date, numeric, agreement, or text for any other type. Each subclass overrides Value to
 * store the answer in its own form, such as a selected choice, a timestamp or a date, and converts
 * it to and from a string. Setting an answer usually runs Validate, which assigns Isvalidated and
 * raises its change. FlowStep listens for that change, and reads Value through CollectAnswers to
 * choose the next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Clinical6SDK.Models;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    /// <summary>
    /// StepInput provides the base for specific step input types such as choice and text.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public abstract class StepInput : ObservableObject
    {
        /// <summary>
        /// Built from the DTO's choices, or empty when there are none, so Choices is never null.
        /// </summary>
        private readonly List<FlowInputChoice> _choices;

        public Action<string> ChangeRange;

        /// <summary>
        /// Copies the DTO's fields only; QuestionType, Style and IsVertical are set afterwards by
        /// MakeFromDto.
        /// </summary>
        protected StepInput(FlowInputDto input)
        {
            Id = input.Id;
            Title = input.Title;
            Body = input.Body;
            Code = input.Code;
            Instructions = input.Instructions;
            Required = input.Required;
            ValidationExpression = input.ValidationExpression;
            ValidationDetails = input.ValidationDetails;
            _choices = input.ChoicesDto?.Select(c => new FlowInputChoice(c)).ToList() ?? new List<FlowInputChoice>();

            // numeric options
            Min = input.Min;
            Max = input.Max;
            MinLabel = input.MinLabel;
            MaxLabel = input.MaxLabel;
            MidLabel = input.MidLabel;

            Interval = input.Interval;
            TickLabelInterval = input.TickLabelInterval;
            TickMajorInterval = input.TickMajorInterval;
            TickMinorInterval = input.TickMinorInterval;
        }

        bool _isEnabled = true;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        private string _value;

        

        // string value of user input
        public virtual string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");

                Validate();
            }
        }

        public FlowQuestionType QuestionType { get; set; }
        
        /// <summary>
        /// Friendly value for Review Step.
        /// </summary>
        public abstract string FriendlyValue { get; }
        
        public string Title { get; }
        public string Body { get; }
        public string Code { get; }
        
        private bool _isErrorMessageVisible = false;
        public bool IsErrorMessageVisible
        {
            get { return _isErrorMessageVisible; }
            set
            {
                _isErrorMessageVisible = value;
                OnPropertyChanged("IsErrorMessageVisible");
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }
        
        public View XFControl { get; set; }
        public string DependentValue { get; set; }
        public string TitleStep { get; set; }

        public int Id { get; }
        public FlowInputStyle Style { get; private set; }

        public string Instructions { get; }

        public string Max { get; }
        public string MaxLabel { get; }
        public string Min { get; }
        public string MinLabel { get; }
        public string MidLabel { get; }
        public double Interval { get; }
        public double TickLabelInterval { get; }
        public double TickMajorInterval { get; }
        public double TickMinorInterval { get; }

        public bool IsVertical { get; set; }
        
        public bool Required { get; set; }
        public int SortOrder { get; set; }

        public IReadOnlyList<FlowInputChoice> Choices => _choices;

        public string ValidationExpression { get; set; }
        public FlowValidation ValidationDetails { get; set; }

        

        private bool _isValidated = false;
        /// <summary>
        /// Order matters: a required input with a null or whitespace value fails before the
        /// expression is tried. Numeric questions skip the expression because NumericStepInput
        /// applies its own range checks first. The Regex is unanchored unless the pattern anchors
        /// itself, and a null value is tested as an empty string.
        /// </summary>
        public virtual bool Validate()
        {
            if (Required && String.IsNullOrWhiteSpace(Value))
            {
                Isvalidated = false;
                return false;
            }

                        
            if (!String.IsNullOrWhiteSpace(ValidationExpression) && QuestionType != FlowQuestionType.Numeric)
            {
                Regex checkthis = new Regex(ValidationExpression);
                bool match = checkthis.IsMatch(Value ?? string.Empty);
                Isvalidated = match;
                return match;
            }
            
            Isvalidated = true;
            return true;
        }
        /// <summary>
        /// The setter raises a change on every assignment, not only when the value differs;
        /// FlowStep relies on this to react to each validation.
        /// </summary>
        public bool Isvalidated
        {
            get { return _isValidated; }
            set
            {
                _isValidated = value;
                OnPropertyChanged("Isvalidated");
            }
        }

        private bool _isFilled = false;
        public bool IsFilled
        {
            get { return _isFilled; }
            set
            {
                _isFilled = value;
                OnPropertyChanged("IsFilled");
            }
        }

        public static StepInput MakeFromDto(FlowInputDto input, FlowStepDto step)
        {
            StepInput result;

            // The question type picks the subclass, and the style is stored afterwards for
            // subclasses such as DateStepInput that format by it.
            var questionType = input.QuestionType.AsFlowQuestionType();
            var style = input.Style.AsFlowInputStyle();

            switch (questionType)
            {
                case FlowQuestionType.SingleChoice:
                    result = new ChoiceStepInput(input, false);
                    break;
                case FlowQuestionType.MultipleChoice:
                    result = new ChoiceStepInput(input, true);
                    break;
                case FlowQuestionType.Date:
                    result = new DateStepInput(input);
                    // Only date inputs keep the step's title.
                    result.TitleStep = step.Title;
                    break;
                case FlowQuestionType.Numeric:
                    result = new NumericStepInput(input);
                    break;
                case FlowQuestionType.Agreement:
                    result = new AgreementStepInput(input);
                    break;
                default:
                    result = new TextStepInput(input);
                    break;
            }

            result.QuestionType = questionType;
            result.Style = style;
            // Vertical only when the orientation is exactly "vertical"; any other text, or null,
            // means horizontal.
            result.IsVertical = step.SliderOrientation == "vertical";
            return result;
        }

        /// <summary>
        /// FlowStep.Reset calls this on each of its inputs.
        /// </summary>
        public abstract void Reset();
    }

    /// <summary>
    /// ChoiceStepInput represents either a single choice or a multiple choice input (where HasMultipleValues is true).
    /// </summary>
    public class ChoiceStepInput : StepInput
    {
        private FlowInputChoice _selectedChoice;
        private bool _hasMultipleValues;
        
        public ChoiceStepInput(FlowInputDto input, bool hasMultipleValues = false)
            : base(input)
        {
            _hasMultipleValues = hasMultipleValues;
        }

        public bool HasMultipleValues
        {
            get => _hasMultipleValues;
            set => SetProperty(ref _hasMultipleValues, value);
        }

        public FlowInputChoice SelectedChoice
        {
            get => _selectedChoice;
            set => SetProperty(ref _selectedChoice, value);
        }

        /// <summary>
        /// Value of the selected choice identifier.
        /// </summary>
        public override string Value
        {
            // Multiple choice returns the stored comma-separated ids. Single choice returns the
            // selected choice's id as text, or null when nothing is selected.
            get
            {
                if (HasMultipleValues)
                {
                    return base.Value;
                }
                else
                {
                    return SelectedChoice?.Id.ToString();
                }
            }

            set
            {
                if (HasMultipleValues)
                {
                    // Example: "3,5" with choices 1, 3 and 5 stores "3,5" and selects choice 3,
                    // the first in choice order whose id is listed.
                    SelectedChoice = Choices?.FirstOrDefault(c => value?.Split(',').Contains(c.Id.ToString()) == true);
                    base.Value = value;
                }
                else
                {
                    // Matches by id first and then falls back to the choice's body text. When
                    // neither matches, SelectedChoice becomes null. This branch stores and
                    // validates nothing beyond the selection.
                    SelectedChoice = Choices?.FirstOrDefault(c => c.Id.ToString() == value);
                    if (SelectedChoice == null)
                    {
                        SelectedChoice = Choices?.FirstOrDefault(c => c.Body.ToString() == value);
                    }
                }
            }
        }

        /// <summary>
        /// For multiple choice this shows only the one selected choice, not every listed id.
        /// </summary>
        public override string FriendlyValue => SelectedChoice?.Body;
        
        public override void Reset()
        {
        }
    }

    public class TextStepInput : StepInput
    {
        private string _textValue;

        public TextStepInput(FlowInputDto input)
            : base(input)
        {
        }

        public string TextValue
        {
            get => _textValue;
            set => SetProperty(ref _textValue, value);
        }

        public override string Value
        {
            get => TextValue;
            set
            {
                // Stores through TextValue rather than the base setter, then validates against the
                // new text.
                TextValue = value;
                Validate();
            }
        }

        public override string FriendlyValue => TextValue;

        public override void Reset()
        {
        }
    }

    /// <summary>
    /// Checkbox/Disclaimer step input
    /// </summary>
    public class AgreementStepInput : StepInput
    {
        private DateTime? _timestamp;
        private bool _isChecked;
        
        public AgreementStepInput(FlowInputDto dto) : base(dto)
        {   
        }

        public bool IsChecked
        {
            get => _isChecked;
            // The callback records the check time, or clears it on uncheck, then validates. An
            // unchecked required agreement therefore has a null Value and fails.
            set => SetProperty(
                ref _isChecked, 
                value,
                nameof(IsChecked),
                () =>
                {
                    _timestamp = _isChecked ? DateTime.Now : (DateTime?)null;
                    Validate();
                });
        }

        public override string Value
        {
            // The answer is the check timestamp, so the string records when the box was ticked,
            // not a yes or no.
            get => _timestamp?.ToIso8601DateTime();
            set
            {
                // Restores saved state by writing the fields directly, so no change is raised and
                // no validation runs. Text that does not parse in the current culture leaves the
                // box unchecked.
                if (!String.IsNullOrEmpty(value) && DateTime.TryParse(value, out DateTime result))
                {
                    _isChecked = true;
                    _timestamp = result;
                }
                else
                {
                    _isChecked = false;
                    _timestamp = null;
                }
            }
        }

        /// <summary>
        /// Shown in local time.
        /// </summary>
        public override string FriendlyValue => _timestamp?.ToLocalTime().ToLocalDateTimeLabel();

        public override void Reset()
        {
        }
    }
    
    /// <summary>
    /// Numeric input, or "slider".
    /// </summary>
    public class NumericStepInput : StepInput
    {
        /// <summary>
        /// Complete needs at least one digit at the end: "-1.5", ".5" and "12" match, while "12."
        /// and "-" do not. Partial also accepts in-progress text such as "", "-" and "12.".
        /// </summary>
        private static readonly Regex
            CompleteInputPattern = new Regex("^\\-?\\d*\\.?\\d+$"), // floating point number
            PartialInputPattern = new Regex("^\\-?\\d*\\.?\\d*$");

        private string
            
            _numberText;

        public NumericStepInput(FlowInputDto input)
            : base(input)
        {
        }

        public string NumberText
        {
            get => _numberText;
            set
            {
                // Text that cannot become a number keeps the old value but still raises the
                // change, so a bound entry redraws with the previous text.
                if (value == null || PartialInputPattern.IsMatch(value))
                {
                    SetProperty(ref _numberText, value);
                }
                else
                {
                    OnPropertyChanged(nameof(NumberText));
                }
            }
        }

        public override string Value
        {
            get
            {
                // Unfinished text such as "12." reads as no answer (null) until a digit follows.
                if (NumberText == null || !CompleteInputPattern.IsMatch(NumberText))
                {
                    return null;
                }

                return NumberText;
            }

            set
            {
                // Same text is ignored, so re-binding the same value does not validate again.
                if (NumberText != value)
                {
                    NumberText = value;
                    Validate();
                }
            }
        }

        public override string FriendlyValue => Value;

        public override void Reset()
        {
        }

        /// <summary>
        /// Example with Min "0" and Max "100": "150" and "-5" both fail. Numbers parse with the
        /// current culture, and bounds that fail to parse count as 0. Empty text goes straight to
        /// the base checks, where a required input fails.
        /// </summary>
        public override bool Validate()
        {
            // validate with min/max first
            if (!String.IsNullOrEmpty(NumberText))
            {
                double.TryParse(NumberText, out double userValue);
                if (!String.IsNullOrEmpty(Max))
                {
                    double.TryParse(Max, out double max);
                    if (userValue > max)
                    {
                        Isvalidated = false;
                        return false;
                    }
                }

                if (!String.IsNullOrEmpty(Min))
                {
                    double.TryParse(Min, out double min);
                    if (userValue < min)
                    {
                        Isvalidated = false;
                        return false;
                    }
                }

                // check the exact validation value
                if (ValidationDetails.MaxInput > 0)
                {
                    double max = ValidationDetails.MaxInput;
                    if (userValue > max)
                    {
                        Isvalidated = false;
                        return false;
                    }
                    else
                    {
                        Isvalidated = CompleteInputPattern.IsMatch(NumberText);
                        return Isvalidated;
                    }
                }

                // When created by MakeFromDto this input's type is Numeric, so the base check adds
                // only the required rule.
                return CompleteInputPattern.IsMatch(NumberText) && base.Validate();
            }
            else
            {
                return base.Validate();
            }
        }
    }

    /// <summary>
    /// Date selection input, or "date picker".
    /// </summary>
    public class DateStepInput : StepInput
    {
        private bool _hasDate;
        /// <summary>
        /// Starts at today, but HasDate stays false until a date is set, so Value stays null until
        /// then.
        /// </summary>
        private DateTime _date = DateTime.Today;

        public DateStepInput(FlowInputDto input)
            : base(input)
        {
        }

        public DateTime Date
        {
            get => _date;
            set
            {
                // Set before the date is stored, so listeners notified of the Date change already
                // see HasDate true.
                HasDate = true;
                SetProperty(ref _date, value);
            }
        }

        public bool HasDate
        {
            get => _hasDate;
            set => SetProperty(ref _hasDate, value);
        }

        public override string Value
        {
            // Time-style inputs store hours and minutes; every other style stores the calendar
            // date.
            get => HasDate ? Date.ToString(Style == FlowInputStyle.Time ? "HH:mm" : "yyyy-MM-dd") : null;
            set
            {
                // Empty text clears HasDate but keeps the old Date. Text that does not parse in
                // the current culture changes nothing. Neither path runs validation.
                if (string.IsNullOrEmpty(value))
                {
                    HasDate = false;
                }
                else if (DateTime.TryParse(value, out DateTime result))
                {
                    Date = result;
                    HasDate = true;
                }
            }
        }

        /// <summary>
        /// Null when no date has been chosen.
        /// </summary>
        public override string FriendlyValue => HasDate ? Date.ToDateLabel() : null;

        public override void Reset()
        {
        }
    }
}
