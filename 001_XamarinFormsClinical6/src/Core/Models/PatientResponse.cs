/*
 * List of patients returned under the followers key.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class PatientResponse
    {
        [JsonProperty("followers")]
        public Patient[] Patients { get; set; }
    }
}
