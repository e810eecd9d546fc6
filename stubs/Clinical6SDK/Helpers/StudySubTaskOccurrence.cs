/*
 * Stand-in for the client SDK: a participant's task (a sub task occurrence), what it asks for
 * (its definition) and what it is done with (a flow connection); a draft keeps its progress.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using JsonApiSerializer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Helpers
{
    public class StudySubTaskOccurrence
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "sub_task_occurrences";

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("taskable")]
        [JsonConverter(typeof(TaskableConverter))]
        public Taskable Taskable { get; set; }

        [JsonProperty("sub_task_definition")]
        public SubTaskDefinition SubTaskDefinition { get; set; }

        [JsonProperty("sub_task_draft")]
        public SubTaskDraft SubTaskDraft { get; set; }

        [JsonProperty("flow_data_group")]
        public FlowDataGroup FlowDataGroup { get; set; }

        // Starts a draft of this task on the server.
        public Task<SubTaskDraft> SaveAsDraft()
        {
            return new JsonApiHttpService().Send<SubTaskDraft>(HttpMethod.Post, $"/v3/{Type}/{Id}/sub_task_drafts", JsonApiConvert.Serialize(new SubTaskDraft()));
        }
    }

    // What a task is done with; its type tells which kind.
    public class Taskable
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class FlowConnection : Taskable
    {
        [JsonProperty("flow")]
        public Flow Flow { get; set; }
    }

    public class Flow
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "data_collection/flows";

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("permanent_link")]
        public string PermanentLink { get; set; }
    }

    public class SubTaskDefinition
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("button")]
        public string Button { get; set; }

        [JsonProperty("image")]
        public TaskImage Image { get; set; }
    }

    public class TaskImage
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class SubTaskDraft
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "sub_task_drafts";

        [JsonProperty("taskable_progress")]
        public FlowDataGroup TaskableProgress { get; set; }
    }

    // Reads a taskable as the class its type names.
    public class TaskableConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Taskable);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JToken.Load(reader);
            if (json.Type != JTokenType.Object)
                return null;
            var taskable = (string)json["type"] == "c6__flow_connections" ? new FlowConnection() : new Taskable();
            serializer.Populate(json.CreateReader(), taskable);
            return taskable;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
