/*
 * The study API stand-in: the study it serves, kept in memory and loaded from seed.json. Tests
 * reach it through app.Services.GetRequiredService<Study>() to check or change what the server
 * holds (the helpers below lock the study; a change made by hand should lock Sync too).
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Clinical6Server
{
    public class Study
    {
        public const int MaxFailedSignIns = 3;

        int _nextId;

        public Study(string seedPath)
        {
            SeedPath = seedPath;
            Reset();
        }

        // The lock every request holds while it reads or changes the study.
        public object Sync { get; } = new object();

        public string SeedPath { get; }

        // Where sent mail is appended (null: nowhere but the console and Outbox).
        public string OutboxPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "outbox.txt");

        // Whether mail and requests are printed on the console.
        public bool Verbose { get; set; } = true;

        public string MobileApplicationKey { get; private set; }

        public Dictionary<string, JsonNode> Settings { get; private set; }

        public Dictionary<string, string> VerificationCodes { get; private set; }

        public List<Language> Languages { get; private set; }

        public List<Policy> Policies { get; private set; }

        public List<Site> Sites { get; private set; }

        public List<Flow> Flows { get; private set; }

        public List<TaskDefinition> TaskDefinitions { get; private set; }

        public JsonArray Menus { get; private set; }

        public JsonArray Contents { get; private set; }

        public List<StudyUser> Users { get; private set; }

        public List<Device> Devices { get; private set; }

        public Dictionary<string, Session> Sessions { get; private set; }

        public List<Mail> Outbox { get; private set; }

        // Loads the seed again: every change, device, token and sent mail is forgotten (outbox.txt stays).
        public void Reset()
        {
            var now = DateTimeOffset.UtcNow;
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
                Converters = { new SeedDateConverter(now) }
            };
            var seed = JsonSerializer.Deserialize<StudySeed>(File.ReadAllText(SeedPath), options);
            lock (Sync)
            {
                MobileApplicationKey = seed.MobileApplicationKey;
                Settings = seed.Settings;
                VerificationCodes = seed.VerificationCodes;
                Languages = seed.Languages;
                Policies = seed.Policies;
                Sites = seed.Sites;
                Flows = seed.Flows;
                TaskDefinitions = seed.TaskDefinitions;
                Menus = seed.Menus;
                Contents = seed.Contents;
                Users = seed.Users;
                foreach (var user in Users)
                {
                    user.SiteMember.Status ??= user.AccountState;
                    foreach (var notification in user.Notifications)
                    {
                        notification.CreatedAt ??= now;
                    }
                }
                Devices = new List<Device>();
                Sessions = new Dictionary<string, Session>();
                Outbox = new List<Mail>();
                _nextId = 1000;
            }
        }

        // ---- Looking things up ----

        public StudyUser FindUser(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        // The user with that email; throws when there is none.
        public StudyUser User(string email) => FindUser(email) ?? throw new KeyNotFoundException($"No user {email} in the study");

        public StudyUser UserById(int id) => Users.FirstOrDefault(u => u.Id == id);

        public Site SiteById(int id) => Sites.FirstOrDefault(s => s.Id == id);

        public Flow FlowById(int id) => Flows.FirstOrDefault(f => f.Id == id);

        public TaskDefinition DefinitionById(int id) => TaskDefinitions.FirstOrDefault(d => d.Id == id);

        public Session SessionOf(string token) => token != null && Sessions.TryGetValue(token, out var session) ? session : null;

        // ---- What tests change or read ----

        // Sets a password as a reset would: unlocks, clears failures and expiry.
        public void SetPassword(string email, string password)
        {
            lock (Sync)
            {
                var user = User(email);
                user.Password = password;
                user.Locked = false;
                user.FailedSignIns = 0;
                user.PasswordExpired = false;
                user.ResetCode = null;
            }
        }

        public void SetAccountState(string email, string state)
        {
            lock (Sync)
            {
                var user = User(email);
                user.AccountState = state;
                user.SiteMember.Status = state;
            }
        }

        public void ExpirePassword(string email, bool expired = true)
        {
            lock (Sync)
            {
                User(email).PasswordExpired = expired;
            }
        }

        public TaskOccurrence AddTask(string email, int definitionId, string status = "pending", string title = null)
        {
            lock (Sync)
            {
                var task = new TaskOccurrence { Id = NextId(), DefinitionId = definitionId, Status = status, Title = title };
                User(email).Tasks.Add(task);
                return task;
            }
        }

        public UserNotification AddNotification(string email, string title, string message, string channelType = "api")
        {
            lock (Sync)
            {
                var notification = new UserNotification { Id = NextId(), Title = title, Message = message, ChannelType = channelType, CreatedAt = DateTimeOffset.UtcNow };
                User(email).Notifications.Add(notification);
                return notification;
            }
        }

        public List<string> PushIds(string email)
        {
            lock (Sync)
            {
                return User(email).PushIds.ToList();
            }
        }

        // Mails each participant who has an invitation token the link that registers them (root: this server's address).
        public void SendInvitations(string root)
        {
            lock (Sync)
            {
                foreach (var user in Users.Where(u => !string.IsNullOrEmpty(u.InvitationToken)))
                {
                    var link = $"{root.TrimEnd('/')}/mobile_user/patient/invitation?email={Uri.EscapeDataString(user.Email)}&invitation_token={user.InvitationToken}";
                    Send(new Mail { SentAt = DateTimeOffset.UtcNow, To = user.Email, Subject = "Your invitation to the study", Body = $"Open this link on your phone to join the study:\n{link}", Link = link });
                }
            }
        }

        // The last mail sent to that address, or null.
        public Mail LastMail(string email)
        {
            lock (Sync)
            {
                return Outbox.LastOrDefault(m => string.Equals(m.To, email, StringComparison.OrdinalIgnoreCase));
            }
        }

        // ---- Used by the server ----

        public int NextId() => Interlocked.Increment(ref _nextId);

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();

        public Session Issue(int? deviceId, int? userId)
        {
            var session = new Session { Token = NewToken(), DeviceId = deviceId, UserId = userId };
            Sessions[session.Token] = session;
            return session;
        }

        // Notes that a user's device has a push id.
        public void RecordPushId(Device device)
        {
            var user = device.UserId == null ? null : UserById(device.UserId.Value);
            if (user != null && !string.IsNullOrEmpty(device.PushId) && !user.PushIds.Contains(device.PushId))
            {
                user.PushIds.Add(device.PushId);
            }
        }

        // "Sends" a mail: keeps it, prints it, and appends it to outbox.txt.
        public void Send(Mail mail)
        {
            Outbox.Add(mail);
            var text = $"----- mail {mail.SentAt:u} -----\nTo: {mail.To}\nSubject: {mail.Subject}\n\n{mail.Body}\n-----\n";
            if (Verbose)
            {
                Console.WriteLine(text);
            }
            if (OutboxPath != null)
            {
                File.AppendAllText(OutboxPath, text + "\n");
            }
        }
    }

    // Reads seed dates: ISO dates, or "now", "now-21d", "now+2h", "now-30m".
    public class SeedDateConverter : JsonConverter<DateTimeOffset>
    {
        readonly DateTimeOffset _now;

        public SeedDateConverter(DateTimeOffset now)
        {
            _now = now;
        }

        public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.GetString().Trim();
            if (!text.StartsWith("now"))
            {
                return DateTimeOffset.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (text == "now")
            {
                return _now;
            }
            var amount = double.Parse(text[3..^1], System.Globalization.CultureInfo.InvariantCulture);
            return text[^1] switch
            {
                'd' => _now.AddDays(amount),
                'h' => _now.AddHours(amount),
                'm' => _now.AddMinutes(amount),
                _ => throw new JsonException($"Unknown seed date {text}")
            };
        }

        public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("o"));
        }
    }
}
