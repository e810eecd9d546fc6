/*
 * Pairs each input of a finished step with its answer, looked up by input id in the collected
 * values. HasInputs is true when at least one input has a non-empty answer.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class CompletedFlowStep
    {
        public FlowStep Step;
        public IDictionary<int, string> Values;

        public string Title { get; }

        public IReadOnlyList<CompletedFlowInput> Inputs { get; }
        public bool HasInputs => Inputs.Any(i => i.HasValue);

        public CompletedFlowStep(FlowStep step, IDictionary<int, string> values)
        {
            Step = step;
            Title = step.Title;
            Values = values;
            Inputs = step.Inputs.Select(i => new CompletedFlowInput(i.Title, values.GetOrDefault(i.Id))).ToList();
        }
    }
}
