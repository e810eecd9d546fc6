/*
 * The study API stand-in: flow processes (a flow with its steps) and the answers given to them: a
 * task's draft keeps its answers in a flow process values record, which the app reads back and
 * overwrites as the participant goes on; once the task is closed its answers are kept as they are.
 */
using System.Text.Json.Nodes;

namespace Clinical6Server
{
    public static partial class StudyServer
    {
        static readonly string[] ClosedStatuses = { "completed", "expired", "skipped" };

        static void MapFlows(WebApplication app)
        {
            app.MapGet("/v3/data_collection/flow_processes/{id}", GetFlowProcess);
            app.MapPost("/v3/sub_task_occurrences/{id}/sub_task_drafts", StartDraft);
            app.MapPost("/v3/data_collection/flow_process_values", AddValues);
            app.MapGet("/v3/data_collection/flow_process_values", CompletedValues);
            app.MapGet("/v3/data_collection/flow_process_values/{id}", GetValues);
            app.MapPatch("/v3/data_collection/flow_process_values/{id}", UpdateValues);
        }

        // id is the flow's id or its permanent link.
        static IResult GetFlowProcess(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                if (SignedIn(context, study) == null)
                {
                    return JsonApi.SignInNeeded();
                }
                var flow = study.Flows.FirstOrDefault(f => f.Id.ToString() == id || f.PermanentLink == id);
                return flow == null ? JsonApi.NotFound($"Flow process {id}") : JsonApi.Document(JsonApi.FlowProcess(flow, Root(context.Request)));
            }
        }

        // Gives the task a draft (an empty values record for its flow) unless it has one; the task is then in progress.
        static IResult StartDraft(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.Tasks.Any(t => t.Id.ToString() == id)), $"Task {id}", out var owner);
                if (error != null)
                {
                    return error;
                }
                var task = owner.Tasks.First(t => t.Id.ToString() == id);
                if (task.DraftId == null)
                {
                    var values = new FlowValues { Id = study.NextId(), FlowId = study.DefinitionById(task.DefinitionId)?.FlowId ?? 0, TaskId = task.Id };
                    owner.FlowProcessValues.Add(values);
                    task.DraftId = values.Id;
                    if (task.Status == "pending")
                    {
                        task.Status = "in_progress";
                    }
                }
                return JsonApi.Document(JsonApi.Draft(task), status: 201);
            }
        }

        // Answers sent on their own, for the flow process the relationship names.
        static async Task<IResult> AddValues(HttpContext context, Study study)
        {
            JsonObject data;
            try
            {
                data = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync())?["data"] as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var user = SignedIn(context, study);
                if (user == null)
                {
                    return JsonApi.SignInNeeded();
                }
                int.TryParse(data?["relationships"]?["flow_process"]?["data"]?["id"]?.ToString(), out var flowId);
                var values = new FlowValues { Id = study.NextId(), FlowId = flowId };
                Store(values, data?["attributes"] as JsonObject ?? new JsonObject());
                user.FlowProcessValues.Add(values);
                return JsonApi.Document(JsonApi.Values(values), status: 201);
            }
        }

        // The owner's completed answers to the flow filters[flow_process] names (id or permanent link):
        // those sent on their own, and those of completed tasks.
        static IResult CompletedValues(HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                var user = SignedIn(context, study);
                if (user == null)
                {
                    return JsonApi.SignInNeeded();
                }
                var name = context.Request.Query["filters[flow_process]"].ToString();
                var flow = study.Flows.FirstOrDefault(f => f.Id.ToString() == name || f.PermanentLink == name);
                var completed = user.FlowProcessValues.Where(v => flow != null && v.FlowId == flow.Id)
                    .Select(v => (Values: v, Task: user.Tasks.FirstOrDefault(t => t.Id == v.TaskId)))
                    .Where(e => e.Values.TaskId == null || e.Task?.Status == "completed");
                return JsonApi.Document(JsonApi.Array(completed.Select(e => JsonApi.Resource("data_collection__flow_process_values", e.Values.Id, new JsonObject
                {
                    ["flow_process_name"] = flow.Name,
                    ["submitted_at"] = JsonApi.Date(e.Task?.ResolvedAt ?? e.Values.SubmittedAt)
                }))));
            }
        }

        static IResult GetValues(string id, HttpContext context, Study study)
        {
            lock (study.Sync)
            {
                return OwnValues(id, context, study, out _, out var values) ?? JsonApi.Document(JsonApi.Values(values));
            }
        }

        // The answers sent replace the ones kept; refused once the values' task is closed.
        static async Task<IResult> UpdateValues(string id, HttpContext context, Study study)
        {
            var answers = await Attributes(context.Request);
            if (answers == null)
            {
                return BadBody();
            }
            lock (study.Sync)
            {
                var error = OwnValues(id, context, study, out var owner, out var values);
                if (error != null)
                {
                    return error;
                }
                var task = owner.Tasks.FirstOrDefault(t => t.Id == values.TaskId);
                if (task != null && ClosedStatuses.Contains(task.Status))
                {
                    return JsonApi.Error(422, "task_closed", $"This task is {task.Status} and takes no more answers");
                }
                Store(values, answers);
                return JsonApi.Document(JsonApi.Values(values));
            }
        }

        static IResult OwnValues(string id, HttpContext context, Study study, out StudyUser owner, out FlowValues values)
        {
            values = null;
            var error = Owner(context, study, self => study.Users.FirstOrDefault(u => u.FlowProcessValues.Any(v => v.Id.ToString() == id)), $"Flow process values {id}", out owner);
            if (error == null)
            {
                values = owner.FlowProcessValues.First(v => v.Id.ToString() == id);
            }
            return error;
        }

        static void Store(FlowValues values, JsonObject answers)
        {
            values.Answers = answers.ToDictionary(a => a.Key, a => a.Value?.DeepClone());
            values.SubmittedAt = DateTimeOffset.UtcNow;
        }
    }
}
