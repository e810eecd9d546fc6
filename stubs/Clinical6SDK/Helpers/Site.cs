/*
 * Stand-in for the client SDK: a study site, where it is and whom to contact there.
 */
using Newtonsoft.Json;

namespace Clinical6SDK.Helpers
{

    public class Location
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "locations";

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("address_line_1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("address_line_2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("postal_code")]
        public string PostalCode { get; set; }
    }

    public class SiteContact : Clinical6SDK.ViewModels.SiteContactModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "site_contacts";

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("is_primary_contact")]
        public bool IsPrimaryContact { get; set; }
    }
}

namespace Clinical6SDK.Models
{
    public class Site
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "trials/sites";

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("location")]
        public Clinical6SDK.Helpers.Location Location { get; set; }
    }
}

namespace Clinical6SDK.ViewModels
{
    // What a site contact's list row shows: the name, the kind of contact, when it was added and its site.
    public class SiteContactModel
    {
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("contact_type")]
        public string ContactType { get; set; }

        [JsonProperty("created_at")]
        public System.DateTime CreatedAt { get; set; }

        [JsonProperty("site")]
        public Clinical6SDK.Models.Site Site { get; set; }
    }
}
