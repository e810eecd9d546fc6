/*
 * A label whose text is HTML; it can also give its text as HTML styled with its own colour and
 * size (for views that render HTML themselves).
 */
namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {
            TextType = TextType.Html;
        }

        public string GetStyledHtml(bool withFont)
        {
            var color = TextColor == Color.Default ? "#888888" : TextColor.ToHex();
            var size = FontSize > 0 ? FontSize : 15;
            var style = $"word-wrap: break-word; font-size: {size}px; color: {color}";
            if (withFont)
                style += "; font-family: 'Roboto-Regular', 'Roboto', sans-serif";
            return $"<div style=\"{style}\">{Text}</div>";
        }
    }
}
