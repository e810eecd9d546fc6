/*
 * Nested JSON:API shapes for a kit record. A record has an id, a type, attributes, and a
 * content_type relationship that points at another resource by id and type. Property names match
 * the JSON keys directly.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class KitData
    {
        public string id { get; set; }
        public string type { get; set; }
    }
    public class KitContentType
    {
        public KitData data { get; set; }
    }
    public class KitRelationships
    {
        public KitContentType content_type { get; set; }
    }
    public class KitDtoV3Data
    {
        public string id { get; set; }
        public string type { get; set; }
        public KitAttributes attributes { get; set; }
        public KitRelationships relationships { get; set; }
    }
}
