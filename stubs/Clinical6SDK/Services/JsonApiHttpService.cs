/*
 * Stand-in for the client SDK: reads and writes JSON:API resources by their type and id
 * (/v3/<type>/<id>).
 */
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

        // Sends a JSON:API document written by hand (the parser also takes single-quoted JSON).
        public Task<T> Update<T>(string json, Options options) => Send<T>(new HttpMethod("PATCH"), options.Url, JObject.Parse(json).ToString(Newtonsoft.Json.Formatting.None));
    }
}
