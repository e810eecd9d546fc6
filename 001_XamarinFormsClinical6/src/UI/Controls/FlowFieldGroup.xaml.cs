/*
 * Lays out a flow question as a title label, an optional sub-label and an editor slot that holds
 * the actual input view. The StepInput constructor binds the step, builds the title text and adds
 * an asterisk when the step is required. When the title contains HTML, the constructor turns it
 * into styled HTML and hides the plain label. Android gets the full styled HTML, and other
 * platforms get a simple styled div. The step is validated once the labels are set.
 */
using System;
using System.Linq;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Helpers;
using Xamarin.Forms.Xaml;
namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public partial class FlowFieldGroup : ContentView
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create("Label", typeof(string), typeof(FlowFieldGroup), null, BindingMode.OneWay);
        public static readonly BindableProperty HtmlBodyTextProperty =
            BindableProperty.Create(nameof(HtmlBodyText), typeof(string), typeof(FlowFieldGroup), null, BindingMode.OneWay);
        public static readonly BindableProperty SubLabelProperty =
            BindableProperty.Create("SubLabel", typeof(string), typeof(FlowFieldGroup), null, BindingMode.OneWay);
        public static readonly BindableProperty HasHtmlLabelProperty =
            BindableProperty.Create(nameof(HasHtmlLabel), typeof(bool), typeof(FlowFieldGroup), null, BindingMode.OneWay);
        public static readonly BindableProperty HasHtmlSubLabelProperty =
            BindableProperty.Create(nameof(HasHtmlSubLabel), typeof(bool), typeof(FlowFieldGroup), null, BindingMode.OneWay);
        public static readonly BindableProperty RequiredProperty =
            BindableProperty.Create("Required", typeof(bool), typeof(FlowFieldGroup), false, BindingMode.OneWay);

        /// <summary>
        /// These default styles are read from resources once, when the type is first initialized. A
        /// resource that is missing at that point leaves the default without a style.
        /// </summary>
        private static readonly Style _defaultLableStyle = (Style)AppHelpers.GetResource("flowFieldLabel");
        public static readonly BindableProperty LabelStyleProperty =
        BindableProperty.Create("LabelStyle", typeof(Style), typeof(FlowFieldGroup), _defaultLableStyle, BindingMode.OneWay);

        private static readonly Style _subDefaultLableStyle = (Style)AppHelpers.GetResource("flowFieldSubLabel");
        public static readonly BindableProperty SubLabelStyleProperty =
        BindableProperty.Create("SubLabelStyle", typeof(Style), typeof(FlowFieldGroup), _subDefaultLableStyle, BindingMode.OneWay);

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
        /// <summary>
        /// Each read writes a non-empty value to the console before returning it.
        /// </summary>
        public string HtmlBodyText
        {
            get
            {
                var value = (string)GetValue(HtmlBodyTextProperty);

                if (!string.IsNullOrEmpty(value)) System.Console.WriteLine(value);

                return (string)GetValue(HtmlBodyTextProperty);
            }
            set
            {
                SetValue(HtmlBodyTextProperty, value);
            }
        }

        public bool HasHtmlLabel
        {
            get
            {
                return (bool)GetValue(HasHtmlLabelProperty);
            }
            set
            {
                SetValue(HasHtmlLabelProperty, value);
            }
        }
        public bool HasHtmlSubLabel
        {
            get
            {
                return (bool)GetValue(HasHtmlSubLabelProperty);
            }
            set
            {
                SetValue(HasHtmlSubLabelProperty, value);
            }
        }

        public bool Required
        {
            get
            {
                return (bool)GetValue(RequiredProperty);
            }
            set
            {
                SetValue(RequiredProperty, value);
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
        public Style SubLabelStyle
        {
            get
            {
                return (Style)GetValue(SubLabelStyleProperty);
            }
            set
            {
                SetValue(SubLabelStyleProperty, value);
            }
        }
        /// <summary>
        /// Forwards to the content of the editor container, where derived controls place their
        /// input view.
        /// </summary>
        public View Editor
        {
            get
            {
                return editor.Content;
            }
            set
            {
                editor.Content = value;
            }
        }

        /// <summary>
        /// Holds the HTML title text used by HtmlBody and FullHtmlBody. The constructor sets it
        /// from Label.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Wraps Body in a div with a fixed font size and font family. The text color is taken from
        /// the "flowTitleStepDescription" style.
        /// </summary>
        public string HtmlBody
        {
            get
            {
                var strColor = "#888888";
                try
                {
                    var style = (Style)AppHelpers.GetResource("flowTitleStepDescription");
                    if (style != null)
                    {
                        // Uses the TextColor setter of that style. If the style has no such setter
                        // or the cast fails, the exception is swallowed and the grey default is
                        // kept.
                        strColor = ((Color)style.Setters.Where(c => c.Property == Xamarin.Forms.Label.TextColorProperty).FirstOrDefault().Value).ToHex();
                    }
                }
                catch
                {

                }

                string htmlstyle = string.Format("font-size: 15px; color: {0}; font-family: {1} !important", strColor, "'Roboto-Regular', 'Roboto', sans-serif");
                // For example, a Body of "<b>Hi</b>" becomes a div whose style carries the color
                // and fonts, wrapping "<b>Hi</b>".
                return string.Format("<div style=\"{0}\">{1}</div>", htmlstyle, Body, strColor);
            }
        }

        /// <summary>
        /// Returns an empty string when Body is empty. Otherwise an HtmlLabel styled like the step
        /// description produces the HTML, which is also written to the console.
        /// </summary>
        public string FullHtmlBody
        {
            get
            {
                if (string.IsNullOrEmpty(Body))
                {
                    return string.Empty;
                }


                var htmlLabel = new HtmlLabel()
                {
                    Style = (Style)AppHelpers.GetResource("flowTitleStepDescription"),
                    Text = Body,
                };

                var htmlString = htmlLabel.GetStyledHtml(true);

                System.Console.WriteLine(htmlString);

                return htmlString;
            }
        }

        /// <summary>
        /// Resolved from the app-specific configuration on every read instead of being cached.
        /// </summary>
        public Thickness BodyMargin
        {
            get
            {
                return AppContainer.Current.Resolve<IAppSpecificConfig>().FlowFieldGroupMargin;
            }
        }
        #region constructors
        public FlowFieldGroup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs the parameterless constructor first so the XAML elements exist before they are
        /// filled.
        /// </summary>
        public FlowFieldGroup(StepInput input) : this()
        {
            BindingContext = input;

            Required = input.Required;

            // Turns the two-character sequence backslash-n in the title into a real line break.
            var lblTitleContent = !string.IsNullOrEmpty(input.Title) && input.Title.Contains("\\n") ? input.Title.Replace("\\n", Environment.NewLine) : input.Title;
            // For example, a required step titled "Date of birth" gets the label "Date of birth*".
            // A required step with an empty title gets no asterisk.
            Label = Required && !string.IsNullOrEmpty(lblTitleContent) ? lblTitleContent + "*" : lblTitleContent;
            subTitleLabel.Text = input?.Body ?? input.Body;

            subTitleLabel.IsVisible = !string.IsNullOrEmpty(input?.Body);


            // An HTML title is copied into Body and rendered through HtmlBodyText instead of
            // lblTitle, which is hidden.
            if (this.Label.ContainsHtml())
            {
                Body = Label;

                if (Device.RuntimePlatform == Device.Android /*This is because we need to handle Android differently*/)
                {
                    HtmlBodyText = FullHtmlBody;
                }
                else
                {
                    HtmlBodyText = HtmlBody;
                }

                OnPropertyChanged("HtmlBodyText");
                HasHtmlLabel = true;
                OnPropertyChanged("HasHtmlLabel");
                lblTitle.IsVisible = !HasHtmlLabel;

                // Single-choice steps shown as radio buttons get no margin around the label
                // summary.
                if (input.QuestionType == FlowQuestionType.SingleChoice && input.Style == FlowInputStyle.RadioButtons)
                {
                    LabelSummary.Margin = new Thickness(0);
                }

            }
            // A visible sub-label that contains HTML is flagged and then hidden.
            if (subTitleLabel.IsVisible && subTitleLabel.Text
                .ContainsHtml())
            {
                HasHtmlSubLabel = true;
                OnPropertyChanged("HasHtmlSubLabel");
                subTitleLabel.IsVisible = !HasHtmlSubLabel;

            }





            // Validation runs last, after Required and the labels have been set.
            input.Validate();
        }
        #endregion

    }
}
