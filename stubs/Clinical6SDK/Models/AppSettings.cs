/*
 * Stand-in for the client SDK: one public setting of the study.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Models
{
    public class AppSettings
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "settings";

        // The setting's attributes, read from the resource itself.
        [JsonIgnore]
        public SettingsAttributes SettingsAttributes { get; set; }

        [JsonProperty("value")]
        JToken Value
        {
            get => SettingsAttributes?.Value == null ? null : JToken.FromObject(SettingsAttributes.Value);
            set => SettingsAttributes = new SettingsAttributes { Value = value?.Type == JTokenType.String ? value.ToString() : (object)value };
        }
    }

    public class SettingsAttributes
    {
        public object Value { get; set; }
    }
}
