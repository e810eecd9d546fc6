/*
 * Models for scheduled video visits and their sessions. _VideoConsult carries one visit's
 * schedule, token and Api session object, and it builds display strings from these fields.
 * VideoConsults groups visits under data with participants under included. VideoAttributes lists a
 * consultation's timing and status fields, and video_consultation_participants nests itself to
 * hold participant lists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class _VideoConsult
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("sheduleDate")]
        public DateTime SheduleDate { get; set; }
        [JsonProperty("status")]
        public bool Status { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        /// <summary>
        /// Formats the date as dd-MMM-yyyy in the current culture and uppercases it, so the month
        /// abbreviation appears in capitals.
        /// </summary>
        public string DateSchedule { get { return SheduleDate.ToString("dd-MMM-yyyy").ToUpper(); } }
        /// <summary>
        /// Uses a 12-hour clock in lowercase, so 14:30 becomes 02:30 pm in a culture whose
        /// designators are AM and PM.
        /// </summary>
        public string TimeShedule { get { return SheduleDate.ToString("hh:mm tt").ToLower(); } }
        [JsonProperty("videoVisit")]
        public int VideoVisit { get; set; }
        /// <summary>
        /// A VideoVisit of 3 gives Visit 3.
        /// </summary>
        public string Visit { get { return $"Visit {VideoVisit}"; } }
        public bool Selected { get; set; }
        [JsonProperty("api")]
        public Opentok Api { get; set; }
    }
    // A consultation as the list and the sessions hold it, with the video service's session.
    public class VideoConsult : Clinical6SDK.Helpers.Consultation
    {
        public new bool Selected { get; set; }

        public Opentok Api { get; set; }
    }

    public class VideoConsults
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// VideosConsults has no JsonProperty, so it binds only to a key that matches its own name.
        /// </summary>
        public List<VideoConsult> VideosConsults { get; set; }
        [JsonProperty("data")]
        public VideoConsult[] Data { get; set; }
        [JsonProperty("included")]
        public video_consultation_participants[] Included { get; set; }
    }
    public class VideoAttributes
    {
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("start_at")]
        public DateTime? start_at { get; set; }
        /// <summary>
        /// These fields have no attribute and bind by their own snake_case names.
        /// </summary>
        public DateTime? end_at { get; set; }
        public string status { get; set; }
        public string session_identity { get; set; }
        public DateTime? confirmed_at { get; set; }
        public DateTime? deleted_at { get; set; }
        public DateTime? created_at { get; set; }
        public DateTime? updated_at { get; set; }
    }
    public class video_consultation_participants
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("video_consultation_participants")]
        public video_consultation_participants Participants { get; set; }
        [JsonProperty("data")]
        public video_consultation_participants[] Data { get; set; }
    }
    public class Opentok
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("api")]
        public string OpentokAPI { get; set; }
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
    }
}
