/*
 * A flow step that shows Text as styled HTML and opens the first phone link in it when tapped.
 * HtmlText is built fresh from Text on each read. Each constructor raises change notifications so
 * bound views read both values once Text is set.
 */
using System;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldSummaryText : FlowFieldGroup
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FlowFieldStaticText), null, BindingMode.TwoWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(nameof(HtmlText), typeof(string), typeof(FlowFieldStaticText), null, BindingMode.TwoWay);
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(FlowFieldStaticText), LineBreakMode.TailTruncation, BindingMode.OneWay);
        public LineBreakMode LineBreakMode
        {
            get { return (LineBreakMode)GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }
        public string HtmlText
        {
            get
            {
                // Returns an empty string for null or empty Text, so no label is built.
                if (string.IsNullOrEmpty(Text)) {
                    return string.Empty;
                }



                // A throwaway HtmlLabel applies the step-description style, and the styled HTML is
                // produced from it.
                var htmlLabel = new HtmlLabel
                {
                    Style = (Style)AppHelpers.GetResource("flowTitleStepDescription"),
                    Text = Text
                };


                string stylishHtml = htmlLabel.GetStyledHtml(true);

                Console.WriteLine(stylishHtml);


                return stylishHtml;
            }
            set
            {
                SetValue(HtmlTextProperty, value);
            }
        }

        public FlowFieldSummaryText(string htmltext)
        {
            InitializeComponent ();
            this.Text = htmltext;
            // Text is set directly, so these notifications prompt bindings to read the newly
            // computed HtmlText.
            OnPropertyChanged("HtmlText");
            OnPropertyChanged("Text");
        }

        public FlowFieldSummaryText()
        {
            InitializeComponent();
            OnPropertyChanged("HtmlText");
            OnPropertyChanged("Text");
        }

        public async void  HandleTapped(object sender, EventArgs e)
        {
            // Acts only when "tel:" appears after the first character. The link runs from "tel:"
            // up to the next double quote, or to the end if there is none. For example,
            // `href="tel:123"` yields "tel:123", which is opened only if the launcher reports it
            // can open it.
            if (this.Text?.IndexOf("tel:") > 0)
            {
                var index = this.Text?.IndexOf("tel:");
                var indexof = this.Text?.Substring((Convert.ToInt32(index))).IndexOf("\"");
                var cleaned = indexof < 0 ? this.Text.Substring(Convert.ToInt32(index)) : this.Text.Substring(Convert.ToInt32(index), Convert.ToInt32(indexof));
                var uri = new Uri(string.Format("{0}", cleaned));
                if (await Xamarin.Essentials.Launcher.CanOpenAsync(uri))
                {
                    await Xamarin.Essentials.Launcher.OpenAsync(uri);
                }
            }
        }
    }
}
