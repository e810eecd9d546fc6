/*
 * Server reply after creating a vial: status, messages, and an id bound by its own property name.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class CreateVialSuccessResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("messages")]
        public string Messages { get; set; }
        public int id { get; set; }
    }
}
