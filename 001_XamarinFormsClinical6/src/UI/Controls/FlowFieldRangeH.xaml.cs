/*
 * Drives a horizontal slider for one flow step input. The constructor reads limits, intervals and
 * labels from the StepInput, sets up the slider and hooks its size and value events. Writing Value
 * pushes the answer back to the input: for single-choice questions it stores the Id of the choice
 * whose Code matches the rounded number; otherwise it stores the raw string and marks the input
 * filled. Tick marks and number labels are rebuilt on every size change, because their positions
 * are derived from the slider's rendered width.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.Helpers;
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using Clinical6SDK.Models;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldRangeH : FlowFieldGroup
    {
        /// <summary>
        /// Set in the constructor when no major interval is given and the no-numbers style is off;
        /// it suppresses every tick box but not the number labels.
        /// </summary>
        private bool isDisplayTickLineDisabled = false;
        private bool isRangeWithoutNumbers = false;
        /// <summary>
        /// Offsets for the floating number label; they stay 0 in this class, so the label's
        /// position comes only from the slider's value.
        /// </summary>
        private int floaterX = 0;
        private int floaterY = 0;
        private StepInput Input { get; set; }
        public double LabelTickInterval { get; set; }
        public double LargeTickInterval { get; set; }
        public double SmallTickInterval { get; set; }
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(FlowFieldRangeH), null, defaultBindingMode: BindingMode.TwoWay);
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);


                // Example: "2.6" parses to 2.6 and rounds to 3, so the choice whose Code prints as
                // "3" is picked. Math.Round rounds halves to even, so "2.5" picks Code 2.
                if (Input?.QuestionType == FlowQuestionType.SingleChoice)
                {
                    FlowInputChoice choice = null;
                    try
                    {
                        choice = (BindingContext as ChoiceStepInput)?.Choices?.Where(c => c.Code.ToString() == Math.Round(double.Parse(value)).ToString()).FirstOrDefault();
                    }
                    catch
                    {
                        // Runs when double.Parse throws, for example on null or non-numeric text;
                        // the first choice becomes the answer.
                        choice = (BindingContext as ChoiceStepInput)?.Choices?.FirstOrDefault();
                    }
                    if ((BindingContext as ChoiceStepInput) != null)
                    {
                        (BindingContext as ChoiceStepInput).Value = choice?.Id.ToString();
                    }
                    // Both the binding context and Input receive the Id. If no choice matches,
                    // both get null.
                    Input.Value = choice?.Id.ToString();
                    
                }
                else
                {
                    // Non-choice questions keep the slider's string as-is and mark the input
                    // filled, so any move counts as an answer.
                    var flowfieldInput = BindingContext as StepInput;
                    if (flowfieldInput != null)
                    {
                        flowfieldInput.Value = value;
                        flowfieldInput.IsFilled = true;
                    }
                }
                Input.Validate();
            }
        }

        public static readonly BindableProperty MaxLabelProperty =
            BindableProperty.Create(nameof(MaxLabel), typeof(string), typeof(FlowFieldRangeH), null, defaultBindingMode: BindingMode.OneWay);
        public string MaxLabel
        {
            get { return (string)GetValue(MaxLabelProperty); }
            set { SetValue(MaxLabelProperty, value); }
        }

        public static readonly BindableProperty MinLabelProperty =
            BindableProperty.Create(nameof(MinLabel), typeof(string), typeof(FlowFieldRangeH), null, defaultBindingMode: BindingMode.OneWay);
        public string MinLabel
        {
            get { return (string)GetValue(MinLabelProperty); }
            set { SetValue(MinLabelProperty, value); }
        }

        public static readonly BindableProperty MidLabelProperty =
            BindableProperty.Create(nameof(MidLabel), typeof(string), typeof(FlowFieldRangeH), null, defaultBindingMode: BindingMode.OneWay);
        public string MidLabel
        {
            get { return (string)GetValue(MidLabelProperty); }
            set { SetValue(MidLabelProperty, value); }
        }

        public static readonly BindableProperty InstructionsLabelProperty =
            BindableProperty.Create(nameof(InstructionsLabel), typeof(string), typeof(FlowFieldRangeH), null, defaultBindingMode: BindingMode.OneWay);
        public string InstructionsLabel
        {
            get { return (string)GetValue(InstructionsLabelProperty); }
            set { SetValue(InstructionsLabelProperty, value); }
        }

        /// <summary>
        /// Adds the tick marks and labels for slider.
        /// </summary>
        /// <param name="ticks">Ticks.</param>
        /// <param name="tickLabels">Tick labels.</param>
        public void AddTickMarksForSlider(Grid ticks, Grid tickLabels)
        {

            // Walks from Minimum to Maximum in SelectionInterval steps. A tick kind applies where
            // i divides evenly by its interval. Example: range 0–10, step 1, large 5, small 1
            // gives big ticks at 0, 5 and 10, and small ticks elsewhere.
            for (double i = x_stpHoriz.Minimum; i <= x_stpHoriz.Maximum; i += SelectionInterval)
            {

                var bigTick = LargeTickInterval > 0 && i % LargeTickInterval < double.Epsilon;
                var smallTick = SmallTickInterval > 0 && i % SmallTickInterval < double.Epsilon;
                var labelTick = LabelTickInterval > 0 && i % LabelTickInterval < double.Epsilon;

                // In the no-numbers style the two ends always get a big tick and never get a
                // label.
                if (isRangeWithoutNumbers)
                {
                    if (i == x_stpHoriz.Minimum || i == x_stpHoriz.Maximum)
                    {
                        bigTick = true;
                        labelTick = false;
                    }
                }

                if ((bigTick || smallTick) && !isDisplayTickLineDisabled)
                {
                    var tickWidth = 2;
                    var tickHeight = bigTick ? 40 : 20;
                    // Maps the value linearly onto the slider width. Example: range 0–10 and width
                    // 300 place i=4 at 4 × 30 = 120.
                    var translateToX = (i - x_stpHoriz.Minimum) * (x_stpHoriz.Width / (x_stpHoriz.Maximum - x_stpHoriz.Minimum));

                    // In this style, ticks are taller, the minimum tick moves left and every other
                    // tick moves right. The amounts differ by platform.
                    if (isRangeWithoutNumbers)
                    {
                        tickHeight = 60;
                        if (Device.RuntimePlatform == "iOS")
                        {
                            tickWidth = 4;
                            translateToX = i == x_stpHoriz.Minimum ? translateToX - 16 : translateToX + 12;
                        }
                        else
                        {
                            translateToX = i == x_stpHoriz.Minimum ? translateToX - 3 : translateToX + 1;
                        }
                    }

                    var tick = new BoxView
                    {
                        WidthRequest = tickWidth,
                        HeightRequest = tickHeight,
                        Margin = new Thickness(0),
                        Color = TickColor,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    };

                    ticks.Children.Add(tick);
                    // Each tick starts at the grid's left edge and is animated over 100 ms to its
                    // computed offset.
                    tick.TranslateTo(translateToX, 0, 100);
                }

                if (labelTick)
                {
                    // Uses the same linear mapping as the ticks, so each label lines up with its
                    // tick.
                    var txt = new Label { Text = i.ToString() };
                    txt.Margin = new Thickness(0);
                    txt.TextColor = LabelTickColor;
                    txt.BackgroundColor = Color.Transparent;
                    txt.HorizontalTextAlignment = TextAlignment.Center;
                    txt.HorizontalOptions = LayoutOptions.Start;
                    tickLabels.Children.Add(txt);
                    txt.TranslateTo((i - x_stpHoriz.Minimum) * (x_stpHoriz.Width / (x_stpHoriz.Maximum - x_stpHoriz.Minimum)), 0, 100);
                }
            }
        }

        /// <summary>
        /// Defaults to 1 when the input gives no positive interval.
        /// </summary>
        private double SelectionInterval { get; set; } = 1;

        /// <summary>
        /// Colours are read from application resources when the control is built.
        /// </summary>
        public Color TickColor { get; set; } = (Color)AppHelpers.GetResource("DisabledColorLight");
        public Color LabelTickColor { get; set; } = (Color)AppHelpers.GetResource("LabelTickColor");

        public FlowFieldRangeH()
        {
            InitializeComponent();
        }
        public FlowFieldRangeH(StepInput input) : base(input)
        {
            InitializeComponent();

            // The no-numbers style swaps the number bubble and tick labels for a visible slider
            // line, with margins and thickness that differ by platform.
            isRangeWithoutNumbers = input.Style == FlowInputStyle.RangeWithoutNumbers;

            if (isRangeWithoutNumbers)
            {
                x_grdLabels.Margin = Device.RuntimePlatform == "iOS" ? new Thickness(3, 10, 3, 0) : new Thickness(16, 10, 16, 0);
                x_sliderLine.Margin = Device.RuntimePlatform == "iOS" ? new Thickness(3, 0) : new Thickness(16, 0, 16, 1);
                x_sliderLine.HeightRequest = Device.RuntimePlatform == "iOS" ? 4 : 2;
                x_sliderLine.IsVisible = true;
                x_accNumber.IsVisible = false;
                x_grdTickLabels.IsVisible = false;
                x_stpHoriz.HeightRequest = 60;
            }

            Input = input;

            // A filled answer shows the thumb and is rounded to a whole number, so "6.7" becomes
            // "7". double.Parse throws if the stored text is not numeric.
            if (input.IsFilled)
            {
                x_stpHoriz.HideInitialThumb = false;
                Input.Value = Math.Round(double.Parse(Input.Value)).ToString();
            }
            // Read before the limits are set: moving the slider into them writes the input.
            var restored = Input.Value != null && double.TryParse(Input.Value, out double val) ? val : 0d;
            // Without a parsable Max or Min, the range is 0–10.
            x_stpHoriz.Maximum = Input.Max != null && double.TryParse(Input.Max, out double max) ? max : 10d;
            x_stpHoriz.Minimum = Input.Min != null && double.TryParse(Input.Min, out double min) ? min : 0d;
            x_stpHoriz.Value = restored;
            // Zero or negative intervals keep the defaults. The three tick intervals default to 0,
            // which turns that tick kind off.
            SelectionInterval = Input.Interval >= double.Epsilon ? Input.Interval : SelectionInterval;
            LabelTickInterval = Input.TickLabelInterval >= double.Epsilon ? Input.TickLabelInterval : LabelTickInterval;
            LargeTickInterval = Input.TickMajorInterval >= double.Epsilon ? Input.TickMajorInterval : LargeTickInterval;
            SmallTickInterval = Input.TickMinorInterval >= double.Epsilon ? Input.TickMinorInterval : SmallTickInterval;
            // Steps is Maximum divided by the interval and truncated, not the span from Minimum.
            // Example: max 10 with interval 0.5 gives 20.
            x_stpHoriz.Steps = (int)(x_stpHoriz.Maximum / SelectionInterval);
            // Each of "<br>", "<br/>" and "<br />" becomes a line break. A null label becomes "",
            // so the Contains checks below are safe to call.
            MaxLabel = Input.MaxLabel == null ? "" : Regex.Replace(Input.MaxLabel, "(<br ?/?>)", Environment.NewLine);
            MinLabel = Input.MinLabel == null ? "" : Regex.Replace(Input.MinLabel, "(<br ?/?>)", Environment.NewLine);
            MidLabel = Input.MidLabel == null ? "" : Regex.Replace(Input.MidLabel, "(<br ?/?>)", Environment.NewLine);

            // Either the instructions label or the spacer grid is shown, never both.
            if (!String.IsNullOrEmpty(Input.Instructions))
            {
                InstructionsLabel = Input.Instructions;
                _instructionsLabel.IsVisible = true;
                gridContainerSpace.IsVisible = false;
            }
            else
            {
                gridContainerSpace.IsVisible = true;
                _instructionsLabel.IsVisible = false;
            }

            // Turns a literal backslash-n in the label text into a real line break.
            if (MaxLabel.Contains("\\n"))
            {
                MaxLabel = MaxLabel.Replace("\\n", Environment.NewLine);
            }

            if (MinLabel.Contains("\\n"))
            {
                MinLabel = MinLabel.Replace("\\n", Environment.NewLine);
            }

            if (MidLabel.Contains("\\n"))
            {
                MidLabel = MidLabel.Replace("\\n", Environment.NewLine);
            }

            // Without a positive major interval, tick boxes are dropped unless the no-numbers
            // style is on, which always draws its end ticks.
            if (Input.TickMajorInterval <= 0 && !isRangeWithoutNumbers)
            {
                isDisplayTickLineDisabled = true;
            }

             

            // Positions depend on Width, which is known only after layout. Both grids are cleared
            // first so repeated resizes do not stack duplicate ticks.
            x_stpHoriz.SizeChanged += (sender, e) =>
            {
                x_grdTicks.Children.Clear();
                x_grdTickLabels.Children.Clear();
                AddTickMarksForSlider(x_grdTicks, x_grdTickLabels);
                // Re-places the number bubble for the new width. Example: width 340, max 10 and
                // value 5 give 5 × 30 = 150.
                x_accNumber.TranslateTo(x_stpHoriz.Value * ((x_stpHoriz.Width - 40) / x_stpHoriz.Maximum) - floaterX, floaterY, 100);

            };

            x_stpHoriz.ValueChanged += (sender, e) =>
            {
                x_accNumber.Text = x_stpHoriz.Value.ToString();
                // Shows the current value and slides the bubble after it. Example: width 336, max
                // 10 and value 5 give 5 × 30 = 150.
                x_accNumber.TranslateTo(x_stpHoriz.Value * ((x_stpHoriz.Width - 36) / x_stpHoriz.Maximum) - floaterX, floaterY, 100);
            };

        }
    }
}
