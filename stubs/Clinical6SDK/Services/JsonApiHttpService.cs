/*
 * Stand-in for the client SDK: reads and writes JSON:API resources by their type and id
 * (/v3/<type>/<id>).
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Services.Requests;
using JsonApiSerializer;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Services
{
    public class JsonApiHttpService : Clinical6BaseService
    {
        public static string PathOf(object model)
        {
            var json = JObject.FromObject(model);
            var id = json["id"]?.ToString();
            return string.IsNullOrEmpty(id) || id == "0" ? $"/v3/{json["type"]}" : $"/v3/{json["type"]}/{id}";
        }

        public Task<T> Update<T>(T model) => Send<T>(new HttpMethod("PATCH"), PathOf(model), JsonApiConvert.Serialize(model));


        // Reads the resources of a type that belong to the parent: /v3/<parent type>/<parent id>/<child type>.
        public Task<T> GetChildren<T>(object parent, string childType, Options options = null)
        {
            var url = Url(options) ?? (PathOf(parent) + "/" + childType + Query(options));
            return Send<T>(HttpMethod.Get, url, null);
        }

        static string Url(Options options) => options?.Url;

        // Turns UriQuery (an object of names and values or arrays) into a query string.
        static string Query(Options options)
        {
            if (options?.UriQuery == null)
                return string.Empty;
            var parts = JObject.FromObject(options.UriQuery).Properties().SelectMany(p => p.Value is JArray array
                ? array.Select(v => $"{WebUtility.UrlEncode(p.Name + "[]")}={WebUtility.UrlEncode(v.ToString())}")
                : new[] { $"{WebUtility.UrlEncode(p.Name)}={WebUtility.UrlEncode(p.Value.ToString())}" });
            return "?" + string.Join("&", parts);
        }

        // Sends a JSON:API document written by hand (the parser also takes single-quoted JSON).
        public Task<T> Update<T>(string json, Options options) => Send<T>(new HttpMethod("PATCH"), options.Url, JObject.Parse(json).ToString(Newtonsoft.Json.Formatting.None));
    }
}
