/*
 * The outcome of a call to the study API: the document it answered with, or the errors it sent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Result<TResponse, TError>
    {
        public bool IsResponseSuccessful { get; set; }
        public TResponse Response { get; set; }
        public TError Error { get; set; }
    }

    // A JSON:API document's "data".
    public class CommonDataModel<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }

    // The saved answers of a flow process.
    public class FlowAnswerResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class ErrorsModel
    {
        [JsonProperty("errors")]
        public List<ErrorModel> Errors { get; set; } = new List<ErrorModel>();
    }

    public class ErrorModel
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }
    }

    public class ApiCommonError : ErrorsModel
    {
    }
}
