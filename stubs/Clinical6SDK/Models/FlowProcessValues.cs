/*
 * Stand-in for the client SDK: the kinds of question and input style a flow step asks with, and
 * the answers saved for a flow process (keyed by input id).
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Clinical6SDK.Models
{
    public enum FlowQuestionType
    {
        Text,
        SingleChoice,
        MultipleChoice,
        // Another name for a choice with several answers.
        Choice = MultipleChoice,
        Numeric,
        Date,
        Agreement,
        // Text the step shows; it takes no answer.
        StaticText
    }

    public enum FlowInputStyle
    {
        Default,
        RadioButtons,
        Checkboxes,
        DropDown,
        // A small list of units ahead of the value it applies to ("selector").
        Selecthor,
        Range,
        RangeWithoutNumbers,
        Scale,
        TextArea,
        Time
    }

    public static class FlowTypeExtensions
    {
        // "single_choice" gives SingleChoice; an unknown or empty name gives Text.
        public static FlowQuestionType AsFlowQuestionType(this string name)
        {
            return Enum.TryParse((name ?? string.Empty).Replace("_", string.Empty), true, out FlowQuestionType type) ? type : FlowQuestionType.Text;
        }

        // "radio_buttons" gives RadioButtons, "selector" Selecthor; an unknown or empty name gives Default.
        public static FlowInputStyle AsFlowInputStyle(this string name)
        {
            if (name == "selector")
                return FlowInputStyle.Selecthor;
            return Enum.TryParse((name ?? string.Empty).Replace("_", string.Empty), true, out FlowInputStyle style) ? style : FlowInputStyle.Default;
        }
    }

    public class DataCollectionFlowProcessValues
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } = "data_collection__flow_process_values";

        // The answers: input id to value (text, or a list of choice codes).
        [JsonExtensionData]
        public IDictionary<string, JToken> Attributes { get; set; }
    }
}
