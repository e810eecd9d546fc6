/*
 * One mobile menu entry extending CaptiveReachModelBase. It holds the action and its target, a
 * featured flag, tags, an image and linked content.
 */
using System.Collections.Generic;
using Clinical6SDK.Models;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Menu : CaptiveReachModelBase
    {
        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("action_object")]
        public string ActionObject { get; set; }
        [JsonProperty("featured")]
        public bool IsFeatured { get; set; }
        [JsonProperty("depth")]
        public int Depth { get; set; }
        [JsonProperty("tags")]
        public Tag[] Tags { get; set; }
        [JsonProperty("content_id")]
        public int ContentId { get; set; }
        [JsonProperty("image")]
        public MobileMenuImage Image { get; set; }
        /// <summary>
        /// The type is recursive because subcategories are Menus too, so the entries form a tree.
        /// Depth is read from JSON and is not computed from the nesting.
        /// </summary>
        [JsonProperty("subcategories")]
        public IList<Menu> SubCategories { get; set; }
    }
}
