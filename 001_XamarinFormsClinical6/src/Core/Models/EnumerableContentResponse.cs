/*
 * JSON envelope for a paged list: a status, the total page count, and one page of T items.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class EnumerableContentResponse<T>
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("total_pages")]
        public int TotalPages { get; set; }
        [JsonProperty("content")]
        public T[] Content { get; set; }
    }
}
