/*
 * Invite request body, with the patient's contact fields under invite.
 */
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class CreatePatientPayload
    {
        [JsonProperty("invite")]
        public BasePatient Patient { get; set; }
    }
}
