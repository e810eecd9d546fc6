/*
 * A date field for a guided step that starts as a tap-to-enter prompt and, once a date exists,
 * shows a date picker whose range comes from the step input's validation details. The input
 * constructor resolves the display format, the prompt text and the HasDate state. It then turns
 * the Max and Min validation entries into dates through applyDateDelta and shows either the stored
 * date or the prompt. Tapping the prompt and setting Date both write the date into the StepInput
 * as a string and run its Validate. Input is assigned only by the StepInput constructor, and both
 * paths call Validate on it.
 */
using System;
using System.Linq;
using Clinical6SDK;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Xaml;
namespace Xamarin.Forms.Clinical6.UI.Controls;


public partial class FlowFieldDatePicker : FlowFieldGroup
{
	/// <summary>
	/// Defaults are computed once, when the class is initialized, so Today here and the one-year
	/// MaxDate default are fixed at that moment.
	/// </summary>
	public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(FlowFieldDatePicker), DateTime.Today, BindingMode.TwoWay);

	public static readonly BindableProperty MaxDateProperty = BindableProperty.Create("MaxDate", typeof(DateTime), typeof(FlowFieldDatePicker), DateTime.Today.AddYears(1), BindingMode.TwoWay);

	public static readonly BindableProperty MinDateProperty = BindableProperty.Create("MinDate", typeof(DateTime), typeof(FlowFieldDatePicker), default(DateTime), BindingMode.TwoWay);

	public static readonly BindableProperty HasDateProperty = BindableProperty.Create("HasDate", typeof(bool), typeof(FlowFieldDatePicker), false, BindingMode.TwoWay);
	public static readonly BindableProperty FormatProperty = BindableProperty.Create("Format", typeof(string), typeof(FlowFieldDatePicker), defaultValue: null);

	private string _titleHolder;

	/// <summary>
	/// Kept by the StepInput constructor; the Date setter and Handle_Tapped call Validate on it
	/// after writing its value.
	/// </summary>
	private StepInput Input;

	public DateTime Date
	{
		get
		{
			return (DateTime)GetValue(DateProperty);
		}
		set
		{
			SetValue(DateProperty, value);
			(base.BindingContext as StepInput).Value = value.ToString();
			Input.Validate();
		}
	}

	public DateTime MaxDate
	{
		get
		{
			return (DateTime)GetValue(MaxDateProperty);
		}
		set
		{
			SetValue(MaxDateProperty, value);
		}
	}

	public DateTime MinDate
	{
		get
		{
			return (DateTime)GetValue(MinDateProperty);
		}
		set
		{
			SetValue(MinDateProperty, value);
		}
	}

	public bool HasDate
	{
		get
		{
			return (bool)GetValue(HasDateProperty);
		}
		set
		{
			SetValue(HasDateProperty, value);
		}
	}

	public string Format
	{
		get
		{
			return (string)GetValue(FormatProperty);
		}
		set
		{
			SetValue(FormatProperty, value);
		}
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
			// Raised by hand because the value lives in a plain field rather than a bindable
			// property.
			OnPropertyChanged("TitleHolder");
		}
	}

	public FlowFieldDatePicker()
	{
		InitializeComponent();
		base.Required = true;
		HasDate = true;
	}
	/// <summary>
	/// Turns a validation bound into a date. "current" means today, "profile_attribute" reads a
	/// profile date (today if absent), and anything else is parsed; Add and then Subtract offsets
	/// follow. Example: current with Subtract Year 18 gives today minus 18 years.
	/// </summary>
	private DateTime applyDateDelta(Date delta)
	{
		DateTime dateTime;
		if (delta.Value == "current")
		{
			dateTime = DateTime.Today;
		}
		else if (delta.Value == "profile_attribute")
		{
			dateTime = DateTime.Today;
			// Any failure while reading the profile is written to the console, and the date stays
			// today.
			try
			{
				if (delta.AttributeName == "enrolled_at")
				{
					DateTime? enrolledAt = new Clinical6Instance().User.Profile.EnrolledAt;
					if (enrolledAt.HasValue)
					{
						dateTime = enrolledAt.Value.ToLocalTime();
					}
				}
				else
				{
					// For other attribute names the first-dose time overrides shipment delivery
					// when both exist, so the result is first dose, else shipment delivery, else
					// today.
					DateTime? profileDate = new Clinical6Instance().User.Profile.ShipmentDeliveryAt;
					if (profileDate.HasValue)
					{
						dateTime = profileDate.Value.ToLocalTime();
					}
					profileDate = new Clinical6Instance().User.Profile.FirstDoseTakenAt;
					if (profileDate.HasValue)
					{
						dateTime = profileDate.Value.ToLocalTime();
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}
		else
		{
			// Must be text DateTime.Parse accepts under the current culture; otherwise the
			// exception leaves the constructor.
			dateTime = DateTime.Parse(delta.Value);
		}

		if (delta.Add != null)
		{
			// Days are applied before months and years, which can change results at month ends,
			// where adding a month clamps to that month's last day.
			dateTime = dateTime.AddDays(delta.Add.Day).AddMonths(delta.Add.Month).AddYears(delta.Add.Year);
		}

		if (delta.Subtract != null)
		{
			dateTime = dateTime.AddDays(-delta.Subtract.Day).AddMonths(-delta.Subtract.Month).AddYears(-delta.Subtract.Year);
		}

		return dateTime;
	}
	/// <summary>
	/// Reveals the picker, sets it to today, hides the prompt, and records today in the input
	/// before validating. Each binding is set and then removed again before the value is written.
	/// </summary>
	private void Handle_Tapped(object sender, EventArgs e)
	{
		dt.IsVisible = true;
		dt.Focus();
		dt.Date = DateTime.Today;
		txtTime.IsVisible = false;
		holderTitle.IsVisible = true;
		SetBinding(DateProperty, new Binding("Date"));
		SetBinding(HasDateProperty, new Binding("HasDate"));
		SetBinding(MaxDateProperty, new Binding("Date"));
		SetBinding(MinDateProperty, new Binding("Date"));

		dt.RemoveBinding(DateProperty);
		dt.RemoveBinding(HasDateProperty);
		dt.RemoveBinding(MaxDateProperty);

		dt.RemoveBinding(MinDateProperty);

		RemoveBinding(DateProperty);
		RemoveBinding(HasDateProperty);
		RemoveBinding(MaxDateProperty);

		RemoveBinding(MinDateProperty);

		// SetValue bypasses the Date setter, so the next two lines update the input's Value and
		// validation themselves.
		SetValue(DateProperty, dt.Date);
		(base.BindingContext as StepInput).Value = dt.Date.ToString();
		Input.Validate();
	}

	public FlowFieldDatePicker(StepInput input) : base(input)
	{

		InitializeComponent();
		// This format applies unless the app resources define FlowDateFormat.
		Format = "dd/MMM/yyyy";
		if (Application.Current.Resources.ContainsKey("FlowDateFormat"))
			Format = AppHelpers.GetResource("FlowDateFormat").ToString();

		txtTime.Text = AppHelpers.Localized("FlowFieldDatePickerLabelEnterDate");

		// The prompt prefers TitleStep, then Instructions, then the localized default text.
		if(!string.IsNullOrEmpty(input.TitleStep))
		{
			txtTime.Text = input.TitleStep;
		}
		else if(!string.IsNullOrEmpty(input.Instructions))
		{
			txtTime.Text = input.Instructions;
		}

		TitleHolder = txtTime.Text;

		base.BindingContext = input;

		dt.RemoveBinding(DateProperty);
		dt.RemoveBinding(HasDateProperty);
		dt.RemoveBinding(MaxDateProperty);

		dt.RemoveBinding(MinDateProperty);

		RemoveBinding(DateProperty);
		RemoveBinding(HasDateProperty);
		RemoveBinding(MaxDateProperty);

		RemoveBinding(MinDateProperty);

		bool isEmpty = false;

		// A null Value marks the field empty and forces HasDate false; any stored value sets it
		// true.
		if ((input == null) || (input != null && input.Value == null))
		{
			isEmpty = true;
		}

		if (input != null && input.Value != null)
		{
			HasDate = true;
		}
		else
		{
			HasDate = false;
		}

		if (isEmpty)
		{
			HasDate = false;
			input.Value = null;
		}

		string maxValue = input.ValidationDetails?.Max?.Value;
		// N/A marks a missing bound, and that side of the picker then keeps its own range.
		if (maxValue == null) maxValue = "N/A";

		string minValue = input.ValidationDetails?.Min?.Value ?? "N/A";

		if (maxValue != "N/A")
		{
			MaxDate = applyDateDelta(input.ValidationDetails.Max);
			// Raised to the picker's current date when it is below it, so the shown date stays in
			// range. For example, a maximum of last week with the picker on today becomes today.
			if (MaxDate < dt.Date) MaxDate = dt.Date;
			dt.MaximumDate = MaxDate;
		}

		if (minValue != "N/A")
		{
			MinDate = applyDateDelta(input.ValidationDetails.Min);
			// Clamped to MaxDate so the range never inverts. Without a Max entry, MaxDate is still
			// its one-year default.
			if (MaxDate < MinDate) MinDate = MaxDate;
			dt.MinimumDate = MinDate;
		}

		Input = input;
		// A stored value is shown only if the input validates. An already validated input is shown
		// and revalidated; otherwise it is validated first and shown only if that passes.
		if (Input.Value != null)
		{
			if (input.Isvalidated)
			{
				dt.IsVisible = true;

				dt.Date = (input as DateStepInput).Date;
				txtTime.IsVisible = false;

				input.Validate();
			}
			else
			{
				input.Validate();
				if (input.Isvalidated)
				{
					dt.Date = (input as DateStepInput).Date;
					dt.IsVisible = true;
					txtTime.IsVisible = false;
				}
			}
		}
		else
		{
			// With no value, the prompt is shown and the input is cleared and marked unvalidated
			// before Validate runs.
			dt.IsVisible = false;
			txtTime.IsVisible = true;
			input.Value = null;
			input.Isvalidated = false;
			SetValue(DateProperty, null);
			(base.BindingContext as StepInput).Value = null;
			input.Validate();
		}

		// The title above the picker shows exactly when the prompt is hidden.
		holderTitle.IsVisible = !txtTime.IsVisible;
	}
}
