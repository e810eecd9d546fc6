/*
 * A named tag attached to menus, extending CaptiveReachModelBase.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Tag : CaptiveReachModelBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
