/*
 * Reply to an invite, with the created patient under invited.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class CreatePatientResponse
    {
        [JsonProperty("invited")]
        public Patient Patient { get; set; }
    }
}
