/*
 * Stand-in for the client SDK: a mobile user with its profile and site membership, and the dates
 * the user accepted the policies.
 */
using System;
using Newtonsoft.Json;

namespace Clinical6SDK.Helpers
{
    public partial class User : Clinical6SDK.Models.UserModel
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "mobile_users";

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("authentication_token")]
        public string AuthenticationToken { get; set; }

        [JsonProperty("terms_of_use_accepted_at")]
        public DateTime? TermsOfUseAcceptedAt { get; set; }

        [JsonProperty("privacy_policy_accepted_at")]
        public DateTime? PrivacyPolicyAcceptedAt { get; set; }

        [JsonProperty("anti_spam_policy_accepted_at")]
        public DateTime? AntiSpamPolicyAcceptedAt { get; set; }

        [JsonProperty("time_zone")]
        public string TimeZone { get; set; }


        [JsonProperty("site_member")]
        public SiteMember SiteMember { get; set; }
    }

    public class Profile
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "profiles";

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("randomized_at")]
        public DateTime? RandomizedAt { get; set; }

        [JsonProperty("screened_at")]
        public DateTime? ScreenedAt { get; set; }

        [JsonProperty("enrolled_at")]
        public DateTime? EnrolledAt { get; set; }

        [JsonProperty("shipment_delivery_at")]
        public DateTime? ShipmentDeliveryAt { get; set; }

        [JsonProperty("first_dose_taken_at")]
        public DateTime? FirstDoseTakenAt { get; set; }

        [JsonProperty("time_zone")]
        public string TimeZone { get; set; }
    }

    public class SiteMember
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "trials/site_members";

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
