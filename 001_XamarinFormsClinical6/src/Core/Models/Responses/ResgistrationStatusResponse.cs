/*
 * The registration status of an email as the study API answers it ("active", "disabled", ...).
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models.Responses
{
    public class ResgistrationStatusResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
