/*
 * The study API stand-in: the study endpoints of a signed-in user: its site (location, contacts),
 * its tasks (sub task occurrences with their flows, definitions and drafts), flows, and
 * notifications.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Clinical6Server
{
    public static partial class StudyServer
    {
        static readonly string[] TaskStatuses = { "pending", "in_progress", "completed", "expired", "skipped" };

        static void MapStudy(WebApplication app)
        {
            app.MapGet("/v3/mobile_users/{id}/sites", UserSites);
            app.MapGet("/v3/trials/sites/{id}", GetSite);
            app.MapGet("/v3/trials/sites/{id}/site_contacts", SiteContacts);
            app.MapGet("/v3/trials/site_members/{id}/study/sub_task_occurrences", Tasks);
            app.MapPatch("/v3/sub_task_occurrences/{id}", UpdateTask);
            app.MapGet("/v3/data_collection/flows/{id}", GetFlow);
            app.MapGet("/v3/mobile_users/{id}/notifications", Notifications);
            app.MapPatch("/v3/notifications/{id}", UpdateNotification);
            app.MapGet("/v3/mobile_users/{id}/appointments", Appointments);
            app.MapGet("/v3/mobile_menus", Menus);
            app.MapGet("/v3/contents", Contents);
            app.MapGet("/v3/mobile_users/{id}/video_consultations", Consultations);
            app.MapPost("/v3/video_consultation/events", ConsultationEvent);
            app.MapPost("/v3/video_consultation_join", JoinConsultation);
            app.MapGet("/v3/mobile_users/{id}/consent/grants", ConsentGrants);
            app.MapGet("/v3/mobile_users/{id}/consent/available_strategies", ConsentStrategies);
            app.MapGet("/consent/sign/{id}", SignConsent);
            app.MapGet("/v3/mobile_users/{id}/amazon_payments", Balance);
            app.MapPost("/v3/mobile_users/{id}/amazon_payments/redemptions", Redeem);
        }

        static IResult Balance(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.Resource("amazon_payments", user.Id, new JsonObject { ["balance"] = user.Balance }));
            }
        }

        // Redeems the whole balance: the amount sent must be it, and there must be one.
        static async Task<IResult> Redeem(string id, HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = Owner(context, study, id, out var user);
                if (error != null)
                {
                    return error;
                }
                if (!decimal.TryParse(Text(attributes, "amount"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var amount) || amount <= 0 || amount != user.Balance)
                {
                    return JsonApi.Error(422, "invalid_amount", "Only the whole balance can be redeemed, and there is none left");
                }
                user.Redemptions.Add(amount);
                user.Balance = 0;
                return JsonApi.Document(JsonApi.Resource("amazon_payment_redemptions", study.NextId(), new JsonObject { ["amount"] = amount }), status: 201);
            }
        }

        static IResult ConsentGrants(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var root = Root(context.Request);
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.Array(user.ConsentGrants.Select(g => JsonApi.Resource("consent/grants", g.Id, new JsonObject
                {
                    ["sign_url"] = $"{root}/consent/sign/{g.Id}",
                    ["error_response"] = g.Error == null ? null : new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["title"] = "invalid_phone", ["details"] = new JsonArray(g.Error) }) }
                }))));
            }
        }

        // One open strategy for each grant not signed yet.
        static IResult ConsentStrategies(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.Array(user.ConsentGrants.Where(g => !g.Signed).Select(g =>
                    JsonApi.Resource("consent/available_strategies", g.Id, new JsonObject { ["strategy_type"] = "electronic" }))));
            }
        }

        // The signing page (the e-signature service's stand-in): loading it signs the grant; once all are
        // signed, the participant's consent is complete.
        static IResult SignConsent(string id, Study study)
        {
            lock (study.Sync)
            {
                var user = study.Users.FirstOrDefault(u => u.ConsentGrants.Any(g => g.Id.ToString() == id && g.Error == null));
                if (user == null)
                {
                    return Results.NotFound();
                }
                user.ConsentGrants.First(g => g.Id.ToString() == id).Signed = true;
                if (user.ConsentGrants.All(g => g.Signed) && (user.AccountState == "consent" || user.AccountState == "consenting"))
                {
                    user.AccountState = user.SiteMember.Status = "active";
                }
                return Results.Content("<html><body>Signed. You can close this page.</body></html>", "text/html");
            }
        }

        static IResult Consultations(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.Array(user.Consultations.Select(c =>
                    JsonApi.Resource("video_consultations", c.Id, new JsonObject
                    {
                        ["name"] = c.Name,
                        ["scheduled_at"] = JsonApi.Date(c.ScheduledAt),
                        ["video_status"] = c.VideoStatus
                    }, new JsonObject { ["video_consultation_participants"] = new JsonObject { ["data"] = new JsonArray(c.Participants.Select(p => (JsonNode)new JsonObject { ["id"] = p.ToString(), ["type"] = "video_consultation_participants" }).ToArray()) } }))));
            }
        }

        // A start event (or a join) for one of the user's consultations: its session and a token for it.
        static async Task<IResult> ConsultationEvent(HttpContext context, Study study) => await Session(context, study, "consultation", "start_event");

        static async Task<IResult> JoinConsultation(HttpContext context, Study study) => await Session(context, study, "video_consultation", "join");

        static async Task<IResult> Session(HttpContext context, Study study, string relationship, string eventType)
        {
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var id = (JsonNode.Parse(text) as JsonObject)?["data"]?["relationships"]?[relationship]?["data"]?["id"]?.ToString();
            lock (study.Sync)
            {
                var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.Consultations.Any(c => c.Id.ToString() == id)), $"Consultation {id}", out var owner);
                if (error != null)
                {
                    return error;
                }
                var consultation = owner.Consultations.First(c => c.Id.ToString() == id);
                consultation.Events.Add(eventType);
                var token = Study.NewToken();
                return JsonApi.Document(JsonApi.Resource("video_consultation__events", study.NextId(), new JsonObject
                {
                    ["token"] = token,
                    ["session_identity"] = $"session-{consultation.Id}"
                }), meta: new JsonObject { ["api_key"] = "study-video-key", ["join_token"] = token }, status: 201);
            }
        }

        // The contents of the type filters[content_type] names ("{root}" in them is this server's address).
        static IResult Contents(HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                if (SignedIn(context, study) == null)
                {
                    return JsonApi.SignInNeeded();
                }
                var type = context.Request.Query["filters[content_type]"].ToString();
                var contents = study.Contents.OfType<JsonObject>().Where(c => string.IsNullOrEmpty(type) || c["content_type"]?.ToString() == type);
                var root = Root(context.Request);
                return JsonApi.Document(JsonApi.Array(contents.Select(c =>
                {
                    var attributes = (JsonObject)JsonNode.Parse(c.ToJsonString().Replace("{root}", root));
                    attributes.Remove("id");
                    return JsonApi.Resource("contents", c["id"], attributes);
                })));
            }
        }

        static IResult Appointments(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Owner(context, study, id, out var user) ?? JsonApi.Document(JsonApi.Array(user.Appointments.Select(a =>
                    JsonApi.Resource("appointments", a.Id, new JsonObject { ["title"] = a.Title, ["date"] = a.Date.ToString("o") }))));
            }
        }

        // The menu as the app reads it: { "json": { "mobile_menus": [...], "status": "ok" } }.
        static IResult Menus(HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return Caller(context, study) == null ? JsonApi.Unauthorized()
                    : Results.Json(new JsonObject { ["json"] = new JsonObject { ["mobile_menus"] = study.Menus.DeepClone(), ["status"] = "ok" } });
            }
        }

        static IResult UserSites(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var error = Owner(context, study, id, out var user);
                if (error != null)
                {
                    return error;
                }
                var sites = study.Sites.Where(s => s.Id == user.SiteMember.SiteId).ToList();
                return JsonApi.Document(JsonApi.Array(sites.Select(JsonApi.Site)), sites.Select(s => JsonApi.Location(s.Location)));
            }
        }

        // The site with the id, when it is the signed-in user's; else the error to answer.
        static IResult OwnSite(string id, HttpContext context, Study study, out Site site)
        {
            site = null;
            var user = SignedIn(context, study);
            if (user == null)
            {
                return JsonApi.SignInNeeded();
            }
            var found = study.Sites.FirstOrDefault(s => s.Id.ToString() == id);
            if (found == null)
            {
                return JsonApi.NotFound($"Site {id}");
            }
            if (found.Id != user.SiteMember.SiteId)
            {
                return JsonApi.Forbidden();
            }
            site = found;
            return null;
        }

        static IResult GetSite(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return OwnSite(id, context, study, out var site) ?? JsonApi.Document(JsonApi.Site(site), new[] { JsonApi.Location(site.Location) });
            }
        }

        static IResult SiteContacts(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return OwnSite(id, context, study, out var site) ?? JsonApi.Document(JsonApi.Array(site.Contacts.Select(JsonApi.Contact)));
            }
        }

        // A site member's tasks, kept to those the filters[...] of the query allow.
        static IResult Tasks(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.SiteMember.Id.ToString() == id), $"Site member {id}", out var owner);
                if (error != null)
                {
                    return error;
                }
                var root = Root(context.Request);
                var tasks = owner.Tasks.Where(t =>
                {
                    var definition = study.DefinitionById(t.DefinitionId);
                    return Matches(context.Request.Query, JsonApi.Occurrence(t, definition), definition == null ? null : JsonApi.Definition(definition, root));
                }).ToList();
                return JsonApi.Document(
                    JsonApi.Array(tasks.Select(t => JsonApi.Occurrence(t, study.DefinitionById(t.DefinitionId), study))),
                    tasks.SelectMany(t => JsonApi.OccurrenceIncluded(t, study, root)));
            }
        }

        // filters[name]=value tests the task's attribute, filters[sub_task_definition][name]=value its definition's;
        // a value may list several choices split by commas; a filter on an attribute they do not have is left out.
        static bool Matches(IQueryCollection query, JsonObject task, JsonObject definition)
        {
            foreach (var pair in query)
            {
                var match = Regex.Match(pair.Key, @"^filters\[(\w+)\](?:\[(\w+)\])?$");
                if (!match.Success)
                {
                    continue;
                }
                var nested = match.Groups[2].Success;
                var resource = nested ? (match.Groups[1].Value == "sub_task_definition" ? definition : null) : task;
                var name = nested ? match.Groups[2].Value : match.Groups[1].Value;
                if (resource?["attributes"] is not JsonObject attributes || !attributes.ContainsKey(name))
                {
                    continue;
                }
                var actual = attributes[name]?.ToString() ?? "null";
                if (!pair.Value.SelectMany(v => v.Split(',')).Any(v => string.Equals(v.Trim(), actual, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
            }
            return true;
        }

        static async Task<IResult> UpdateTask(string id, HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.Tasks.Any(t => t.Id.ToString() == id)), $"Task {id}", out var owner);
                if (error != null)
                {
                    return error;
                }
                var task = owner.Tasks.First(t => t.Id.ToString() == id);
                if (attributes.ContainsKey("status"))
                {
                    var status = Text(attributes, "status");
                    if (!TaskStatuses.Contains(status))
                    {
                        return JsonApi.Error(422, "invalid_status", $"A task's status is one of: {string.Join(", ", TaskStatuses)}");
                    }
                    task.Status = status;
                    task.ResolvedAt = status == "completed" ? DateTimeOffset.UtcNow : null;
                }
                return JsonApi.Document(JsonApi.Occurrence(task, study.DefinitionById(task.DefinitionId), study), JsonApi.OccurrenceIncluded(task, study, Root(context.Request)));
            }
        }

        // id is the flow's id or its permanent link.
        static IResult GetFlow(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                if (SignedIn(context, study) == null)
                {
                    return JsonApi.SignInNeeded();
                }
                var flow = study.Flows.FirstOrDefault(f => f.Id.ToString() == id || f.PermanentLink == id);
                return flow == null ? JsonApi.NotFound($"Flow {id}") : JsonApi.Document(JsonApi.Flow(flow));
            }
        }

        // The user's notifications, newest first; state[]=... (or state=...) keeps those in the states named.
        static IResult Notifications(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var error = Owner(context, study, id, out var user);
                if (error != null)
                {
                    return error;
                }
                var query = context.Request.Query;
                var states = query["state[]"].Concat(query["state"]).Concat(query["filters[state]"]).SelectMany(s => s.Split(',')).ToList();
                var notifications = user.Notifications
                    .Where(n => states.Count == 0 || states.Contains(n.State))
                    .OrderByDescending(n => n.CreatedAt);
                return JsonApi.Document(JsonApi.Array(notifications.Select(JsonApi.Notification)));
            }
        }

        // Marks a notification read (read_at) or archived (state "archived", or archived_at, which wins
    // over the state sent with it).
        static async Task<IResult> UpdateNotification(string id, HttpContext context, Study study)
        {
            var attributes = await Attributes(context.Request);
            if (attributes == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.Notifications.Any(n => n.Id.ToString() == id)), $"Notification {id}", out var owner);
                if (error != null)
                {
                    return error;
                }
                var notification = owner.Notifications.First(n => n.Id.ToString() == id);
                if (attributes.ContainsKey("read_at"))
                {
                    notification.ReadAt = DateOf(attributes, "read_at");
                }
                if (attributes.ContainsKey("state"))
                {
                    notification.State = Text(attributes, "state");
                    if (notification.State == "archived")
                    {
                        notification.ArchivedAt ??= DateTimeOffset.UtcNow;
                    }
                    else
                    {
                        notification.ArchivedAt = null;
                    }
                }
                if (attributes.ContainsKey("archived_at"))
                {
                    notification.ArchivedAt = DateOf(attributes, "archived_at");
                    notification.State = notification.ArchivedAt == null ? "pending" : "archived";
                }
                return JsonApi.Document(JsonApi.Notification(notification));
            }
        }
    }
}
