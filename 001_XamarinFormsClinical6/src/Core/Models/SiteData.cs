/*
 * One site record in JSON:API form. SiteType reads the type key, and attributes binds by its own
 * name.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class SiteData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public string SiteType { get; set; }
        public SiteAttributes attributes { get; set; }
    }
}
