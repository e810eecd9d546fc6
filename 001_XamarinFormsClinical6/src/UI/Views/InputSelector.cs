/*
 * Makes the field a step input is answered with, by its kind of question and style, and the views
 * around the fields (a summary text, the stack that holds them).
 */
using System.Collections.Generic;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI.Controls;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    /// <summary>
    /// Chooses a field by QuestionType first and Style second. FlowLayout.BuildInputUI maps each
    /// input through MakeInputView and stacks the results with MakeInputContainer.
    /// </summary>
    public static class InputSelector
    {
        public static View MakeInputView(StepInput input)
        {
            switch (input.QuestionType)
            {
                // Both choice question types share one style switch: the drop-down styles give the
                // drop-down, the range styles a slider, and any other style the picker.
                case FlowQuestionType.SingleChoice:
                case FlowQuestionType.MultipleChoice:
                    switch (input.Style)
                    {
                        case FlowInputStyle.DropDown:
                        case FlowInputStyle.Selecthor:
                            return new FlowFieldRangeDropDown(input);
                        case FlowInputStyle.Range:
                        case FlowInputStyle.RangeWithoutNumbers:
                            return MakeRange(input);
                        default:
                            return new FlowFieldPicker(input);
                    }
                // A numeric answer uses a slider for the range styles, the scale control for
                // Scale, and a text field for any other style.
                case FlowQuestionType.Numeric:
                    switch (input.Style)
                    {
                        case FlowInputStyle.Range:
                        case FlowInputStyle.RangeWithoutNumbers:
                            return MakeRange(input);
                        case FlowInputStyle.Scale:
                            return new FlowFieldScale(input);
                        default:
                            return new FlowFieldText(input);
                    }
                case FlowQuestionType.Date:
                    // The cast gives both branches of the conditional one type; only the Time
                    // style gets the extended picker.
                    return input.Style == FlowInputStyle.Time ? (View)new FlowFieldDatePickerExtended(input) : new FlowFieldDatePicker(input);
                case FlowQuestionType.Agreement:
                    // The plain checkbox is used only when both Body and Instructions are null or
                    // empty; if either has text, the agree variant is used.
                    return string.IsNullOrEmpty(input.Body) && string.IsNullOrEmpty(input.Instructions) ? (View)new FlowFieldCheckbox(input) : new FlowFieldCheckboxAgree(input);
                case FlowQuestionType.StaticText:
                    // Title is used only when Body is null; an empty Body is still shown as is.
                    return new FlowFieldStaticText { Text = input.Body ?? input.Title, LineBreakMode = LineBreakMode.WordWrap };
                // Any other question type becomes text entry, which is multi-line when the style
                // is TextArea.
                default:
                    return input.Style == FlowInputStyle.TextArea ? (View)new FlowFieldTextArea(input) : new FlowFieldText(input);
            }
        }

        // A slider: the tall scale when the step asks for it; the ticked one for a number-less range or
        // one with tick marks; else the plain one.
        static View MakeRange(StepInput input)
        {
            // A vertical range takes precedence over the style and tick settings.
            if (input.IsVertical)
                return new FlowFieldRangeV(input);
            // For example, Range with TickMajorInterval 0 gives FlowFieldRange, Range with
            // TickMajorInterval 5 gives FlowFieldRangeH, and RangeWithoutNumbers always gives
            // FlowFieldRangeH.
            return input.Style == FlowInputStyle.RangeWithoutNumbers || input.TickMajorInterval > 0 ? (View)new FlowFieldRangeH(input) : new FlowFieldRange(input);
        }

        public static View MakeInputSummary(string text)
        {
            return new FlowFieldSummaryText(text);
        }

        public static View MakeInputContainer(IEnumerable<View> inputs)
        {
            var stack = new StackLayout { Spacing = 16 };
            // Views keep the order of the sequence, which FlowLayout has already sorted by
            // SortOrder.
            foreach (var input in inputs)
                stack.Children.Add(input);
            return stack;
        }
    }
}
