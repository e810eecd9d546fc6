/*
 * A flow process as the study API sends it: its steps, each with its inputs (questions, choices,
 * validation) and its paths to the next step.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class FlowProcessDto
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// The JSON:API resource type, prefilled so a new object sent to the API carries it without
        /// being set.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = "data_collection__flow_processes";

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("permanent_link")]
        public string PermanentLink { get; set; }

        /// <summary>
        /// The Id of the step in Steps that the flow starts at.
        /// </summary>
        [JsonProperty("initial_step_id")]
        public int InitialStepId { get; set; }

        /// <summary>
        /// Steps refer to each other by Id through their paths, not by position in this list.
        /// </summary>
        [JsonProperty("steps")]
        public List<FlowStepDto> Steps { get; set; }
    }

    public class FlowStepDto
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("footer")]
        public string Footer { get; set; }

        [JsonProperty("help_text")]
        public string HelpText { get; set; }

        [JsonProperty("content_type")]
        public string ContentType { get; set; }

        /// <summary>
        /// False when the API leaves the key out.
        /// </summary>
        [JsonProperty("show_progress_bar")]
        public bool ShowProgressBar { get; set; }

        [JsonProperty("slider_orientation")]
        public string SliderOrientation { get; set; }

        [JsonProperty("image")]
        public FlowImageDto FlowImage { get; set; }

        /// <summary>
        /// Keeps the empty list when "paths" is missing, so callers can loop over it; InputsDto has
        /// no such default and stays null when missing.
        /// </summary>
        [JsonProperty("paths")]
        public List<FlowPathDto> PathsDto { get; set; } = new List<FlowPathDto>();

        [JsonProperty("inputs")]
        public List<FlowInputDto> InputsDto { get; set; }
    }

    public class FlowImageDto
    {
        [JsonProperty("original")]
        public string Original { get; set; }
    }

    /// <summary>
    /// One way out of a step, shown under ButtonName; NextDtoSteps lists the steps it may lead to.
    /// </summary>
    public class FlowPathDto
    {
        [JsonProperty("button_name")]
        public string ButtonName { get; set; }

        [JsonProperty("capture")]
        public bool Capture { get; set; }

        /// <summary>
        /// An empty array when "steps" is missing, never null then.
        /// </summary>
        [JsonProperty("steps")]
        public FlowPathNextDto[] NextDtoSteps { get; set; } = new FlowPathNextDto[0];
    }

    /// <summary>
    /// A possible next step: Step is the Id of a FlowStepDto, and Condition holds the tests that go
    /// with it.
    /// </summary>
    public class FlowPathNextDto
    {
        [JsonProperty("step")]
        public int Step { get; set; }

        [JsonProperty("conditions")]
        public List<NextConditionDto> Condition { get; set; }
    }

    public class NextConditionDto
    {
        // The id of the input the condition reads.
        [JsonProperty("criteria")]
        public string Criteria { get; set; }

        /// <summary>
        /// Operator and Value are kept as the API's strings, e.g. an operator with the value "3"
        /// compared against the input named by Criteria.
        /// </summary>
        [JsonProperty("operator")]
        public string Operator { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class FlowInputDto
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("question_type")]
        public string QuestionType { get; set; }

        [JsonProperty("style")]
        public string Style { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("instructions")]
        public string Instructions { get; set; }

        /// <summary>
        /// The input's code, which the API returns as sent.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("storage_attribute")]
        public string StorageAttribute { get; set; }

        /// <summary>
        /// False when the key is missing, so an input is optional unless the API says otherwise.
        /// </summary>
        [JsonProperty("required")]
        public bool Required { get; set; }

        [JsonProperty("validation_expression")]
        public string ValidationExpression { get; set; }

        /// <summary>
        /// Prefilled so Celsius and Fahrenheit are never null when the API sends no validation
        /// object.
        /// </summary>
        [JsonProperty("validation_details")]
        public FlowValidation ValidationDetails { get; set; } = new FlowValidation();

        [JsonProperty("choices")]
        public List<FlowInputChoiceDto> ChoicesDto { get; set; }

        /// <summary>
        /// Min and Max are strings, as the API sends them, not numbers.
        /// </summary>
        [JsonProperty("min")]
        public string Min { get; set; }

        [JsonProperty("max")]
        public string Max { get; set; }

        [JsonProperty("min_label")]
        public string MinLabel { get; set; }

        [JsonProperty("max_label")]
        public string MaxLabel { get; set; }

        [JsonProperty("mid_label")]
        public string MidLabel { get; set; }

        /// <summary>
        /// The slider step, from "interval"; 0 when missing, like the tick intervals below.
        /// </summary>
        [JsonProperty("interval")]
        public double Interval { get; set; }

        [JsonProperty("tick_label_interval")]
        public double TickLabelInterval { get; set; }

        [JsonProperty("tick_major_interval")]
        public double TickMajorInterval { get; set; }

        [JsonProperty("tick_minor_interval")]
        public double TickMinorInterval { get; set; }
    }

    public class FlowInputChoiceDto
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }

    public class FlowValidation
    {
        // Date limits, e.g. { "value": "current", "subtract": { "year": 18 } }.
        [JsonProperty("min")]
        public Date Min { get; set; }

        [JsonProperty("max")]
        public Date Max { get; set; }

        // Time limits such as "08:00".
        [JsonProperty("min_value")]
        public object MinValue { get; set; }

        [JsonProperty("max_value")]
        public object MaxValue { get; set; }

        [JsonProperty("max_input")]
        public double MaxInput { get; set; }

        /// <summary>
        /// Temperature bounds per unit; both are 0 when the API leaves them out.
        /// </summary>
        [JsonProperty("celsius")]
        public FlowValueRange Celsius { get; set; } = new FlowValueRange();

        [JsonProperty("fahrenheit")]
        public FlowValueRange Fahrenheit { get; set; } = new FlowValueRange();
    }

    public class FlowValueRange
    {
        [JsonProperty("min")]
        public float Min { get; set; }

        [JsonProperty("max")]
        public float Max { get; set; }
    }
}
