/*
 * Stand-in for the client SDK: the phone as the study API knows it. Registering it gives the
 * app its access token.
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Helpers
{
    public class Device
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "devices";

        [JsonProperty("mobile_application_key")]
        public string MobileApplicationKey { get; set; }

        [JsonProperty("technology")]
        public string Technology { get; set; }

        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("push_id")]
        public string PushId { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
