/*
 * Wraps one answer choice from a flow input for binding, copying its id, body and code from the
 * transfer object and tracking whether it is selected, disabled or multiple. When the body holds
 * HTML, HtmlBody wraps it in a styled span so it can be shown as rendered markup in place of plain
 * text.
 */
using System.Linq;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Helpers;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class FlowInputChoice : ObservableObject
    {
        bool _selected;
        bool _isMultitple;
        bool _isDisabled;

        public FlowInputChoice(FlowInputChoiceDto flowInputChoice)
        {
            Id = flowInputChoice.Id;
            Body = flowInputChoice.Body;
            Code = flowInputChoice.Code;
        }

        public int Id { get; }
        public string Body { get; }
        public string Code { get; }
        /// <summary>
        /// These two flags are always opposites, so a view can show exactly one of an HTML label or
        /// a plain label.
        /// </summary>
        public bool HasHtmlLabel { get => Body.ContainsHtml(); }
        public bool HasNormalText { get => !HasHtmlLabel; }

        public string HtmlBody
        {
            get
            {
                // Grey is kept when the style resource is missing, has no text colour setter, or
                // fails to read, because the catch below swallows every exception.
                string appThemeColor = "#888888";
                try
                {
                    var style = (Style)AppHelpers.GetResource("flowTitleStepDescription");
                    if (style != null)
                    {
                        appThemeColor = ((Color)style.Setters.Where(c => c.Property == Label.TextColorProperty).FirstOrDefault().Value).ToHex();
                    }

                }
                catch
                {
                    ;
                }

                var webFont = "'Roboto-Regular', 'Roboto', sans-serif";
                var spanStyle = $"word-wrap: break-word;font-size: 15px; color: {appThemeColor}; font-family: {webFont} !important";

                // Body goes into the span as it is, so any markup it contains is rendered with the
                // theme colour and font.
                return $"<span style=\"{spanStyle}\">{Body}</span>";
            }
        }

        /// <summary>
        /// These setters raise a change notification on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool Selected { get => _selected; set { _selected = value; OnPropertyChanged(nameof(Selected)); } }
        public bool IsDisabled { get => _isDisabled; set { _isDisabled = value; OnPropertyChanged(nameof(IsDisabled)); } }
        public bool IsMultitple { get => _isMultitple; set { _isMultitple = value; OnPropertyChanged(nameof(IsMultitple)); } }
    }
}
