/*
 * The study API stand-in: builds JSON:API documents ({ data, included, meta } or { errors }) and
 * the resource of each thing the study holds.
 */
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Clinical6Server
{
    public static class JsonApi
    {
        public const string MediaType = "application/vnd.api+json";

        static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Document(JsonNode data, IEnumerable<JsonObject> included = null, JsonObject meta = null, int status = 200)
        {
            var document = new JsonObject { ["data"] = data };
            var list = Distinct(included);
            if (list.Count > 0)
            {
                document["included"] = new JsonArray(list.ToArray());
            }
            if (meta != null)
            {
                document["meta"] = meta;
            }
            return Results.Text(document.ToJsonString(Plain), MediaType, Encoding.UTF8, status);
        }

        public static IResult Error(int status, string title, string detail)
        {
            var error = new JsonObject { ["status"] = status.ToString(), ["title"] = title, ["detail"] = detail };
            var document = new JsonObject { ["errors"] = new JsonArray(error) };
            return Results.Text(document.ToJsonString(Plain), MediaType, Encoding.UTF8, status);
        }

        public static IResult NotFound(string what) => Error(404, "not_found", $"{what} was not found");

        public static IResult Unauthorized() => Error(401, "unauthorized", "A valid access token is needed for this request");

        public static IResult SignInNeeded() => Error(401, "unauthorized", "A signed-in user's token is needed for this request");

        public static IResult Forbidden() => Error(403, "forbidden", "This token may not read or change that resource");

        public static JsonObject Resource(string type, object id, JsonObject attributes, JsonObject relationships = null)
        {
            var resource = new JsonObject { ["id"] = id.ToString(), ["type"] = type, ["attributes"] = attributes ?? new JsonObject() };
            if (relationships != null)
            {
                resource["relationships"] = relationships;
            }
            return resource;
        }

        public static JsonObject Link(string type, object id) => new JsonObject { ["data"] = new JsonObject { ["id"] = id.ToString(), ["type"] = type } };

        public static JsonNode Date(DateTimeOffset? date) => date == null ? null : JsonValue.Create(date.Value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));

        public static JsonArray Array(IEnumerable<JsonObject> items) => new JsonArray(items.Cast<JsonNode>().ToArray());

        // Drops repeated resources (same type and id), keeping the first.
        static List<JsonObject> Distinct(IEnumerable<JsonObject> resources)
        {
            var seen = new HashSet<string>();
            return (resources ?? Enumerable.Empty<JsonObject>()).Where(r => seen.Add($"{r["type"]}/{r["id"]}")).ToList();
        }

        // ---- The resources ----

        public static JsonObject User(StudyUser user, string authenticationToken = null)
        {
            var attributes = new JsonObject();
            foreach (var other in user.OtherAttributes)
            {
                attributes[other.Key] = other.Value?.DeepClone();
            }
            attributes["email"] = user.Email;
            attributes["account_state"] = user.AccountState;
            attributes["terms_of_use_accepted_at"] = Date(user.TermsOfUseAcceptedAt);
            attributes["privacy_policy_accepted_at"] = Date(user.PrivacyPolicyAcceptedAt);
            attributes["anti_spam_policy_accepted_at"] = Date(user.AntiSpamPolicyAcceptedAt);
            attributes["time_zone"] = user.TimeZone;
            if (authenticationToken != null)
            {
                attributes["authentication_token"] = authenticationToken;
            }
            return Resource("mobile_users", user.Id, attributes, new JsonObject
            {
                ["profile"] = Link("profiles", user.Profile.Id),
                ["site_member"] = Link("trials/site_members", user.SiteMember.Id)
            });
        }

        public static IEnumerable<JsonObject> UserIncluded(StudyUser user) => new[] { Profile(user.Profile), SiteMember(user.SiteMember) };

        public static JsonObject Profile(UserProfile profile) => Resource("profiles", profile.Id, new JsonObject
        {
            ["first_name"] = profile.FirstName,
            ["last_name"] = profile.LastName,
            ["randomized_at"] = Date(profile.RandomizedAt),
            ["screened_at"] = Date(profile.ScreenedAt),
            ["enrolled_at"] = Date(profile.EnrolledAt),
            ["time_zone"] = profile.TimeZone
        });

        public static JsonObject SiteMember(SiteMember member) => Resource("trials/site_members", member.Id,
            new JsonObject { ["status"] = member.Status },
            new JsonObject { ["site"] = Link("trials/sites", member.SiteId) });

        public static JsonObject Site(Site site) => Resource("trials/sites", site.Id,
            new JsonObject { ["name"] = site.Name },
            new JsonObject { ["location"] = Link("locations", site.Location.Id) });

        public static JsonObject Location(Location location) => Resource("locations", location.Id, new JsonObject
        {
            ["address"] = location.Address,
            ["address_line_1"] = location.AddressLine1,
            ["address_line_2"] = location.AddressLine2,
            ["city"] = location.City,
            ["state"] = location.State,
            ["postal_code"] = location.PostalCode
        });

        public static JsonObject Contact(SiteContact contact) => Resource("site_contacts", contact.Id, new JsonObject
        {
            ["first_name"] = contact.FirstName,
            ["last_name"] = contact.LastName,
            ["email"] = contact.Email,
            ["phone"] = contact.Phone,
            ["is_primary_contact"] = contact.IsPrimaryContact,
            ["contact_type"] = contact.ContactType,
            ["created_at"] = Date(contact.CreatedAt)
        });

        public static JsonObject Policy(Policy policy) => Resource("policies", policy.Id, new JsonObject
        {
            ["kind"] = policy.Kind,
            ["title"] = policy.Title,
            ["body"] = policy.Body
        });

        public static JsonObject Language(Language language) => Resource("languages", language.Id, new JsonObject
        {
            ["iso"] = language.Iso,
            ["name"] = language.Name,
            ["is_default"] = language.IsDefault
        });

        public static IEnumerable<JsonObject> Translations(Language language) => language.Translations.Select((t, i) =>
            Resource("translations", language.Id * 1000 + i + 1, new JsonObject { ["key"] = t.Key, ["value"] = t.Value }));

        public static JsonObject Device(Device device) => Resource("devices", device.Id, new JsonObject
        {
            ["mobile_application_key"] = device.MobileApplicationKey,
            ["technology"] = device.Technology,
            ["app_version"] = device.AppVersion,
            ["push_id"] = device.PushId,
            ["access_token"] = device.AccessToken
        });

        public static JsonObject Flow(Flow flow) => Resource("data_collection/flows", flow.Id, new JsonObject
        {
            ["name"] = flow.Name,
            ["permanent_link"] = flow.PermanentLink
        });

        public static JsonObject FlowProcess(Flow flow, string root) => Resource("data_collection__flow_processes", flow.Id, new JsonObject
        {
            ["name"] = flow.Name,
            ["permanent_link"] = flow.PermanentLink,
            ["initial_step_id"] = flow.InitialStepId,
            ["steps"] = JsonNode.Parse(flow.Steps.ToJsonString().Replace("{root}", root))
        });

        // A completed task's answers as the history shows them: each answered input's title, its answer
        // (choices by their text) and the kind of answer.
        public static List<JsonObject> TaskResults(TaskOccurrence task, Study study)
        {
            var results = new List<JsonObject>();
            var values = study == null || task.Status != "completed" ? null : study.Users.SelectMany(u => u.FlowProcessValues).FirstOrDefault(v => v.Id == task.DraftId);
            var flow = values == null ? null : study.FlowById(study.DefinitionById(task.DefinitionId)?.FlowId ?? 0);
            foreach (var input in flow?.Steps.SelectMany(step => step["inputs"]?.AsArray() ?? new JsonArray()).OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            {
                if (!values.Answers.TryGetValue(input["id"]?.ToString() ?? "", out var answer) || answer == null)
                {
                    continue;
                }
                var choices = input["choices"]?.AsArray().OfType<JsonObject>().ToList() ?? new List<JsonObject>();
                var parts = answer is JsonArray array ? array.Select(a => a?.ToString()) : new[] { answer.ToString() };
                var texts = parts.Select(v => choices.FirstOrDefault(c => c["id"]?.ToString() == v || c["code"]?.ToString() == v)?["body"]?.ToString() ?? v);
                var kind = input["question_type"]?.ToString();
                var type = kind == "multiple_choice" ? "multi_value" : kind == "date" ? (input["style"]?.ToString() == "time" ? "time_value" : "date_value") : "text_value";
                results.Add(Resource("sub_task_results", $"{task.Id}-{input["id"]}", new JsonObject
                {
                    ["question"] = input["title"]?.ToString(),
                    ["answer"] = string.Join(",", texts),
                    ["answer_result_type"] = type
                }));
            }
            return results;
        }

        public static JsonObject Draft(TaskOccurrence task) => Resource("sub_task_drafts", task.Id, new JsonObject(),
            new JsonObject { ["taskable_progress"] = Link("data_collection/captured_value_groups", task.DraftId) });

        public static JsonObject Values(FlowValues values) => Resource("data_collection__flow_process_values", values.Id,
            new JsonObject(values.Answers.Select(a => KeyValuePair.Create(a.Key, a.Value?.DeepClone()))));

        public static JsonObject FlowConnection(TaskDefinition definition) => Resource("c6__flow_connections", definition.Id,
            new JsonObject(),
            new JsonObject { ["flow"] = Link("data_collection/flows", definition.FlowId) });

        public static JsonObject Definition(TaskDefinition definition, string root) => Resource("sub_task_definitions", definition.Id, new JsonObject
        {
            ["title"] = definition.Title,
            ["body"] = definition.Body,
            ["button"] = definition.Button,
            ["image"] = new JsonObject { ["url"] = definition.ImageUrl?.Replace("{root}", root) },
            ["system_executed"] = definition.SystemExecuted,
            ["site_user_executed"] = definition.SiteUserExecuted,
            ["show_in_pma"] = definition.ShowInPma
        });

        public static JsonObject Occurrence(TaskOccurrence task, TaskDefinition definition, Study study = null)
        {
            var relationships = new JsonObject
            {
                ["taskable"] = Link("c6__flow_connections", task.DefinitionId),
                ["sub_task_definition"] = Link("sub_task_definitions", task.DefinitionId)
            };
            if (task.DraftId != null)
            {
                relationships["sub_task_draft"] = Link("sub_task_drafts", task.Id);
            }
            var results = TaskResults(task, study);
            if (results.Count > 0)
            {
                relationships["sub_task_results"] = new JsonObject { ["data"] = new JsonArray(results.Select(r => (JsonNode)new JsonObject { ["id"] = r["id"]?.ToString(), ["type"] = "sub_task_results" }).ToArray()) };
            }
            return Resource("sub_task_occurrences", task.Id, new JsonObject
            {
                ["title"] = task.Title ?? definition?.Title,
                ["status"] = task.Status,
                ["resolved_at"] = Date(task.ResolvedAt)
            }, relationships);
        }

        // What a task brings along: its flow connection, flow, definition and draft.
        public static IEnumerable<JsonObject> OccurrenceIncluded(TaskOccurrence task, Study study, string root)
        {
            var definition = study.DefinitionById(task.DefinitionId);
            if (definition != null)
            {
                yield return FlowConnection(definition);
                var flow = study.FlowById(definition.FlowId);
                if (flow != null)
                {
                    yield return Flow(flow);
                }
                yield return Definition(definition, root);
            }
            foreach (var result in TaskResults(task, study))
            {
                yield return result;
            }
            if (task.DraftId != null)
            {
                yield return Draft(task);
            }
        }

        public static JsonObject Notification(UserNotification notification) => Resource("notifications", notification.Id, new JsonObject
        {
            ["title"] = notification.Title,
            ["message"] = notification.Message,
            ["channel_type"] = notification.ChannelType,
            ["state"] = notification.State,
            ["created_at"] = Date(notification.CreatedAt),
            ["read_at"] = Date(notification.ReadAt),
            ["archived_at"] = Date(notification.ArchivedAt)
        });
    }
}
