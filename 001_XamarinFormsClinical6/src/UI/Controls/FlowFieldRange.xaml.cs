/*
 * Lays out a slider for a numeric or single-choice step input, with optional tick marks, value
 * labels and a floating value readout. The StepInput constructor copies the input's range,
 * interval, tick intervals and end labels onto the slider, then applies fixed overrides for the
 * "numericpain" code and for vertical layout. Tick marks are rebuilt whenever the slider is
 * resized, because their positions depend on its width. A Value written from XAML goes back into
 * the input: for single-choice inputs it is mapped to the matching choice's Id, otherwise the raw
 * string is stored, and the input is then validated.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldRange : FlowFieldGroup
    {
        public static readonly BindableProperty ValueProperty =
           BindableProperty.Create(
               propertyName: "Value",
               returnType: typeof(string),
               declaringType: typeof(FlowFieldRange),
               defaultBindingMode: BindingMode.TwoWay);



        public static readonly BindableProperty MaxLabelProperty =
            BindableProperty.Create(
                propertyName: "MaxLabel",
                returnType: typeof(string),
                declaringType: typeof(FlowFieldRange));

        public static readonly BindableProperty MinLabelProperty =
            BindableProperty.Create(
                propertyName: "MinLabel",
                returnType: typeof(string),
                declaringType: typeof(FlowFieldRange));

        public static readonly BindableProperty MidLabelProperty =
            BindableProperty.Create(
                propertyName: "MidLabel",
                returnType: typeof(string),
                declaringType: typeof(FlowFieldRange));

        /// <summary>
        /// Step between selectable values and between positions checked for ticks; stays 1 unless
        /// the input supplies a positive interval.
        /// </summary>
        private double SelectionInterval { get; set; } = 1;

        /// <summary>
        /// When true, no tick lines are drawn, though label ticks still are.
        /// </summary>
        private bool isDisplayTickLineDisabled = false;

        public bool IsVertical = false;

        public Color TickColor { get; set; } = (Color)Core.Helpers.AppHelpers.GetResource("DisabledColorLight");
        public Color LabelTickColor { get; set; } = (Color)Core.Helpers.AppHelpers.GetResource("LabelTickColor");
        /// <summary>
        /// Offsets of the floating value label from its computed slider position; vertical layout
        /// replaces them with platform-specific values.
        /// </summary>
        private int floaterX = 0, floaterY = 16;
        private StepInput Input { get; set; }
        public double LabelTickInterval { get; set; }

        public double LargeTickInterval { get; set; }

        public double SmallTickInterval { get; set; }

        public string Value
        {
            get
            {
                return (string)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
                // For single-choice inputs the slider position is rounded and matched against
                // choice codes. For example "3.6" rounds to 4 and selects the choice whose Code
                // prints as "4"; Math.Round rounds halves to even, so "2.5" gives 2.
                if (Input?.QuestionType == FlowQuestionType.SingleChoice)
                {
                    FlowInputChoice selectedItem = null;
                    try
                    {
                        selectedItem = (BindingContext as ChoiceStepInput)?.Choices?.Where(c => c.Code.ToString() == Math.Round(double.Parse(value)).ToString()).FirstOrDefault();
                    }
                    catch
                    {
                        // A value that does not parse as a double falls back to the first choice.
                        selectedItem = (BindingContext as ChoiceStepInput)?.Choices?.FirstOrDefault();
                    }
                    var choiceInput = (BindingContext as ChoiceStepInput);
                    if (choiceInput != null) {
                        choiceInput.Value = selectedItem?.Id.ToString();
                    }
                    Input.Value = selectedItem?.Id.ToString();
                }
                else
                {
                    var stepInput = (BindingContext as StepInput);
                    if (stepInput != null) {
                        stepInput.Value = value;
                    }
                }
                // Runs on every write, so Value should only be set once the StepInput constructor
                // has assigned Input.
                Input.Validate();

            }

        }



        public string MaxLabel
        {
            get => (string)GetValue(MaxLabelProperty);
            set => SetValue(MaxLabelProperty, value);
        }
        public string MinLabel
        {
            get => (string)GetValue(MinLabelProperty);
            set => SetValue(MinLabelProperty, value);
        }

        public string MidLabel
        {
            get => (string)GetValue(MidLabelProperty);
            set => SetValue(MidLabelProperty, value);
        }

        /// <summary>
        /// Adds one tick and/or one label for each selectable value from Minimum to Maximum. Tick
        /// intervals of zero or less switch that kind off. With min 0, max 10, interval 1, large 5
        /// and small 1, ticks at 0, 5 and 10 are 40 high and the rest 20 high.
        /// </summary>
        public void AddTickMarksForSlider(Grid view, Grid viewLabels)
        {
            viewLabels.BackgroundColor = Color.Transparent;
            viewLabels.Padding = new Thickness(10, 0);
            view.BackgroundColor = Color.Transparent;
            // Provide space on the ends of the bar for end tick marks
            view.Padding = new Thickness(15, 0);
            for (double i = slider.Minimum; i <= slider.Maximum; i += SelectionInterval)
            {


                // A modulo below Double.Epsilon means the value lies exactly on a multiple of the
                // interval.
                bool hasTick = LargeTickInterval > 0 && i % LargeTickInterval < Double.Epsilon;
                bool hasSmallTick = SmallTickInterval > 0 && i % SmallTickInterval < Double.Epsilon;
                bool hasLabelTick = LabelTickInterval > 0 && i % LabelTickInterval < Double.Epsilon;

                if ((hasTick || hasSmallTick) && !isDisplayTickLineDisabled)
                {
                    var tickHeight = hasTick ? 40 : 20;

                    var tickMark = new BoxView
                    {
                        WidthRequest = 2,
                        HeightRequest = tickHeight,
                        Margin = new Thickness(0),
                        Color = this.TickColor,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                    };
                    
                    view.Children.Add(tickMark);

                    // Positions the tick in proportion to the value. With a slider 332 wide, min 0
                    // and max 10, each unit is (332 - 32) / 10 = 30, so the tick for 5 moves to x
                    // = 150.
                    tickMark.TranslateTo((i - slider.Minimum) * ((slider.Width - 32) / (slider.Maximum - slider.Minimum)), 0,100,null);
                }

                if (hasLabelTick)
                {
                    // The label is rotated opposite to the container, so it stays upright when the
                    // vertical layout turns the container by -90 degrees.
                    var labelTick = new Label
                    {
                        Text = i.ToString(),
                        Rotation = -sliderContainer.Rotation,
                        Margin = new Thickness(0),
                        TextColor = LabelTickColor,
                        BackgroundColor = Color.Transparent,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Start
                    };
                    
                    viewLabels.Children.Add(labelTick);

                    labelTick.TranslateTo((i - slider.Minimum) * ((slider.Width - 32) / (slider.Maximum - slider.Minimum)), 0,100,null);

                }

            }
        }

        public FlowFieldRange()
        {
            InitializeComponent();
        }
        public FlowFieldRange(StepInput input) : base(input)
        {
            InitializeComponent();
            Input = input;

            // Read before the limits are set: moving the slider into them writes the input.
            var restored = (Input.Value != null && double.TryParse(Input.Value, out var value)) ? value : 0;

            // A missing or unparsable Max gives 10, and a missing or unparsable Min gives 0.
            slider.Maximum = Input.Max != null && double.TryParse(Input.Max, out var max) ? max : 10;

            slider.Minimum = Input.Min != null && double.TryParse(Input.Min, out var min) ? min : 0;

            slider.Value = restored;

            // A zero or negative interval keeps the current value: 1 for selection and 0 for each
            // tick interval.
            SelectionInterval = Input.Interval >= Double.Epsilon ? Input.Interval : SelectionInterval;

            LabelTickInterval = Input.TickLabelInterval >= Double.Epsilon ? Input.TickLabelInterval : LabelTickInterval;

            LargeTickInterval = Input.TickMajorInterval >= Double.Epsilon ? Input.TickMajorInterval : LargeTickInterval;

            SmallTickInterval = Input.TickMinorInterval >= Double.Epsilon ? Input.TickMinorInterval : SmallTickInterval;

            // Divides the maximum by the interval, not the span. For example max 10 and interval
            // 0.5 give 20 steps.
            slider.Steps = (int)(slider.Maximum / SelectionInterval);

            // Replaces <br>, <br/> and <br /> tags with line breaks. MaxLabel and MinLabel must be
            // non-null here, while a null MidLabel becomes an empty string.
            MaxLabel = Regex.Replace(Input.MaxLabel, @"(<br ?/?>)", System.Environment.NewLine);
            MinLabel = Regex.Replace(Input.MinLabel, @"(<br ?/?>)", System.Environment.NewLine);
            MidLabel = Input.MidLabel == null ? "" : Regex.Replace(Input.MidLabel, @"(<br ?/?>)", System.Environment.NewLine);

            // Also turns a literal backslash followed by n into a real line break.
            if (MaxLabel.Contains("\\n"))
            {
                MaxLabel = MaxLabel.Replace("\\n", System.Environment.NewLine);
            }
            if (MinLabel.Contains("\\n"))
            {
                MinLabel = MinLabel.Replace("\\n", System.Environment.NewLine);
            }
            if (MidLabel.Contains("\\n"))
            {
                MidLabel = MidLabel.Replace("\\n", System.Environment.NewLine);
            }

            // With no positive major interval, tick lines are hidden even if a minor interval is
            // set.
            if (Input.TickMajorInterval <= 0) { 
            
                isDisplayTickLineDisabled = true;
            }


            //for numericpain
            if (Input.Code == "numericpain")
            {
                MaxLabel = "Worst possible pain";
                MinLabel = "No Pain";
                slider.Maximum = 100;
                slider.Minimum = 0;
                SelectionInterval = 1;

                LabelTickInterval = 20;
                LargeTickInterval = 20;
                SmallTickInterval = 10;
            }

            // Turns the slider upright by rotating its container by -90 degrees and the value
            // label back by 90. This branch runs last, so its tick intervals (10, 10, 1) and
            // re-enabled tick lines replace both the input's settings and the numericpain
            // settings.
            if (Input.IsVertical)
            {
                IsVertical = true;
                this.sliderHText.IsVisible = false;
                this.sliderVText.IsVisible = true;
                sliderContainer.Padding = new Thickness(20, 0);
                sliderContainer.Margin = new Thickness(0, 120, 0, 0);
                sliderContainer.Rotation = -90;
                ValueLabel.Rotation = 90;
                x_grdSlider.Padding = new Thickness(0, 60, 0, 0);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    floaterX = 115+15;
                    floaterY = 130-20;
                }
                else
                {
                    floaterX = 148;
                    floaterY = 155-10;
                }
                LabelTickInterval =10;
                LargeTickInterval = 10;
                SmallTickInterval = 1;

                isDisplayTickLineDisabled = false;

            }



            // Clears both grids before rebuilding so that resizing does not stack duplicate ticks,
            // then moves the value label to match the new width.
            slider.SizeChanged += (sender, e) =>
            {

                ticks.Children.Clear();
                tickLabels.Children.Clear();
                AddTickMarksForSlider(ticks, tickLabels);
                this.ValueLabel.TranslateTo(slider.Value * ((slider.Width - 40) / slider.Maximum) - floaterX, floaterY,100,null);

            };

            // Keeps the floating label's text and position in step with the slider, placing it at
            // value times (width - 36) / Maximum, shifted by the floater offsets.
            slider.ValueChanged += (sender, e) =>
            {
                ValueLabel.Text = slider.Value.ToString();

                this.ValueLabel.TranslateTo(slider.Value * ((slider.Width - 36) / slider.Maximum) - floaterX, floaterY, 100, null);

            };


        }
    }
}
