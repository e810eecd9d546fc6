/*
 * Server reply after creating a kit. The id has no JsonProperty, so it binds by its own name.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class CreateKitSuccessResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("messages")]
        public string Messages { get; set; }
        public int id { get; set; }
    }
}
