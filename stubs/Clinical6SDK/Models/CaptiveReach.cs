/*
 * Stand-in for the client SDK: the image of a menu entry, and a participant's appointment.
 */
using System;
using Newtonsoft.Json;

namespace Clinical6SDK.Models
{
    public class MobileMenuImage
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }

    public class Appointment
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "appointments";

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }
    }
}
