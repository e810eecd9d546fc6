/*
 * Stand-in for the client SDK: the study's contents (videos, articles, information pages) by their
 * content type; each keeps its type's own fields (a video's URL, an article's files, a page's
 * HTML) as attributes.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Models
{
    public class JsonApiModel : IJsonApiModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}

namespace Clinical6SDK.Helpers
{
    public class Content : Models.JsonApiModel
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Attributes { get; set; } = new Dictionary<string, JToken>();

        public JToken this[string key] => Attributes.TryGetValue(key, out var value) ? value : null;
    }
}

namespace Clinical6SDK.Services
{
    public interface IContentService
    {
        Task<List<Content>> Get(string contentType);
    }

    public class ContentService : Clinical6BaseService, IContentService
    {
        public Task<List<Content>> Get(string contentType) => Send<List<Content>>(HttpMethod.Get, $"/v3/contents?filters[content_type]={contentType}", null);
    }

    // The errors of a refused request; an error may list the details of what was refused.
    public class ErrorResponse
    {
        [JsonProperty("errors")]
        public List<ErrorDetail> Errors { get; set; } = new List<ErrorDetail>();
    }

    public class ErrorDetail : JsonApiSerializer.JsonApi.Error
    {
        [JsonProperty("details")]
        public List<string> DetailErros { get; set; } = new List<string>();
    }
}
