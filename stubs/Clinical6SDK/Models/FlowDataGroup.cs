/*
 * Stand-in for the client SDK: the group a flow's saved answers belong to.
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Models
{
    public class FlowDataGroup
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "data_collection/captured_value_groups";
    }
}
