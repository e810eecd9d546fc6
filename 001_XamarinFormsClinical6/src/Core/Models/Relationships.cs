/*
 * JSON:API relationship wrappers for devices. One uses a generic data holder limited to
 * RelationshipData types, and the other uses CommonDataModel of TypeAndId.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Relationships
    {
        [JsonProperty("devices")]
        public Relationship<RelationshipData> Devices { get; set; }
    }
    public class Relationship<T>
    where T : RelationshipData
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
    public class Relatiopnships
    {
        [JsonProperty("devices")]
        public CommonDataModel<TypeAndId> Devices { get; set; }
    }
}
