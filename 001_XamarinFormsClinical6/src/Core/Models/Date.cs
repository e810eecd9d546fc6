/*
 * Describes a date for JSON as either a literal value or a named attribute, which can be shifted
 * by added or subtracted day, month and year amounts.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class Date
    {
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("attribute_name")]
        public string AttributeName { get; set; }
        [JsonProperty("add")]
        public DayMonthYear Add { get; set; }
        [JsonProperty("subtract")]
        public DayMonthYear Subtract { get; set; }
    }
}
