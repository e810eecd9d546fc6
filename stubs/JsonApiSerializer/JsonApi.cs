/*
 * Stand-in for the JsonApiSerializer package: reads and writes JSON:API documents
 * ({ data: { id, type, attributes, relationships }, included, meta, errors }) as plain models whose
 * [JsonProperty] names match the attribute names. Related resources are filled from "included".
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonApiSerializer.JsonApi
{
    /// <summary>
    /// The package's DocumentRoot also carries the document's links and jsonapi members; this stub
    /// has neither, so those parts of a document are dropped when it is read.
    /// </summary>
    public class DocumentRoot<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("meta")]
        public JObject Meta { get; set; }

        [JsonProperty("included")]
        public List<JObject> Included { get; set; }

        [JsonProperty("errors")]
        public List<Error> Errors { get; set; }
    }

    /// <summary>
    /// The package's Error also carries id, code, links and meta; this stub keeps only these four,
    /// so an error's code and meta are dropped when a document is read.
    /// </summary>
    public class Error
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("source")]
        public JObject Source { get; set; }
    }
}

namespace JsonApiSerializer
{
    public static class JsonApiConvert
    {
        // Reads a JSON:API document into DocumentRoot<T>, flattening each resource into one object.
        public static JsonApi.DocumentRoot<T> Read<T>(string json)
        {
            var document = JObject.Parse(json);
            var included = (document["included"] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            var flat = new JObject();
            if (document["data"] != null)
                flat["data"] = Flatten(document["data"], included, 0);
            if (document["meta"] != null)
                flat["meta"] = document["meta"];
            if (document["errors"] != null)
                flat["errors"] = document["errors"];
            flat["included"] = new JArray(included);
            return flat.ToObject<JsonApi.DocumentRoot<T>>();
        }

        public static T Deserialize<T>(string json) => Read<T>(json).Data;

        static JToken Flatten(JToken data, List<JObject> included, int depth)
        {
            if (data is JArray array)
                return new JArray(array.Select(d => Flatten(d, included, depth)));
            if (!(data is JObject resource))
                return data;

            var result = new JObject();
            if (resource["attributes"] is JObject attributes)
                foreach (var p in attributes.Properties())
                    result[p.Name] = p.Value;
            result["id"] = resource["id"];
            result["type"] = resource["type"];
            if (resource["relationships"] is JObject relationships)
                foreach (var p in relationships.Properties())
                {
                    var linked = p.Value?["data"];
                    if (linked == null || linked.Type == JTokenType.Null)
                        continue;
                    result[p.Name] = depth > 4 ? linked : Resolve(linked, included, depth);
                }
            return result;
        }

        static JToken Resolve(JToken linked, List<JObject> included, int depth)
        {
            if (linked is JArray array)
                return new JArray(array.Select(l => Resolve(l, included, depth)));
            var full = included.FirstOrDefault(i => (string)i["type"] == (string)linked["type"] && (string)i["id"] == (string)linked["id"]);
            return Flatten(full ?? linked, included, depth + 1);
        }

        // Writes a model as a JSON:API document: "id" and "type" stay on the resource, everything else
        // becomes an attribute, and a nested object that has its own id and type becomes a relationship.
        public static string Serialize(object model)
        {
            var flat = JObject.FromObject(model, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            var resource = new JObject();
            var attributes = new JObject();
            var relationships = new JObject();
            foreach (var p in flat.Properties())
            {
                if (p.Name == "id" || p.Name == "type")
                    resource[p.Name] = p.Value.Type == JTokenType.Integer ? p.Value.ToString() : p.Value;
                else if (p.Value is JObject o && o["id"] != null && o["type"] != null)
                    relationships[p.Name] = new JObject { ["data"] = new JObject { ["id"] = o["id"].ToString(), ["type"] = o["type"] } };
                else
                    attributes[p.Name] = p.Value;
            }
            resource["attributes"] = attributes;
            if (relationships.HasValues)
                resource["relationships"] = relationships;
            return new JObject { ["data"] = resource }.ToString(Formatting.None);
        }
    }
}
