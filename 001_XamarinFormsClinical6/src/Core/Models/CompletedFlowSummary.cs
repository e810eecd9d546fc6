/*
 * One submission of a flow process, and where the photos of a flow process are uploaded (the
 * upload flow process, its photo field and the patient).
 */
using System;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class CompletedFlowSummary
    {
        [JsonProperty("id")]
        public int CompletedFlowSummaryId { get; set; }

        [JsonProperty("flow_process_name")]
        public string FlowProcessName { get; set; }

        [JsonProperty("submitted_at")]
        public DateTime SubmittedAt { get; set; }
    }

    public class FileUploadParams
    {
        public IHavePermanentLink FlowProcess { get; set; }
        public int FieldId { get; set; }
        public int PatientId { get; set; }
    }
}
