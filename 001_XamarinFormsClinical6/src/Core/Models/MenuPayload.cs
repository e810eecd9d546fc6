/*
 * Outer JSON wrapper whose json key carries the menu details.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class MenuPayload
    {
        [JsonProperty("json")]
        public MenuPayloadDetails Json { get; set; }
    }
}
