/*
 * Maps a flow process record from JSON and adds display helpers for a card. The JSON-mapped fields
 * are the ones with JsonProperty attributes; Task, ImageTask and ButtonTitle have none. ImageFlow
 * and DescriptionFlow are read-only and prefer values already set, falling back to defaults.
 */
using System;
using Clinical6SDK.Helpers;
using Clinical6SDK.Models;
using Newtonsoft.Json;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace RalveRa.Models
{
    public class FlowItemModel: IJsonApiModel
    {
        string _imageTask;
        string _buttonTitle;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("initial_step_id")]
        public int IntialStep { get; set; }

        [JsonProperty("owner_type")]
        public string OwnerType { get; set; }

        [JsonProperty("permanent_link")]
        public string PermanentLink { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public StudySubTaskOccurrence Task { get; set; }

        public string ImageTask
        {
            get
            {
                return _imageTask;
            }
            set
            {
                if (_imageTask != value)
                {
                    _imageTask = value;
                }
            }
        }

        public string ButtonTitle
        {
            get
            {
                return _buttonTitle;
            }
            set
            {
                if (_buttonTitle != value)
                {
                    _buttonTitle = value;
                }
            }
        }

        /// <summary>
        /// Returns ImageTask when it is non-empty. Otherwise it matches Name after ToUpper, so
        /// "Temperature Recording" yields "cardimageflowa".
        /// </summary>
        public string ImageFlow
        {
            get
            {
                if (!string.IsNullOrEmpty(ImageTask))
                {
                    return ImageTask;
                }
                else
                {
                    string image = string.Empty;
                    // Name must not be null on this path, because ToUpper is called on it
                    // directly.
                    switch (Name.ToUpper())
                    {
                        case "TEMPERATURE RECORDING":
                            image = "cardimageflowa";
                            break;

                        case "ISS QUESTIONNAIRE":
                            image = "cardimageflowb";
                            break;

                        case "WPAI QUESTIONNAIRE":
                            image = "cardimageflowe";
                            break;

                        // These two names share the key "cardimageflowg" with any name that
                        // matches no case, including an empty Name.
                        case "DAILY DIARY":
                        case "ILI SYMPTOM SURVEILLANCE":
                        default:
                            image = "cardimageflowg";
                            break;
                    }
                    return image;
                }
            }
        }

        /// <summary>
        /// Falls back to the localized "NotAvailable" text when Description is null or empty.
        /// </summary>
        public string DescriptionFlow
        {
            get
            {
                if (!string.IsNullOrEmpty(Description))
                {
                    return Description;
                }
                else
                {
                    return AppHelpers.Localized("NotAvailable");
                }
            }
        }

        /// <summary>
        /// A null Id is left out of the serialized JSON, so a new record is sent without an id.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }

        /// <summary>
        /// The default lets a new instance serialize with this type without the caller setting it.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = "data_collection__flow_processes";
    }
}
