/*
 * The parts the kit, vial, site, relationship and avatar models name: a kit's and a site's
 * attributes, a related resource, an image, and the answer to an avatar upload.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class KitAttributes
    {
        [JsonProperty("title")]
        public string Title { get; set; }
    }

    public class SiteAttributes
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class RelationshipData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class ImageResource
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class UpdateResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
