/*
 * The menu list under mobile_menus plus a status string, nested inside MenuPayload.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class MenuPayloadDetails
    {
        [JsonProperty("mobile_menus")]
        public Menu[] Menus { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
