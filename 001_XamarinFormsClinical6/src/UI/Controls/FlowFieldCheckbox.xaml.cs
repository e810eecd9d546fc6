/*
 * A checkbox form control that shows a step input's title as its label and keeps its checked state
 * two-way bound to the input's IsChecked value. The StepInput constructor makes the input the
 * binding context, copies Title into Label once, and then binds IsChecked. Because of that order,
 * later title changes are not shown, while check changes flow both ways.
 */
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Xaml;
namespace Xamarin.Forms.Clinical6.UI.Controls;


public partial class FlowFieldCheckbox : ContentView
{
	public static readonly BindableProperty LabelProperty =
		BindableProperty.Create("Label", typeof(string), typeof(FlowFieldCheckbox), defaultValue: null, BindingMode.OneWay);

	/// <summary>
	/// Looked up once when the class is first used, so every instance shares this label style
	/// unless LabelStyle is set.
	/// </summary>
	private static readonly Style _defaultLableStyle = (Style)AppHelpers.GetResource("flowFieldLabel");

	public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create("LabelStyle", typeof(Style), typeof(FlowFieldCheckbox), _defaultLableStyle);

	public static readonly BindableProperty IsCheckedProperty =
		BindableProperty.Create("IsChecked", typeof(bool), typeof(FlowFieldCheckbox), false, BindingMode.TwoWay);

	public string Label
	{
		get
		{
			return (string)GetValue(LabelProperty);
		}
		set
		{
			SetValue(LabelProperty, value);
		}
	}

	public Style LabelStyle
	{
		get
		{
			return (Style)GetValue(LabelStyleProperty);
		}
		set
		{
			SetValue(LabelStyleProperty, value);
		}
	}

	public bool IsChecked
	{
		get
		{
			return (bool)GetValue(IsCheckedProperty);
		}
		set
		{
			SetValue(IsCheckedProperty, value);
		}
	}

	public FlowFieldCheckbox()
	{
		InitializeComponent();
	}

	public FlowFieldCheckbox(StepInput input)
		: this()
	{
		base.BindingContext = input;
		Label = input.Title;
		// The path is resolved against the StepInput set as binding context above, and TwoWay is
		// the property's default mode.
		SetBinding(IsCheckedProperty, new Binding("IsChecked"));
	}
}
