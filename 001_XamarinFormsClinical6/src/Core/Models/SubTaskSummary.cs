/*
 * A completed activity of the participant: the task with when it was resolved, its definition's
 * names, and the question and answer of each result.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    /// <summary>
    /// Groups the parts of one resolved activity that the API sends apart: the task, its included
    /// definition and its results.
    /// </summary>
    public class SubTaskSummary
    {
        public SubTaskData Task { get; set; }
        public SubTaskData IncludedData { get; set; }
        /// <summary>
        /// Starts empty, so a task with no results lists nothing rather than failing on null.
        /// </summary>
        public List<SubTaskResult> SubTasks { get; set; } = new List<SubTaskResult>();
    }

    public class SubTaskData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// No JsonProperty here: Json.NET matches "attributes" to Attributes by name, ignoring
        /// case.
        /// </summary>
        public SubTaskAttributes Attributes { get; set; }
    }

    public class SubTaskAttributes
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Kept as the API's string, not parsed into a DateTime.
        /// </summary>
        [JsonProperty("resolved_at")]
        public string ResolvedAt { get; set; }
    }

    public class SubTaskResult
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        public SubTaskResultsAttributes Attributes { get; set; }
    }

    public class SubTaskResultsAttributes
    {
        [JsonProperty("question")]
        public string Question { get; set; }

        [JsonProperty("answer")]
        public string Answer { get; set; }

        /// <summary>
        /// The kind of answer, which says how to read the Answer text.
        /// </summary>
        [JsonProperty("answer_result_type")]
        public string AnswerResultType { get; set; }
    }
}
