/*
 * Shows a numeric range question as a vertical scale and writes the chosen whole number back to a
 * StepInput. There are two platform paths. On Android, the constructor builds density-sized
 * SkiaSharp paints, and a Skia canvas draws the scale, the labels and a boxed readout beside a
 * Skia slider. On other platforms, two stepper controls get BoxView and Label ticks in grids, plus
 * a floating number label that is rebuilt or moved when size or value changes. Both paths go
 * through the Value setter or the slider callbacks, which update the bound StepInput's Value and
 * IsFilled and then call Validate.
 */
#region Using

using Clinical6SDK.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Clinical6SDK.Models;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;

#endregion

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldRangeV : FlowFieldGroup
    {
        /// <summary>
        /// Read by AddTickMarksForSlider to decide whether BoxView ticks are built. The constructor
        /// sets it true when TickMajorInterval is zero or negative, and
        /// AddTickMarksForSliderSkiaDraw sets it back to false every time it runs.
        /// </summary>
        private bool isDisplayTickLineDisabled = false;


        #region Range Variables
        /// <summary>
        /// Hides the base group's property of the same name, so bindings on this control hit this
        /// two-way string property and not the inherited one.
        /// </summary>
        public new static readonly BindableProperty ValueProperty =
    BindableProperty.Create(nameof(Value), typeof(string), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.TwoWay);

        public new static readonly BindableProperty MaxLabelProperty =
         BindableProperty.Create(nameof(MaxLabel), typeof(string), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);

        public new static readonly BindableProperty MinLabelProperty =
            BindableProperty.Create(nameof(MinLabel), typeof(string), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);

        public new static readonly BindableProperty MidLabelProperty =
           BindableProperty.Create(nameof(MidLabel), typeof(string), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);

        public new static readonly BindableProperty ScaleSizeProperty =
          BindableProperty.Create(nameof(ScaleSize), typeof(GridLength), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);

        public new static readonly BindableProperty ScaleMarginProperty =
         BindableProperty.Create(nameof(ScaleMargin), typeof(Thickness), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);

        public new static readonly BindableProperty MarginLabelProperty =
    BindableProperty.Create(nameof(MarginLabel), typeof(Thickness), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Unlike the properties above, this one does not hide a base member. Its getter ignores
        /// the stored value (see MarginSkiaSlider).
        /// </summary>
        public static readonly BindableProperty MarginSkiaSliderProperty =
    BindableProperty.Create(nameof(MarginSkiaSlider), typeof(Thickness), typeof(FlowFieldRangeV), defaultBindingMode: BindingMode.OneWay);


        /// <summary>
        /// The StepInput passed to the second constructor. The Value setter, the slider handlers
        /// and the Skia callback read and validate it; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private StepInput Input { get; set; }

        public double LabelTickInterval { get; set; }

        public double LargeTickInterval { get; set; }

        /// <summary>
        /// Step between scale positions. It starts at 1 and is replaced only by a positive
        /// Input.Interval. It drives both tick loops and the stepper Steps count.
        /// </summary>
        private double SelectionInterval { get; set; } = 1;

        public double SmallTickInterval { get; set; }

        /// <summary>
        /// The getter always returns a whole number as text; for example "7.6" gives "8". The
        /// setter routes the new value to the choice list, the bound input or AndroidValue,
        /// depending on question type and platform.
        /// </summary>
        public new string Value
        {
            get
            {
                string text = (string)GetValue(ValueProperty);
                // A value that was never set stays null and is not turned into "0".
                if (text == null)
                {
                    return null;
                }

                // TryParse leaves value at 0 on failure, so any non-numeric text reads back as
                // "0". Math.Round uses banker's rounding, so "2.5" reads back as "2".
                Double.TryParse(text, out double value);
                return ((int)Math.Round(value)).ToString();
            }
            set
            {
                // The raw text is stored first; the rounding above happens only on read.
                SetValue(ValueProperty, value);
                // For single-choice questions the number is used to pick a choice, and the choice
                // Id, not the number, is written to the input.
                if (Input?.QuestionType is FlowQuestionType.SingleChoice)
                {
                    FlowInputChoice choice;
                    try
                    {
                        // Matches a choice whose Code, as text, equals the rounded number; for
                        // example "3.4" selects the choice with Code 3. If nothing matches, choice
                        // is null and a null Id is written below.
                        choice = (BindingContext as ChoiceStepInput)?.Choices?.Where(c => c.Code.ToString() == Math.Round(double.Parse(value)).ToString()).FirstOrDefault();
                    }
                    catch
                    {
                        // double.Parse throws on null or non-numeric text, and that falls back to
                        // the first choice in the list.
                        choice = (BindingContext as ChoiceStepInput)?.Choices?.FirstOrDefault();
                    }

                    if (BindingContext is ChoiceStepInput fillInput) fillInput.Value = choice?.Id.ToString();
                    Input.Value = choice?.Id.ToString();
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS the raw, unrounded text goes straight to the bound input; the
                    // rounding happens in the block below.
                    if (BindingContext is StepInput fillInput) fillInput.Value = value;
                }
                else
                {
                    // On other platforms the value is parked in AndroidValue, and the slider
                    // handlers copy it into the input after this setter returns.
                    if (BindingContext is StepInput fillInput) fillInput.IsFilled = true;

                    AndroidValue = value;
                }
                // This runs after the branches above, so on iOS even a choice Id written to
                // Input.Value passes through double.Parse here.
                if (Device.RuntimePlatform == Device.iOS)
                {

                    // Rewrites the input as a whole number before validation; for example "4.5"
                    // becomes "4" by banker's rounding.
                    if (Input.Value != null) Input.Value = (((int)Math.Round(double.Parse(Input.Value)))).ToString();
                    Input.Validate();
                }

            }
        }

        /// <summary>
        /// Public field with no reader shown in this class.
        /// </summary>
        public bool IsVertical = true;

        public new string MaxLabel
        {
            get { return (string)GetValue(MaxLabelProperty); }
            set { SetValue(MaxLabelProperty, value); }
        }

        public new string MinLabel
        {
            get { return (string)GetValue(MinLabelProperty); }
            set { SetValue(MinLabelProperty, value); }
        }
        public new string MidLabel
        {
            get { return (string)GetValue(MidLabelProperty); }
            set { SetValue(MidLabelProperty, value); }
        }
        public new GridLength ScaleSize
        {
            get { return (GridLength)GetValue(ScaleSizeProperty); }
            set { SetValue(ScaleSizeProperty, value); }
        }
        public new Thickness ScaleMargin
        {
            get { return (Thickness)GetValue(ScaleMarginProperty); }
            set { SetValue(ScaleMarginProperty, value); }
        }
        /// <summary>
        /// The getter never reads MarginLabelProperty and always computes a margin from platform
        /// and device model. The setter's stored value therefore has no effect on what the getter
        /// returns.
        /// </summary>
        public Thickness MarginLabel
        {
            get
            {
                // Default used on iOS models that match neither check below.
                Thickness returnMargin = new Thickness(20, 3.5, 0, 5);

                if (Device.RuntimePlatform == Device.iOS)
                {
                    var model = DeviceInfo.Model;
                    // The two model checks are independent. A model string that contains both
                    // substrings ends with the later, "iPhone10", margin.
                    if (model.IndexOf("iPhone12") >= 0)
                    {
                        returnMargin = new Thickness(-20, 4.5, 0, 5);
                    }
                    if (model.IndexOf("iPhone10") >= 0)
                    {
                        returnMargin = new Thickness(-10, 4.5, 0, 5);
                    }
                }
                else
                {
                    // Every non-iOS platform gets this margin, so on Android the left inset is
                    // negative.
                    returnMargin = new Thickness(-40, 6.5, 0, 10);
                }

                return returnMargin;
            }
            set { SetValue(MarginLabelProperty, value); }
        }
        public Thickness MarginSkiaSlider
        {
            // Gives zero until the canvas exists. After that the vertical margin is one fifth of
            // the canvas width; for example, a width of 300 gives Thickness(0, 60).
            get => this.x_skCanvas == null ? new Thickness(0) : new Thickness(0, 0.2 * this.x_skCanvas.Width);
            set { SetValue(MarginSkiaSliderProperty, value); }
        }
        /// <summary>
        /// Holds the latest Value set on non-iOS platforms. OnSliderValueChanged and the Skia
        /// slider callback copy it into the input, so it must be set before they read it.
        /// </summary>
        public string AndroidValue = string.Empty;

        /// <summary>
        /// Chooses the smaller stepper layout in the constructor: true on iOS when the model
        /// contains "iPhone10", and true on every Android device.
        /// </summary>
        public bool IsSmall
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var model = DeviceInfo.Model;
                    if (model.IndexOf("iPhone10") >= 0)
                    {
                        return true;
                    }
                }
                if (Device.RuntimePlatform == Device.Android)
                {
                    return true;
                }
                return false;
            }

        }
        #endregion
        /// <summary>
        /// Resolved from app resources when the instance is created, and used for minor BoxView
        /// ticks and the full-height track line.
        /// </summary>
        public Color TickColor { get; set; } = (Color)AppHelpers.GetResource("DisabledColorLight");
        public Color LabelTickColor { get; set; } = (Color)AppHelpers.GetResource("LabelTickColor");

        #region SkiaSharp Paint

        /// <summary>
        /// Paint for the numbers next to Skia ticks. Its TextSize stays at the SkiaSharp default
        /// unless the Android constructor path sets one for the device's density.
        /// </summary>
        SKPaint TickPaintText = new SKPaint
        {
            Color = Color.FromHex("#979797").ToSKColor(),
            IsAntialias = true,
            Style = SKPaintStyle.Fill,

        };
        #endregion
        #region Skia Surface Changed
        /// <summary>
        /// When true, the paint handler recomputes every layout field below before drawing.
        /// </summary>
        bool _initialDraw = true;
        private double _density;
        private double _sliderValue;
        private SKSize _skCanvasSize;
        private SKSize _skOutputBoxSize;
        private SKPoint _skCanvasCenter;
        private SKPoint _skOutputBoxCenter;
        private SKPoint _skOutputBoxCenterText;
        private SKPoint _skOutputBoxLabelCenter;
        private SKPoint _skCanvasMaxTextCenter;
        private SKPoint _skCanvasMinTextCenter;
        private SKRect _skOutputBox;
        private SKRect _skOutputBoxIn;
        /// <summary>
        /// Per-density pixel adjustments chosen in the Android constructor branch. They shift the
        /// output box and its text horizontally and set the box width, and they stay 0 when density
        /// is below 1.
        /// </summary>
        private float _densityOffset;
        private float _densityOffsetText;

        private float _densityWidth;

        #region
        /// <summary>
        /// Offsets of the floating number label on the stepper path. The constructor lowers
        /// floaterY by 46 and raises floaterScaleFudgeY by 0.03 on iOS.
        /// </summary>
        int floaterX = 0;
        int floaterY = 94;
        double floaterScaleFudgeX = 1;
        double floaterScaleFudgeY = 1.11;

        /// <summary>
        /// These paints are created only in the Android constructor branch, so the Skia paint
        /// handler depends on that branch having run.
        /// </summary>
        private SKPaint SliderSelectedPaint { get; set; }
        private SKPaint SliderSelectedPaintRed { get; set; }
        private SKPaint SliderSelectedPaintWhite { get; set; }
        private SKPaint SliderSelectedPaintGray { get; set; }
        private SKPaint SliderSelectedPaintBlack { get; set; }
        private SKPaint SliderSelectedPaintBlackBig { get; set; }
        #endregion

        /// <summary>
        /// Method to handle Skia Slider User Input
        /// </summary>
        private void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            // The stored value is only kept here; the canvas reads the slider's own Value when it
            // redraws.
            _sliderValue = args.NewValue;
            x_skCanvas.InvalidateSurface();

            // Must run before the lines below, because on non-iOS platforms the setter is what
            // fills AndroidValue.
            Value = _sliderValue.ToString();
            if (BindingContext is StepInput fillInput)
            {
                fillInput.IsFilled = true;
                // The bound input gets the raw slider text from AndroidValue, not the rounded text
                // from the Value getter.
                fillInput.Value = AndroidValue;
            }
            Input.Value = AndroidValue;
            Input.Validate();

        }

        /// <summary>
        /// Draws the Skia slider scale, labels and the selected value box
        /// </summary>
        private void Handle_Slider_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            // Sizes are in canvas pixels, not device-independent units.
            SKCanvas canvas = e.Surface.Canvas;

            // Layout example at density 3 (_densityWidth 240, offset 0) on a 1080x1200 canvas:
            // center (540,600), box from (180,665) to (420,815), inner box inset 4 to
            // (184,669,416,811), box center (300,740), heading lines at Y 440, 520 and 600,
            // readout at Y 760.
            if (_initialDraw)
            {
                canvas.Clear();
                _skCanvasSize = x_skCanvas.CanvasSize;
                _skCanvasCenter.X = _skCanvasSize.Width / 2;
                _skCanvasCenter.Y = _skCanvasSize.Height / 2;

                // Low-density screens (1 or below) pull the max text up by 20 and push the min
                // text down by 20.
                float textOffset = _density <= 1 ? 20 : 0;
                _skCanvasMaxTextCenter.X = _skCanvasCenter.X;
                _skCanvasMaxTextCenter.Y = 70 - textOffset;
                _skCanvasMinTextCenter.X = _skCanvasCenter.X;
                _skCanvasMinTextCenter.Y = _skCanvasSize.Height - 40 + textOffset;

                _skOutputBoxSize.Width = _densityWidth;
                _skOutputBoxSize.Height = 150;

                // Fixed pixel nudges that place the box left of center and below it. boxShrink
                // lowers the top by nothing but raises it by 60 on low density, and cuts 60 off
                // the height, so 150 becomes 90.
                int boxOffsetX = -120;
                int boxOffsetY = 140;
                int boxShrink = _density <= 1 ? 60 : 0;
                _skOutputBox.Left = _skCanvasCenter.X - _skOutputBoxSize.Width + boxOffsetX + _densityOffset;
                _skOutputBox.Top = _skCanvasCenter.Y - (_skOutputBoxSize.Height / 2) + boxOffsetY - boxShrink;
                _skOutputBox.Right = _skOutputBox.Left + _skOutputBoxSize.Width;
                _skOutputBox.Bottom = _skOutputBox.Top + _skOutputBoxSize.Height - boxShrink;

                // The inner rectangle is drawn white over the black outer one, which leaves a 4
                // pixel black border.
                int borderWidth = 4;
                _skOutputBoxIn.Left = _skOutputBox.Left + borderWidth;
                _skOutputBoxIn.Top = _skOutputBox.Top + borderWidth;
                _skOutputBoxIn.Right = _skOutputBox.Right - borderWidth;
                _skOutputBoxIn.Bottom = _skOutputBox.Bottom - borderWidth;

                // _densityOffset is added here a second time, after already shifting
                // _skOutputBox.Left, so the text centers move twice as far as the box.
                _skOutputBoxCenter.X = _skOutputBox.MidX + _densityOffset;
                _skOutputBoxCenter.Y = _skOutputBox.MidY;
                _skOutputBoxLabelCenter.X = _skOutputBoxCenter.X - _densityOffsetText;
                // The three heading lines start 300 pixels above the box center and are spread by
                // the per-density offsets below.
                _skOutputBoxLabelCenter.Y = _skOutputBoxCenter.Y - 300;
                _skOutputBoxCenterText.X = _skOutputBoxCenter.X - _densityOffsetText;
                _skOutputBoxCenterText.Y = _skOutputBoxCenter.Y + 20;

                // scale.X is the base tick width in pixels. scale.Y is the scale's length: the
                // slider's Width less 30 units of padding, times density to get pixels. For
                // example, (330 - 30) * 3 gives 900.
                double sliderPadding = 30;
                SKPoint scale = new SKPoint();
                scale.X = 70;
                scale.Y = (float)(_density * (x_skSlider.Width - sliderPadding));
                AddTickMarksForSliderSkiaDraw(canvas, _skCanvasCenter, scale);
            }

            canvas.DrawText(MaxLabel, _skCanvasMaxTextCenter, SliderSelectedPaintGray);

            // On density 1 or below the heading lines shift down 130 and keep 40 pixels apart.
            // Otherwise they start at 0 and are 80 apart.
            float line1Offset = _density <= 1 ? 130 : 0;
            float line2Offset = _density <= 1 ? 170 : 80;
            float line3Offset = _density <= 1 ? 210 : 160;
            canvas.DrawText(AppHelpers.Localized("VerticalSliderYour"), _skOutputBoxLabelCenter.X, _skOutputBoxLabelCenter.Y + line1Offset, SliderSelectedPaintBlackBig);
            canvas.DrawText(AppHelpers.Localized("VerticalSliderHealth"), _skOutputBoxLabelCenter.X, _skOutputBoxLabelCenter.Y + line2Offset, SliderSelectedPaintBlackBig);
            canvas.DrawText(AppHelpers.Localized("VerticalSliderToday"), _skOutputBoxLabelCenter.X, _skOutputBoxLabelCenter.Y + line3Offset, SliderSelectedPaintBlackBig);

            canvas.DrawRect(_skOutputBox, SliderSelectedPaintBlack);
            canvas.DrawRect(_skOutputBoxIn, SliderSelectedPaintWhite);

            // The readout casts, which drops the fraction: a slider value of 7.9 shows "7".
            int sliderValue = (int)x_skSlider.Value;
            string sliderText = sliderValue.ToString();
            canvas.DrawText(sliderText, _skOutputBoxCenterText, SliderSelectedPaintBlackBig);

            canvas.DrawText(MinLabel, _skCanvasMinTextCenter, SliderSelectedPaintGray);
        }
        #endregion
        /// <summary>
        /// Draws Skia tick lines and numbers along a vertical axis centered on center.X and scale.Y
        /// long. It is called from the paint handler's layout block.
        /// </summary>
        public void AddTickMarksForSliderSkiaDraw(SKCanvas canvas, SKPoint center, SKPoint scale)
        {

            // These assignments replace whatever the constructor took from Input. The Skia scale
            // therefore always uses major 10, minor 1 and labels every 10, and it re-enables tick
            // lines for later callers.
            LargeTickInterval = 10;
            SmallTickInterval = 1;
            LabelTickInterval = 10;
            isDisplayTickLineDisabled = false;
            double min = this.x_skSlider.Minimum;
            double max = this.x_skSlider.Maximum;

            SKPoint offsetPoints1;

            offsetPoints1 = new SKPoint();
            offsetPoints1.X = center.X;
            // The reference point is the bottom end of the scale: half its length below the canvas
            // center.
            offsetPoints1.Y = center.Y + (scale.Y / 2);

            // Steps by SelectionInterval, so a value is drawn only if it lies on that step,
            // starting from the slider minimum.
            for (double ivalue = min; ivalue <= max; ivalue += SelectionInterval)
            {
                // A value counts as on an interval only when the remainder is below
                // double.Epsilon, so only exact multiples qualify.
                bool largeTick = LargeTickInterval > 0 && ivalue % LargeTickInterval < double.Epsilon;
                bool smallTick = SmallTickInterval > 0 && ivalue % SmallTickInterval < double.Epsilon;
                bool labelTick = LabelTickInterval > 0 && ivalue % LabelTickInterval < double.Epsilon;

                if ((largeTick || smallTick) && !isDisplayTickLineDisabled)
                {
                    // Large ticks take precedence, since every multiple of 10 is also a multiple
                    // of 1. Large ticks are 1.0 long and 4 wide; small ones are 0.4 long and 3
                    // wide.
                    float tickLength = 0.2f;
                    float PaintWidth = 2;
                    if (largeTick)
                    {
                        tickLength = 1f;
                    }
                    else if (smallTick)
                    {
                        tickLength = 0.4f;
                    }

                    if (largeTick)
                    {
                        PaintWidth = 4f;
                    }
                    else if (smallTick)
                    {
                        PaintWidth = 3f;
                    }

                    // Half the length goes on each side of the axis. At scale.X 70, a large tick
                    // spans 35 pixels either side and a small tick 14.
                    float tickSize = tickLength / 2;

                    SKPaint tickPaint = new SKPaint
                    {
                        Color = Color.FromHex("#979797").ToSKColor(),
                        IsAntialias = true,
                        Style = SKPaintStyle.Fill,
                        StrokeWidth = PaintWidth,

                    };

                    // The position is inverted: the minimum (fraction 0) lands at the top of the
                    // scale and the maximum at the bottom. With min 0, max 100, a scale length of
                    // 900 and a bottom of 1050, value 30 is drawn at Y 420.
                    float sliderHeight = 1f - (float)((ivalue - min) / (max - min));

                    float startx = offsetPoints1.X - (scale.X * tickSize);
                    float starty = offsetPoints1.Y - (scale.Y * sliderHeight);
                    float endx = offsetPoints1.X + (scale.X * tickSize);
                    float endy = starty;

                    canvas.DrawLine(startx, starty, endx, endy, tickPaint);
                }

                if (labelTick)
                {
                    // This moves each number down by 2% of the scale length from its computed
                    // point.
                    float lblOffset = -0.02f;

                    float lblY = (float)((ivalue - min) / (max - min));
                    // Numbers sit to the right of the axis, at 1.2 times scale.X (84 pixels when
                    // scale.X is 70).
                    float txt1X = offsetPoints1.X + (scale.X * 1.2f);
                    float txt1Y = offsetPoints1.Y - (scale.Y * (lblY + lblOffset));

                    canvas.DrawText(ivalue.ToString(), txt1X, txt1Y, TickPaintText);
                }
            }
        }

        /// <summary>
        /// Builds BoxView ticks and Label numbers for the stepper path and animates each one into
        /// place inside the ticks grid. The caller clears the grids first, because each call adds
        /// new children.
        /// </summary>
        public void AddTickMarksForSlider(Grid ticks, Grid tickLabels, Grid GridTicks)
        {
            for (double iValue = x_stpVert.Minimum; iValue <= x_stpVert.Maximum; iValue += SelectionInterval)
            {
                bool isLargeTick = (LargeTickInterval > 0 ? iValue % LargeTickInterval < double.Epsilon : false);
                bool isSmallTick = (SmallTickInterval > 0 ? iValue % SmallTickInterval < double.Epsilon : false);
                bool isLabelTick = LabelTickInterval > 0 && iValue % LabelTickInterval < double.Epsilon;
                isLabelTick = false;
                // BoxView ticks are built only when this flag is set, which the constructor does
                // when TickMajorInterval is 0 or below.
                if (isDisplayTickLineDisabled)
                {
                    BoxView tickLine;
                    int tickWidth = 12;
                    int tickHeight = 1;
                    var tickColor = TickColor;

                    // The tens from 0 to 100 are fixed as major marks: 2 tall, 22 wide, gray and
                    // labeled. All other values get a 12x1 tick in TickColor.
                    if (iValue == 0 || iValue == 10 || iValue == 20 || iValue == 30 || iValue == 40 || iValue == 50 || iValue == 60 || iValue == 70 || iValue == 80 || iValue == 90 || iValue == 100)
                    {
                        tickHeight = 2;
                        tickWidth += 10;
                        isLabelTick = true;
                        tickColor = Color.FromHex("#979797");
                    }

                    tickLine = new BoxView
                    {
                        HeightRequest = tickHeight,
                        WidthRequest = tickWidth,
                        Margin = new Thickness(0),
                        Color = tickColor,
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.Center,
                    };

                    // At 100 the tick is nudged up 2. A 4 wide line as tall as the grid is added
                    // before it, as the track.
                    if (iValue == 100)
                    {
                        tickLine.Margin = new Thickness(0, -2, 0, 0);


                        BoxView tickLine2;
                        tickLine2 = new BoxView
                        {
                            HeightRequest = GridTicks.Height,
                            WidthRequest = 4,
                            Margin = new Thickness(0),
                            Color = TickColor,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalOptions = LayoutOptions.Center,
                        };
                        ticks.Children.Add(tickLine2);
                        tickLine2.TranslateTo(0, 0, 250);
                    }

                    ticks.Children.Add(tickLine);

                    // Values map from the grid's bottom to its top. With a height of 300 and a
                    // maximum of 100, value 30 moves to Y 210, 0 to 300 and 100 to 0, over 100 ms.
                    tickLine.TranslateTo(0, (-iValue * (GridTicks.Height / x_stpVert.Maximum)) + GridTicks.Height, 100);

                }
                if (isLabelTick)
                {
                    Label lblTicks;
                    lblTicks = new Label
                    {
                        Text = iValue.ToString()
                    };
                    lblTicks.Margin = new Thickness(24, -4, 10, 0);
                    lblTicks.TextColor = LabelTickColor;
                    lblTicks.BackgroundColor = Color.Transparent;
                    lblTicks.VerticalTextAlignment = TextAlignment.Center;
                    lblTicks.VerticalOptions = LayoutOptions.Start;
                    lblTicks.HorizontalOptions = LayoutOptions.End;
                    lblTicks.HorizontalTextAlignment = TextAlignment.End;

                    // The "100" label gets a slightly larger left and top offset than the other
                    // labels.
                    if (lblTicks.Text == "100")
                    {
                        lblTicks.Margin = new Thickness(26, -6, 10, 0);
                    }

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        lblTicks.FontSize = 8;
                    }
                    ticks.Children.Add(lblTicks);
                    lblTicks.TranslateTo(0, (-iValue * (GridTicks.Height / x_stpVert.Maximum)) + GridTicks.Height, 100);
                }
            }
        }
        /// <summary>
        /// Builds only the XAML tree. Input stays null, so the Value setter's iOS branch and the
        /// slider handlers need the StepInput constructor.
        /// </summary>
        public FlowFieldRangeV()
        {
            InitializeComponent();
        }
        /// <summary>
        /// With Steps
        /// </summary>
        /// <param name="input"></param>
        public FlowFieldRangeV(StepInput input)
            : base(input)
        {
            // Input and the stored Value are set before InitializeComponent. double.Parse throws
            // on non-numeric text, so Input.Value must be a number if it is not null.
            Input = input;
            double defaultValue = 0;

            if (Input.Value != null)
            {
                SetValue(ValueProperty, Input.Value);
                defaultValue = double.Parse(Input.Value);
            }

            InitializeComponent();

            double value;
            // Input.Max is used when it parses; otherwise both steppers top out at 10.
            x_stpVert.Maximum = (Input.Max != null && Double.TryParse(Input.Max, out value)) ? value : 10;
            x_stpVertSmall.Maximum = (Input.Max != null && Double.TryParse(Input.Max, out value)) ? value : 10;

            // For a filled input the minimum becomes -1 and the thumb is shown. Input.Min replaces
            // that minimum further down.
            if (input.IsFilled)
            {
                x_stpVert.Minimum = -1;
                x_stpVertSmall.Minimum = -1;
                x_stpVert.HideInitialThumb = false;
                x_stpVertSmall.HideInitialThumb = false;
                Input.Value = Math.Round(double.Parse(Input.Value)).ToString();
            }
            // Only positive values move the steppers here. Convert.ToInt32 rounds to the nearest
            // even number on a tie, so 6.5 is stored as "6".
            if (defaultValue > 0)
            {
                Input.Value = (Convert.ToInt32(defaultValue)).ToString();
                SetValue(ValueProperty, Input.Value);

                x_stpVert.Value = defaultValue;
                x_stpVertSmall.Value = defaultValue;
            }
            // On iOS the floater starts 46 higher (94 becomes 48) and its fudge factor grows from
            // 1.11 to 1.14.
            if (Device.RuntimePlatform == Device.iOS)
            {
                floaterY -= 46;
                floaterScaleFudgeY += 0.03;
                x_stpVert.SetLayoutBounds();
            }

            x_stpVert.Input = Input;
            x_stpVertSmall.Input = Input;
            x_skSlider.Input = Input;
            // Re-reads Input.Value, which may have been rounded above, so the steppers end on the
            // whole-number value. The else branch always gives 0, since Input.Value is null there.
            if (Input.Value != null)
            {
                defaultValue = double.Parse(Input.Value);
                x_stpVert.Value = defaultValue;
                x_stpVertSmall.Value = defaultValue;

            }
            else
            {

                x_stpVert.Value = (Input.Value != null && Double.TryParse(Input.Value, out value)) ? value : 0;
                x_stpVertSmall.Value = (Input.Value != null && Double.TryParse(Input.Value, out value)) ? value : 0;
            }
            // The minimum is set after the values, and falls back to 0 when Input.Min is missing
            // or does not parse.
            x_stpVert.Minimum = (Input.Min != null && Double.TryParse(Input.Min, out value)) ? value : 0;

            x_stpVertSmall.Minimum = (Input.Min != null && Double.TryParse(Input.Min, out value)) ? value : 0;

            // The Skia slider mirrors the small stepper's final range and value.
            x_skSlider.Maximum = x_stpVertSmall.Maximum;
            x_skSlider.Minimum = x_stpVertSmall.Minimum;
            x_skSlider.Value = x_stpVertSmall.Value;

            // Each interval is replaced only by a positive Input setting; zero or negative values
            // keep the defaults.
            SelectionInterval = Input.Interval >= double.Epsilon ? Input.Interval : SelectionInterval;
            LabelTickInterval = Input.TickLabelInterval >= double.Epsilon ? Input.TickLabelInterval : LabelTickInterval;
            LargeTickInterval = Input.TickMajorInterval >= double.Epsilon ? Input.TickMajorInterval : LargeTickInterval;
            SmallTickInterval = Input.TickMinorInterval >= double.Epsilon ? Input.TickMinorInterval : SmallTickInterval;

            // Both steppers take their step count from x_stpVert's maximum, cut to a whole number;
            // for example 100 / 5 gives 20, and 10 / 3 gives 3.
            x_stpVert.Steps = (int)(x_stpVert.Maximum / SelectionInterval);
            x_stpVertSmall.Steps = (int)(x_stpVert.Maximum / SelectionInterval);

            // A null label becomes "". The HTML breaks "<br>", "<br/>", "<br >" and "<br />"
            // become real newlines.
            MaxLabel = Input.MaxLabel == null ? "" : Regex.Replace(Input.MaxLabel, @"(<br ?/?>)", Environment.NewLine);
            MinLabel = Input.MinLabel == null ? "" : Regex.Replace(Input.MinLabel, @"(<br ?/?>)", Environment.NewLine);
            MidLabel = Input.MidLabel == null ? "" : Regex.Replace(Input.MidLabel, @"(<br ?/?>)", Environment.NewLine);

            // Turns the two-character text backslash-n into a real newline as well.
            if (MaxLabel.Contains(@"\n"))
            {
                MaxLabel = MaxLabel.Replace(@"\n", System.Environment.NewLine);
            }
            if (MinLabel.Contains(@"\n"))
            {
                MinLabel = MinLabel.Replace(@"\n", System.Environment.NewLine);
            }
            if (MidLabel.Contains(@"\n"))
            {
                MidLabel = MidLabel.Replace(@"\n", System.Environment.NewLine);
            }
            if (Input.TickMajorInterval <= 0) isDisplayTickLineDisabled = true;
            if (Device.RuntimePlatform == Device.Android)
            {
                // Xamarin.Essentials density (pixels per device-independent unit) picks the size
                // bucket below and scales the Skia scale length.
                _density = DeviceDisplay.MainDisplayInfo.Density;
                SliderSelectedPaint = new SKPaint
                {
                    Color = Color.FromHex("#6844bf").ToSKColor(),
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 10
                };
                SliderSelectedPaintRed = new SKPaint
                {
                    Color = Color.FromHex("#ff0000").ToSKColor(),
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2
                };
                SliderSelectedPaintWhite = new SKPaint
                {
                    Color = Color.FromHex("#ffffff").ToSKColor(),
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2
                };
                SliderSelectedPaintBlack = new SKPaint
                {
                    Color = Color.FromHex("#000000").ToSKColor(),
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2,
                    TextAlign = SKTextAlign.Center,
                };
                SliderSelectedPaintGray = new SKPaint
                {
                    Color = Color.FromHex("#979797").ToSKColor(),
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2,
                    TextAlign = SKTextAlign.Center,
                };
                SliderSelectedPaintBlackBig = new SKPaint
                {
                    Color = Color.FromHex("#000000").ToSKColor(),
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 2,
                    TextAlign = SKTextAlign.Center,
                };
                // Buckets are checked from high to low. A density below 1 matches none, so text
                // sizes keep their defaults and the width and offsets stay 0.
                if (_density >= 3)
                {
                    SliderSelectedPaintBlack.TextSize = 60;
                    SliderSelectedPaintGray.TextSize = 60;
                    SliderSelectedPaintBlackBig.TextSize = 70;
                    TickPaintText.TextSize = 46;
                    _densityOffset = 0;
                    _densityOffsetText = 0;
                    _densityWidth = 240;
                    // The double converts to an absolute GridLength, so the scale row gets a fixed
                    // size per bucket.
                    ScaleSize = 400;
                    ScaleMargin = new Thickness(-40, 10, 0, 0);

                }
                else if (_density >= 1.5)
                {
                    SliderSelectedPaintBlack.TextSize = 22;
                    SliderSelectedPaintGray.TextSize = 22;
                    SliderSelectedPaintBlackBig.TextSize = 26;
                    TickPaintText.TextSize = 20;
                    _densityOffset = 40;
                    _densityOffsetText = 42;
                    _densityWidth = 160;
                    ScaleSize = 360;
                    ScaleMargin = new Thickness(-26, 40, 0, 0);
                }
                else if (_density >= 1)
                {
                    SliderSelectedPaintBlack.TextSize = 18;
                    SliderSelectedPaintGray.TextSize = 18;
                    SliderSelectedPaintBlackBig.TextSize = 22;
                    TickPaintText.TextSize = 18;
                    _densityOffset = 54;
                    _densityOffsetText = 50;
                    _densityWidth = 120;
                    ScaleSize = 500;
                    ScaleMargin = new Thickness(-22, 40, 0, 0);
                }
                // Runs when the Skia slider reports an update. It redraws the canvas and pushes
                // AndroidValue into the bound input and Input before validating.
                x_skSlider.CallBackUpdateValue += (() =>
                {
                    x_skCanvas.InvalidateSurface();

                    if (BindingContext is StepInput fillInput)
                    {
                        fillInput.IsFilled = true;
                        fillInput.Value = AndroidValue;
                    }
                    Input.Value = AndroidValue;
                    Input.Validate();
                });
            }
            else
            {
                // Ticks are rebuilt on every size change, since their positions come from the
                // grid's current height.
                x_stpVert.SizeChanged += (sender, e) =>
                {
                    x_grdTicks.Children.Clear();
                    this.x_grdTickLabels.Children.Clear();

                    AddTickMarksForSlider(x_grdTicks, x_grdTickLabels, x_grdTicks);

                    // Floater Y is Maximum - fudgeY*(Width - Height)*(Value/Maximum) + floaterY.
                    // With max 100, width 400, height 40, value 50 and fudge 1.11, that gives 100
                    // - 199.8 + 94 = -5.8.
                    x_accNumber.TranslateTo(floaterX, (x_stpVert.Maximum - (floaterScaleFudgeY * (x_stpVert.Width - x_stpVert.Height)) * (x_stpVert.Value / x_stpVert.Maximum)) + floaterY, 100);
                };

                x_stpVert.ValueChanged += (sender, e) =>
                {
                    x_accNumber.Text = x_stpVert.Value.ToString();
                    x_accNumber.TranslateTo(floaterX, (x_stpVert.Maximum - (floaterScaleFudgeY * (x_stpVert.Width - x_stpVert.Height)) * (x_stpVert.Value / x_stpVert.Maximum)) + floaterY, 100);
                };

                // The small stepper rebuilds its own grids but places the floater from x_stpVert's
                // size and value.
                x_stpVertSmall.SizeChanged += (sender, e) =>
                {
                    x_grdTicksSmaller.Children.Clear();
                    this.x_grdTickLabelsSmaller.Children.Clear();

                    AddTickMarksForSlider(x_grdTicksSmaller, x_grdTickLabelsSmaller, x_grdTicksSmaller);

                    x_accNumber.TranslateTo(floaterX, (x_stpVert.Maximum - (floaterScaleFudgeY * (x_stpVert.Width - x_stpVert.Height)) * (x_stpVert.Value / x_stpVert.Maximum)) + floaterY, 100);
                };

                x_stpVertSmall.ValueChanged += (sender, e) =>
                {
                    x_accNumber.Text = x_stpVert.Value.ToString();
                    x_accNumber.TranslateTo(floaterX, (x_stpVert.Maximum - (floaterScaleFudgeY * (x_stpVert.Width - x_stpVert.Height)) * (x_stpVert.Value / x_stpVert.Maximum)) + floaterY, 100);
                };

                // Only one layout is made visible, and it gets the platform-specific MarginLabel.
                if (IsSmall)
                {
                    x_grdTicksSmaller.Margin = MarginLabel;
                    BoxMainSmall.IsVisible = true;
                }
                else
                {
                    x_grdTicks.Margin = MarginLabel;
                    BoxMain.IsVisible = true;
                }
            }
        }
    }
}
