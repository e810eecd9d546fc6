/*
 * Shapes for joining a video consultation. VideoConsultationJoin and VideoConsultationAttributes
 * repeat the same consultation fields, and the join also carries meta with the API key and tokens.
 * VideoConsultationJoinMeta holds the credentials of one participant. Each class presets its Type,
 * so a new instance serializes with a fixed type string unless that value is overwritten.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class VideoConsultationJoin
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Time fields typed as object keep whatever JSON value arrives without a type, so callers
        /// must check its runtime type before using it.
        /// </summary>
        public object start_at { get; set; }
        public object end_at { get; set; }
        public string status { get; set; }
        [JsonProperty("session_identity")]
        public string session_identity { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        public object confirmed_at { get; set; }
        public object deleted_at { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
        [JsonProperty("video_consultation_participants")]
        public List<VideoConsultationJoinMeta> video_consultation_participants { get; set; }
        [JsonProperty("attributes")]
        public VideoConsultationAttributes attributes { get; set; }
        [JsonProperty("meta")]
        public VideoConsultationJoinMeta Meta { get; set; }
        /// <summary>
        /// The default type marks this object as a start event. Deserialization replaces it only
        /// when the JSON has a type key.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = "video_consultation__start_events";
    }
    public class VideoConsultationJoinMeta
    {
        [JsonProperty("api_key")]
        public string ApiKey { get; set; }
        [JsonProperty("join_token")]
        public string JoinToken { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        /// <summary>
        /// Defaults to video_consultation_participants, and JSON replaces it in the same way.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = "video_consultation_participants";
    }
    public class VideoConsultationAttributes
    {
        public string id { get; set; }
        public string name { get; set; }
        public object start_at { get; set; }
        public object end_at { get; set; }
        public string status { get; set; }
        [JsonProperty("session_identity")]
        public string session_identity { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        public object confirmed_at { get; set; }
        public object deleted_at { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
        [JsonProperty("video_consultation_participants")]
        public List<VideoConsultationJoinMeta> video_consultation_participants { get; set; }
        [JsonProperty ("type")]
        public string Type { get; set; } = "video_consultations";
    }
}
