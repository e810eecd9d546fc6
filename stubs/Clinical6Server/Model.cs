/*
 * The study API stand-in: the things the study holds (users with their profile, site member,
 * tasks and notifications; sites, flows, task definitions, policies, languages, devices, sessions
 * and sent mail). The seed file is read straight into these classes (snake_case names).
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Clinical6Server
{
    public class StudyUser
    {
        public int Id { get; set; }

        public string Email { get; set; }

        // Null while the user has not chosen a password yet (registration status meta password_set false).
        public string Password { get; set; }

        public string AccountState { get; set; } = "active";

        public bool PasswordExpired { get; set; }

        public int FailedSignIns { get; set; }

        public bool Locked { get; set; }

        public DateTimeOffset? TermsOfUseAcceptedAt { get; set; }

        public DateTimeOffset? PrivacyPolicyAcceptedAt { get; set; }

        public DateTimeOffset? AntiSpamPolicyAcceptedAt { get; set; }

        public string TimeZone { get; set; }

        public UserProfile Profile { get; set; } = new UserProfile();

        public SiteMember SiteMember { get; set; } = new SiteMember();

        public List<TaskOccurrence> Tasks { get; set; } = new List<TaskOccurrence>();

        public List<UserNotification> Notifications { get; set; } = new List<UserNotification>();

        public List<FlowValues> FlowProcessValues { get; set; } = new List<FlowValues>();

        public List<Appointment> Appointments { get; set; } = new List<Appointment>();

        public List<Consultation> Consultations { get; set; } = new List<Consultation>();

        public List<ConsentGrant> ConsentGrants { get; set; } = new List<ConsentGrant>();

        // The study payment balance and the amounts redeemed from it.
        public decimal Balance { get; set; }

        public List<decimal> Redemptions { get; set; } = new List<decimal>();

        // The push ids of the devices this user signed in on or updated.
        public List<string> PushIds { get; set; } = new List<string>();

        // The token of the invitation link a new participant is sent, if any.
        public string InvitationToken { get; set; }

        // The open password reset code, if one was sent.
        public string ResetCode { get; set; }

        // Other attributes the app sent in a PATCH; they are stored and shown back.
        public Dictionary<string, JsonNode> OtherAttributes { get; set; } = new Dictionary<string, JsonNode>();

        [JsonIgnore]
        public bool PasswordSet => !string.IsNullOrEmpty(Password);

        [JsonIgnore]
        public bool PoliciesAccepted => TermsOfUseAcceptedAt != null && PrivacyPolicyAcceptedAt != null && AntiSpamPolicyAcceptedAt != null;
    }

    public class UserProfile
    {
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTimeOffset? RandomizedAt { get; set; }

        public DateTimeOffset? ScreenedAt { get; set; }

        public DateTimeOffset? EnrolledAt { get; set; }

        public string TimeZone { get; set; }
    }

    public class SiteMember
    {
        public int Id { get; set; }

        // Defaults to the user's account state when the seed leaves it out.
        public string Status { get; set; }

        public int SiteId { get; set; }
    }

    public class Site
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Location Location { get; set; } = new Location();

        public List<SiteContact> Contacts { get; set; } = new List<SiteContact>();
    }

    public class Location
    {
        public int Id { get; set; }

        public string Address { get; set; }

        [JsonPropertyName("address_line_1")]
        public string AddressLine1 { get; set; }

        [JsonPropertyName("address_line_2")]
        public string AddressLine2 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }
    }

    public class SiteContact
    {
        public int Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public bool IsPrimaryContact { get; set; }

        public string ContactType { get; set; }

        public DateTimeOffset? CreatedAt { get; set; }
    }

    public class Flow
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string PermanentLink { get; set; }

        public int InitialStepId { get; set; }

        // The steps as the app reads them (inputs, choices, validation, paths); "{root}" stands for this server's address.
        public JsonArray Steps { get; set; } = new JsonArray();
    }

    // A kind of task; its flow connection (the task's "taskable") has the definition's id.
    public class TaskDefinition
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public string Button { get; set; }

        // "{root}" stands for this server's address.
        public string ImageUrl { get; set; }

        public bool SystemExecuted { get; set; }

        public bool SiteUserExecuted { get; set; }

        public bool ShowInPma { get; set; } = true;

        public int FlowId { get; set; }
    }

    // One task of a user; its draft (if any) has the occurrence's id and keeps its answers in DraftId's values.
    public class TaskOccurrence
    {
        public int Id { get; set; }

        public int DefinitionId { get; set; }

        // Null: the definition's title.
        public string Title { get; set; }

        public string Status { get; set; } = "pending";

        public int? DraftId { get; set; }

        // When the task was completed.
        public DateTimeOffset? ResolvedAt { get; set; }
    }

    // A video consultation; its participants are the user's participant ids in it; Events lists the events started.
    public class Consultation
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public DateTimeOffset ScheduledAt { get; set; }

        public string VideoStatus { get; set; } = "not_started";

        public List<int> Participants { get; set; } = new List<int>();

        public List<string> Events { get; set; } = new List<string>();
    }

    // A consent to sign at its sign URL; an error (e.g. a bad phone number) keeps it from being signed.
    public class ConsentGrant
    {
        public int Id { get; set; }

        public bool Signed { get; set; }

        public string Error { get; set; }
    }

    public class Appointment
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public DateTimeOffset Date { get; set; }
    }

    // A user's answers to a flow, keyed by input id: a task's draft (TaskId set) or answers sent on their own.
    public class FlowValues
    {
        public int Id { get; set; }

        public int FlowId { get; set; }

        public int? TaskId { get; set; }

        public Dictionary<string, JsonNode> Answers { get; set; } = new Dictionary<string, JsonNode>();

        // When the answers were last sent.
        public DateTimeOffset? SubmittedAt { get; set; }
    }

    public class UserNotification
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string ChannelType { get; set; } = "api";

        public string State { get; set; } = "pending";

        public DateTimeOffset? CreatedAt { get; set; }

        public DateTimeOffset? ReadAt { get; set; }

        public DateTimeOffset? ArchivedAt { get; set; }
    }

    public class Policy
    {
        public int Id { get; set; }

        public string Kind { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }
    }

    public class Language
    {
        public int Id { get; set; }

        public string Iso { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        // Key to translated text; a translation's id is language id * 1000 + its place.
        public Dictionary<string, string> Translations { get; set; } = new Dictionary<string, string>();
    }

    public class Device
    {
        public int Id { get; set; }

        public string MobileApplicationKey { get; set; }

        public string Technology { get; set; }

        public string AppVersion { get; set; }

        public string PushId { get; set; }

        public string AccessToken { get; set; }

        // The user who signed in on it, if any.
        public int? UserId { get; set; }
    }

    // A token the server issued: a device token (UserId null) or a user token.
    public class Session
    {
        public string Token { get; set; }

        public int? DeviceId { get; set; }

        public int? UserId { get; set; }
    }

    public class Mail
    {
        public DateTimeOffset SentAt { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string Link { get; set; }

        public string Code { get; set; }
    }

    // The seed file's shape.
    public class StudySeed
    {
        public string MobileApplicationKey { get; set; }

        public Dictionary<string, JsonNode> Settings { get; set; } = new Dictionary<string, JsonNode>();

        public Dictionary<string, string> VerificationCodes { get; set; } = new Dictionary<string, string>();

        public List<Language> Languages { get; set; } = new List<Language>();

        public List<Policy> Policies { get; set; } = new List<Policy>();

        public List<Site> Sites { get; set; } = new List<Site>();

        public List<Flow> Flows { get; set; } = new List<Flow>();

        public List<TaskDefinition> TaskDefinitions { get; set; } = new List<TaskDefinition>();

        // The side menu's entries as the app reads them (title, action).
        public JsonArray Menus { get; set; } = new JsonArray();

        // Videos, articles and information pages: an id, a content_type and the type's own fields.
        public JsonArray Contents { get; set; } = new JsonArray();

        public List<StudyUser> Users { get; set; } = new List<StudyUser>();
    }
}
