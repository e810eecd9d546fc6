/*
 * A flow process as the participant walks it: its steps by id, the step shown now and the steps
 * passed on the way there (so going back returns along the same path).
 */
using System.Collections.Generic;
using System.Linq;
using Clinical6SDK.Models;
using Xamarin.Forms.Clinical6.Core.Models;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class FlowProcess
    {
        readonly List<FlowStep> _steps;
        readonly Stack<FlowStep> _passed = new Stack<FlowStep>();

        // A one-step flow for trying the screens without the server.
        public FlowProcess()
        {
            Name = "Mock FlowProcess Name";
            _steps = new List<FlowStep> { new FlowStep() };
            CurrentStep = _steps[0];
            CurrentStep.IsFirstStep = true;
        }

        public FlowProcess(FlowProcessDto dto)
        {
            Id = dto.Id;
            Name = dto.Name;
            PermanentLink = dto.PermanentLink;
            _steps = (dto.Steps ?? new List<FlowStepDto>()).Select((step, index) => new FlowStep(step, index)).ToList();
            CurrentStep = _steps.FirstOrDefault(s => s.Id == dto.InitialStepId) ?? _steps.FirstOrDefault();
            if (CurrentStep != null)
                CurrentStep.IsFirstStep = true;
        }

        public int Id { get; }
        public string Name { get; }
        public string PermanentLink { get; }
        public FlowDataGroup FlowDataGroup { get; set; }
        public FlowStep CurrentStep { get; private set; }
        public IEnumerable<FlowStep> AllSteps => _steps;

        // The steps passed, first one first, then the current step.
        public IEnumerable<FlowStep> VisitedSteps => _passed.ToArray().Reverse().Concat(CurrentStep == null ? new FlowStep[0] : new[] { CurrentStep });

        // How far along the flow the current step is, from 0 to 1.
        public double Progress => _steps.Count == 0 ? 0 : (double)(_passed.Count + 1) / _steps.Count;

        // Whether the path of the button leads to another step.
        public bool HasAnotherStep(string buttonName)
        {
            return NextStep(buttonName) != null;
        }

        public bool GotoNextStep(string buttonName)
        {
            var next = NextStep(buttonName);
            if (next == null)
                return false;
            _passed.Push(CurrentStep);
            CurrentStep = next;
            return true;
        }

        public bool GotoPreviousStep()
        {
            if (_passed.Count == 0)
                return false;
            CurrentStep = _passed.Pop();
            return true;
        }

        FlowStep NextStep(string buttonName)
        {
            if (CurrentStep?.Paths == null || !CurrentStep.Paths.Any(p => p.ButtonName == buttonName))
                return null;
            var nextId = CurrentStep.NextStepId(buttonName);
            return nextId.HasValue ? _steps.FirstOrDefault(s => s.Id == nextId.Value) : null;
        }
    }
}
