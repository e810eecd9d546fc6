/*
 * Stand-in for the client SDK: the body of a registration status request.
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Services.Requests
{
    public class RegistrationStatusRequest
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "mobile_users";

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("account_name")]
        public string AccountName { get; set; }
    }
}
