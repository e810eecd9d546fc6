/*
 * JSON shape of a vial, extending CaptiveReachModelBase with title, image, barcode, content type
 * and location.
 */
using Clinical6SDK.Models;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class VialDto : CaptiveReachModelBase
    {
        /// <summary>
        /// KitName maps to the JSON key title, not to a kit key.
        /// </summary>
        [JsonProperty("title")]
        public string KitName { get; set; }
        [JsonProperty("image")]
        public ImageResource Image { get; set; }
        [JsonProperty("barcode")]
        public string BarCode { get; set; }
        [JsonProperty("content_type")]
        public string ContentType { get; set; }
        /// <summary>
        /// Both coordinates are plain strings, so no numeric parsing happens here.
        /// </summary>
        [JsonProperty("latitude")]
        public string Latitude { get; set; }
        [JsonProperty("longitude")]
        public string Longitude { get; set; }
    }
}
