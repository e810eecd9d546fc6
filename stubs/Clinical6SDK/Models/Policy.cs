/*
 * Stand-in for the client SDK: one of the study's policies (terms of use, privacy, anti-spam).
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Models
{
    public class Policy
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "policies";

        [JsonProperty("kind")]
        public string Kind { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
