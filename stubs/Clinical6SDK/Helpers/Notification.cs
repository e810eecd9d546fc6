/*
 * Stand-in for the client SDK: a message the study sent the participant (an alert).
 */
using System;
using Newtonsoft.Json;

namespace Clinical6SDK.Helpers
{
    public class Notification
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "notifications";

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("channel_type")]
        public string ChannelType { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("read_at")]
        public DateTime? ReadAt { get; set; }

        [JsonProperty("archived_at")]
        public DateTime? ArchivedAt { get; set; }
    }
}
