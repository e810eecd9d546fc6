/*
 * Shows the answers of one completed flow process: reads the flow and the saved answers, and keeps
 * the steps that hold an answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class CompletedFlowProcessViewModel : BaseViewModel<CompletedFlowProcessViewModel.InitValues>
    {
        protected readonly IFlowProcessService _flowProcessService;
        /// <summary>
        /// Copied from InitParam in InitImplementation and read by LoadFlowProcess.
        /// </summary>
        protected IHavePermanentLink _flowSummary;
        protected int _patientId;
        protected int _completedFlowId;
        string _flowTitle;
        IList<CompletedFlowStep> _flowSteps = new List<CompletedFlowStep>();
        bool _noFlowSteps;

        public class InitValues
        {
            public string FlowTitle { get; set; }
            public int CompletedFlowId { get; set; }
            public int PatientId { get; set; }
            public IHavePermanentLink FlowSummary { get; set; }
            public string SubmittedDate { get; set; }
        }

        public CompletedFlowProcessViewModel(INavigationService navigationService, IFlowProcessService flowProcessService)
            : base(navigationService)
        {
            _flowProcessService = flowProcessService;
            // LoadAction runs LoadFlowProcess, and PageBusy returns this same tracker, so the
            // page's busy indicator follows the load.
            LoadAction = new ActionTracker(LoadFlowProcess);
        }

        public ActionTracker LoadAction { get; }

        public override BusyTracker PageBusy => LoadAction;

        public string FlowTitle { get => _flowTitle; set => SetProperty(ref _flowTitle, value); }

        /// <summary>
        /// Each new list also sets NoFlowSteps; for example, an empty list makes it true.
        /// </summary>
        public IList<CompletedFlowStep> FlowSteps { get => _flowSteps; set => SetProperty(ref _flowSteps, value, onChanged: () => NoFlowSteps = value.Count == 0); }

        public bool NoFlowSteps { get => _noFlowSteps; set => SetProperty(ref _noFlowSteps, value); }

        protected override async Task InitImplementation()
        {
            if (InitParam == null)
            {
                // With no parameter there is nothing to show, so the page is closed.
                await Navigation.Pop();
                return;
            }
            _flowSummary = InitParam.FlowSummary;
            _patientId = InitParam.PatientId;
            _completedFlowId = InitParam.CompletedFlowId;
            FlowTitle = InitParam.FlowTitle;
            // Runs after the fields are set, because LoadFlowProcess reads them rather than
            // InitParam.
            await LoadAction.Run();
        }

        public virtual async Task LoadFlowProcess()
        {
            // With no summary or a completed-flow id of 0 or less, no request is made and
            // FlowSteps keeps its current list.
            if (_flowSummary == null || _completedFlowId <= 0)
                return;
            var completedFlow = await _flowProcessService.GetCompletedFlow(_flowSummary, _patientId, _completedFlowId);
            // Only steps with inputs are kept: for 4 steps of which 1 has inputs, one is shown. A
            // null result becomes an empty list, which sets NoFlowSteps.
            FlowSteps = completedFlow?.Where(s => s.HasInputs).ToList() ?? new List<CompletedFlowStep>();
        }
    }
}
