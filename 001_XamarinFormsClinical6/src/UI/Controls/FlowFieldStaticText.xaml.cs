/*
 * A bindable text label for a flow step, with its text and line-break mode exposed for XAML
 * binding.
 */
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldStaticText : FlowFieldGroup
    {

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FlowFieldStaticText), null, BindingMode.TwoWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The default, TailTruncation, cuts long text at the end unless the caller chooses another
        /// mode.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(FlowFieldStaticText),LineBreakMode.TailTruncation, BindingMode.OneWay);
        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode)GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }

		public FlowFieldStaticText()
		{
			InitializeComponent ();
		}
    }
}
