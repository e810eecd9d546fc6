/*
 * Stand-in for the client SDK: where a request goes.
 */
namespace Clinical6SDK.Services.Requests
{
    public class Options
    {
        public string Url { get; set; }

        // Query values to add to the URL (names with values or arrays).
        public object UriQuery { get; set; }
    }
}
