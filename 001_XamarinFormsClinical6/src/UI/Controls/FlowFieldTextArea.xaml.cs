/*
 * Presents a multi-line text field for one step input: the constructor taking a StepInput keeps it
 * and binds Text two-way to the "TextValue" path of the binding context. Assigning Text through
 * its property stores the value and then asks that input to validate. TextStyle and
 * EditorHeightRequest are one-way settings that default to a shared resource style and 100.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
	/// <summary>
	/// A textarea style field bound to the text value of a step input.
	/// </summary>
	public partial class FlowFieldTextArea : FlowFieldGroup
	{
		/// <summary>
		/// Set only by the constructor that takes a StepInput; the Text setter calls Validate on
		/// it.
		/// </summary>
		StepInput Input;

		#region Control Properties

		/// <summary>
		/// The text value property.
		/// </summary>
		public static readonly BindableProperty TextProperty =
			BindableProperty.Create(nameof(Text), typeof(string), typeof(FlowFieldTextArea), default(string), BindingMode.TwoWay);

		/// <summary>
		/// Gets the text entered into the textarea.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set
			{
				SetValue(TextProperty, value);
				// Validate runs after SetValue so it sees the new text; bindings write
				// TextProperty directly and do not pass through this setter.
				this.Input?.Validate();
			}
		}

		/// <summary>
		/// Looked up once, when the class is first used, and shared by every instance as the
		/// TextStyle default.
		/// </summary>
		static readonly Style _defaultTextStyle = (Style)AppHelpers.GetResource("flowFieldTextArea");
		/// <summary>
		/// The TextStyle property.
		/// </summary>
		public readonly static BindableProperty TextStyleProperty =
		BindableProperty.Create(nameof(TextStyle), typeof(Style), typeof(FlowFieldTextArea), _defaultTextStyle, BindingMode.OneWay);

		/// <summary>
		/// Gets or sets the default TextView Style.
		/// </summary>
		/// <value>Any style (defaults to style named "flowFieldTextArea"</value>
		public Style TextStyle
		{
			get { return (Style)GetValue(TextStyleProperty); }
			set { SetValue(TextStyleProperty, value); }
		}

		/// <summary>
		/// The EditorHeightRequest property.
		/// </summary>
		public static readonly BindableProperty EditorHeightRequestProperty =
		BindableProperty.Create(nameof(EditorHeightRequest), typeof(Double), typeof(FlowFieldTextArea), 100d, BindingMode.OneWay);

		/// <summary>
		/// Gets or sets the value that is returned when calling the Height property for the embedded editor
		/// </summary>
		/// <value>The editor height request.</value>
		public Double EditorHeightRequest
		{
			get { return (double)GetValue(EditorHeightRequestProperty); }
			set { SetValue(EditorHeightRequestProperty, value); }
		}
		#endregion

		#region Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="FlowFieldTextArea"/> class.
		/// </summary>
		public FlowFieldTextArea()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FlowFieldTextArea"/> class.
		/// </summary>
		public FlowFieldTextArea (StepInput input) : base (input)
		{
			InitializeComponent ();

			this.Input = input;

			// Two-way through the property's default mode, so typed text is written back to
			// TextValue on the binding context.
			this.SetBinding(FlowFieldTextArea.TextProperty, "TextValue");
		}
		#endregion

	}
}
