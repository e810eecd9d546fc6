/*
 * Tells whether a text holds HTML markup or format placeholders, and strips the markup.
 */
using System.Text.RegularExpressions;

namespace Xamarin.Forms.Clinical6.Helpers
{
    public static class HtmlExtensions
    {
        static readonly Regex Tag = new Regex("<[^>]+>");
        static readonly Regex Placeholder = new Regex("\\{\\d+[^}]*\\}");

        public static bool ContainsHtml(this string text)
        {
            return !string.IsNullOrEmpty(text) && Tag.IsMatch(text);
        }

        public static string StripHtml(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : System.Net.WebUtility.HtmlDecode(Tag.Replace(text, string.Empty)).Trim();
        }

        // True for a text such as "Between {0} and {1}".
        public static bool HasStringFormat(this string text)
        {
            return !string.IsNullOrEmpty(text) && Placeholder.IsMatch(text);
        }
    }
}
