/*
 * Profile fields of a patient: the ICF sign date and signer, a location id, and terms, privacy and
 * anti-spam policy values.
 */
using System;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class DynamicProfileType
    {
        /// <summary>
        /// This is a non-nullable DateTime, so a missing key leaves DateTime.MinValue and a JSON
        /// null fails to convert.
        /// </summary>
        [JsonProperty("icf_sign_date")]
        public DateTime IcfSignDate { get; set; }
        [JsonProperty("icf_signed_by")]
        public string IcfSignedBy { get; set; }
        [JsonProperty("location_id")]
        public string LocationId { get; set; }
        [JsonProperty("dyna_terms_of_use")]
        public string DynaTermsOfUse { get; set; }
        [JsonProperty("dyna_privacy_policy")]
        public string DynaPrivacyPolicy { get; set; }
        [JsonProperty("dyna_anti_spam_policy")]
        public string DynaAntiSpanPolicy { get; set; }
    }
}
