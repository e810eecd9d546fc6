/*
 * An agreement checkbox that pairs a title label with explanatory text taken from a step input,
 * and keeps the checked state two-way bound to the input's IsChecked. The input constructor sets
 * the input as binding context, copies Title into Label, and picks Body, falling back to
 * Instructions. It then writes that text straight into the TitleInstructions element and binds
 * IsChecked last.
 */
using System;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Xaml;
namespace Xamarin.Forms.Clinical6.UI.Controls;


public partial class FlowFieldCheckboxAgree : ContentView
{
	public static readonly BindableProperty LabelProperty =
		BindableProperty.Create("Label", typeof(string), typeof(FlowFieldCheckboxAgree), defaultValue: null, BindingMode.OneWay);
	public static readonly BindableProperty BodyProperty =
		BindableProperty.Create("Body", typeof(string), typeof(FlowFieldCheckboxAgree), defaultValue: null, BindingMode.OneWay);


	/// <summary>
	/// Resolved once, when the class is first used, from the flowFieldLabelAgree resource, so all
	/// instances share it as the LabelStyle default.
	/// </summary>
	private static readonly Style _defaultLableStyle = (Style)AppHelpers.GetResource("flowFieldLabelAgree");

	public static readonly BindableProperty LabelStyleProperty = BindableProperty.Create("LabelStyle", typeof(Style), typeof(FlowFieldCheckboxAgree), _defaultLableStyle);

	public static readonly BindableProperty IsCheckedProperty =
		BindableProperty.Create("IsChecked", typeof(bool), typeof(FlowFieldCheckboxAgree), false, BindingMode.TwoWay);

	public string Body
	{
		get
		{
			return (string)GetValue(BodyProperty);
		}
		set
		{
			SetValue(BodyProperty, value);
		}
	}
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

	public FlowFieldCheckboxAgree()
	{
		InitializeComponent();
	}

	public FlowFieldCheckboxAgree(StepInput input)
		: this()
	{
		base.BindingContext = input;
		Label = input.Title;

		Body = input.Body;
		// A null or empty Body falls back to Instructions, which may itself be null and leave the
		// text blank.
		if (String.IsNullOrEmpty(Body))
			Body = input.Instructions;

		// Assigned directly rather than bound, so later changes to Body do not update the shown
		// text.
		TitleInstructions.Text = Body;


		// Bound last, after the text is set, against the StepInput binding context; the property's
		// default mode is TwoWay.
		SetBinding(IsCheckedProperty, new Binding("IsChecked"));
	}
}
