/*
 * The base of the study's content models (menu entries, tags): an id and a title.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class CaptiveReachModelBase
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
