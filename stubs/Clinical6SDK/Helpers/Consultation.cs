/*
 * Stand-in for the client SDK: a participant's video consultations (when, the state of its video,
 * who takes part), read for the signed-in user; and a service that sends hand-written JSON and
 * reads the answer as it comes, attributes and meta included.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Helpers
{
    public enum VideoStatus
    {
        not_started,
        started_uploading,
        uploaded
    }

    public class Consultation
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "video_consultations";

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("scheduled_at")]
        public DateTime ScheduledAt { get; set; }

        [JsonProperty("video_status")]
        public VideoStatus VideoStatus { get; set; }

        // Whether the consultation can be joined now.
        public bool Selected => VideoStatus == VideoStatus.started_uploading;

        [JsonProperty("video_consultation_participants")]
        public List<ConsultationParticipant> Participants { get; set; } = new List<ConsultationParticipant>();
    }

    public class ConsultationParticipant
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }

    public partial class User
    {
        public Task<List<Consultation>> GetConsultations() =>
            new JsonApiHttpService().Send<List<Consultation>>(HttpMethod.Get, $"/v3/mobile_users/{Id}/video_consultations", null);
    }
}

namespace Clinical6SDK.Services
{
    public class GenericJsonHttpService : Clinical6BaseService
    {
        // Posts the JSON (single quotes allowed) and reads the answer without flattening it.
        public async Task<T> Insert<T>(string json, Options options) =>
            JsonConvert.DeserializeObject<T>(await SendRaw(HttpMethod.Post, options.Url, JObject.Parse(json).ToString(Formatting.None)));
    }
}
