/*
 * Patient models for invitations and listings. BasePatient holds the contact fields sent when
 * inviting someone and sets its role to patient by default. Patient adds the identity, status,
 * chat and profile data returned by the server.
 */
using System;

using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class BasePatient
    {
        /// <summary>
        /// The constructor sets the role, so a new invite counts as a patient unless a caller
        /// changes it afterwards.
        /// </summary>
        public BasePatient()
        {
            Userole = "patient";
        }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("prefix")]
        public string Prefix { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("relationship")]
        public string Relationship { get; set; }
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }
        [JsonProperty("role")]
        public virtual string Userole { get; set; }
    }
    public class Patient : BasePatient
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
        [JsonProperty("account_name")]
        public string AccountName { get; set; }
        [JsonProperty("avatar")]
        public string Avatar { get; set; }
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }
        [JsonProperty("invitation_status")]
        public string InvitationStatus { get; set; }
        /// <summary>
        /// The override maps the role to user_role, so a Patient reads and writes that key while a
        /// BasePatient uses role. The constructor default still applies to both.
        /// </summary>
        [JsonProperty("user_role")]
        public override string Userole { get; set; }
        [JsonProperty("unread")]
        public int Unread { get; set; }
        [JsonProperty("conversation_id")]
        public string ConversationId { get; set; }
        [JsonProperty("dynamic_profile")]
        public DynamicProfileType DynamicProfile { get; set; }
    }
}
