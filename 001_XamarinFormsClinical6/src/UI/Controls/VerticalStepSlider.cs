/*
 * A Forms Slider subclass that keeps its extra settings as bindable properties: a step count that
 * must stay above one, a flag to hide the thumb at first, and a flag to turn off default
 * accessibility text. It also has a clamping helper and places itself in an AbsoluteLayout with a
 * size that depends on the platform.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class VerticalStepSlider : Slider
    {
        public Core.ViewModels.StepInput Input { get; set; }

        public VerticalStepSlider()
        {
            base.ValueChanged += (sender, e) => ValueChanged?.Invoke(this, e);
        }

        #region StepsProperty

        /// <summary>
        /// The default is 100. validateValue rejects 1 or less, so setting Steps to 1 throws
        /// ArgumentException and the old value stays.
        /// </summary>
        public static readonly BindableProperty StepsProperty = BindableProperty.Create(nameof(Steps),
            typeof(int),
            typeof(VerticalStepSlider),
            100,
            propertyChanging: null,
            propertyChanged: null,
            validateValue: (BindableObject obj, object steps) => ((int)steps) > 1);

        public int Steps
        {
            get { return (int)GetValue(StepsProperty); }
            set { SetValue(StepsProperty, value); }
        }

        #endregion

        #region HideInitialThumbProperty

        public static readonly BindableProperty DisableDefaultAccessibilityTextProperty = BindableProperty.Create(
            nameof(DisableDefaultAccessibilityText),
            typeof(bool),
            typeof(VerticalStepSlider),
            false,
            BindingMode.OneWay);

        /// <summary>
        /// This defaults to true, while DisableDefaultAccessibilityText defaults to false.
        /// </summary>
        public static readonly BindableProperty HideInitialThumbProperty = BindableProperty.Create(
            nameof(HideInitialThumb),
            typeof(bool),
            typeof(VerticalStepSlider),
            true,
            BindingMode.OneWay);

        public bool HideInitialThumb
        {
            get { return (bool)GetValue(HideInitialThumbProperty); }
            set { SetValue(HideInitialThumbProperty, value); }
        }

        public bool DisableDefaultAccessibilityText
        {
            get { return (bool)GetValue(DisableDefaultAccessibilityTextProperty); }
            set { SetValue(DisableDefaultAccessibilityTextProperty, value); }
        }

        #endregion

        /// <summary>
        /// This event has the same name as Slider.ValueChanged, so it hides the base event when
        /// reached through a VerticalStepSlider reference; it is raised whenever the base event is.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public Action CallBackUpdateValue;

        /// <summary>
        /// Clamps the value into the range: with 0 and 100, a value of 120 gives 100 and -5 gives
        /// 0. If min exceeds max, the result is min.
        /// </summary>
        public double Coerce(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(value, max));
        }

        public void SetLayoutBounds()
        {
            // The size is absolute: 168×50 on iOS and 232×50 elsewhere. The position is
            // proportional, so 0.5 centres the slider horizontally.
            AbsoluteLayout.SetLayoutBounds(this, (Device.RuntimePlatform == "iOS" ? new Rectangle(.5d, 1.06d, 168d, 50d) : new Rectangle(.5d, 0.8d, 232d, 50d)));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }
    }
}
