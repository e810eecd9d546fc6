/*
 * Backs the screen that opens a flow process for one patient, listing the patient's earlier
 * completed submissions and offering to start a new one. Initialisation reads the user id, flow
 * summary and title from the init values, then looks up an optional upload flow process before
 * loading the completed flows, so the load can include upload results. Completed flows from both
 * sources are merged, numbered newest first into PreviousListItem rows and pushed into
 * PreviousCrfs. Choosing a row opens the completed-flow screen for non-upload rows only.
 */
using System;
using Xamarin.Forms.Clinical6.Core.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Helpers;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{

	public class FlowProcessSplashViewModel : BaseViewModel<FlowProcessInitValues>
	{
		/// <summary>
		/// These fields are set during initialisation and read by the load, upload and selection
		/// methods; they are empty until InitImplementation has run.
		/// </summary>
		public readonly IFlowProcessService _flowProcessService;
        public IHavePermanentLink _flowSummary;
        string _flowTitle;


        public int _patientId;
        public FileUploadParams _fileUploadParams;


        Color _HeaderColor;

        bool CanGotoUploadParams() => _fileUploadParams != null;

        public ActionTracker LoadPreviousCrfAnswers { get; }
        public ActionTracker<PreviousListItem> SelectCrfAction { get; }
        public ActionTracker GetUploadFlowProcessAction { get; }
        /// <summary>
        /// The page shows as busy only while the previous answers are loading.
        /// </summary>
        public override BusyTracker PageBusy
            => LoadPreviousCrfAnswers;
        public ActionTracker UploadFlowProcess { get; }

        public FlowProcessSplashViewModel(INavigationService navigationService, IFlowProcessService flowProcessService) : base(navigationService)
        {
            _flowProcessService = flowProcessService;
            PreviousCrfs = new ObservableRangeCollection<PreviousListItem>();
            // Each public action is backed by a tracker around one method; only UploadFlowProcess
            // gets a can-execute check, which holds while upload parameters are present.
            LoadPreviousCrfAnswers = new ActionTracker(LoadPreviousAnswers, null, ActionTracker<object>.IgnoreErrors, null);
            CreateFlowProcess = new ActionTracker(GotoCreateFlowProcess, null, ActionTracker<object>.IgnoreErrors, null);
            SelectCrfAction = new ActionTracker<PreviousListItem>(SelectCrf, null, ActionTracker<object>.IgnoreErrors, null);
            GetUploadFlowProcessAction = new ActionTracker(GetUploadFlowProcess, null, ActionTracker<object>.IgnoreErrors, null);
            UploadFlowProcess = new ActionTracker(GotoUploadFlowProcess, CanGotoUploadParams, ActionTracker<object>.IgnoreErrors, null);
        }

        public virtual string FlowTitle
        {
            get => _flowTitle;
            set => SetProperty(ref _flowTitle, value);
        }

        public virtual ActionTracker CreateFlowProcess { get; }

        public virtual ObservableRangeCollection<PreviousListItem> PreviousCrfs { get; }

        public virtual async Task GotoCreateFlowProcess()
        {
            await Navigation.Push<FlowProcessViewModel, FlowProcessInitValues>(InitParam);
        }

        public virtual async Task GotoUploadFlowProcess()
        {
            if (_fileUploadParams == null)
                return;
        }

        public virtual async Task LoadPreviousAnswers()
        {
            // The main query is started before the upload query is awaited, so both requests run
            // at the same time.
            var answersTask = _flowProcessService.GetCompletedFlows(_flowSummary, _patientId);
            IEnumerable<CompletedFlowSummary> results;

            if (_fileUploadParams != null)
            {
                var uploadedAnswers = await _flowProcessService.GetCompletedFlows(_fileUploadParams.FlowProcess, _patientId);
                var answers = await answersTask;
                // Upload results come first, and Union drops any summary that compares equal to
                // one already included.
                results = uploadedAnswers.Union(answers);
            }
            else
            {
                results = await answersTask;
            }

            var previousAnswerListItems = ConvertToPreviousCrfListItems(results);

            // The sequence is lazy, so the rows are built only when ReplaceRange enumerates it.
            PreviousCrfs.ReplaceRange(previousAnswerListItems);
        }

        /// <summary>
        /// Gets the upload flow process.
        /// </summary>
        /// <returns>The upload flow process.</returns>
        public virtual async Task GetUploadFlowProcess()
        {
            // The can-execute state is refreshed here because CanGotoUploadParams depends on the
            // field just assigned.
            _fileUploadParams = await _flowProcessService.GetUploadFlowProcess(_flowSummary, _patientId);
            ((Command)UploadFlowProcess.Command).ChangeCanExecute();
        }

        public virtual IEnumerable<PreviousListItem> ConvertToPreviousCrfListItems(IEnumerable<CompletedFlowSummary> answers)
        {
            var matchingResultCount = answers.Count();
            // A single answer gets the two-argument row, whose label ends in 1. With three
            // answers, the rows run newest first and are labelled 3, 2 and 1. With no answers, the
            // loop yields nothing.
            if (matchingResultCount == 1)
            {
                var answer = answers.First();
                yield return new PreviousListItem(answer, FlowTitle);
            }
            else
            {
                var counter = matchingResultCount;
                foreach (var answer in answers.OrderByDescending(a => a.SubmittedAt))
                {
                    yield return new PreviousListItem(answer, FlowTitle, counter);
                    counter--;
                }
            }
        }

        public virtual async Task SelectCrf(PreviousListItem crf)
        {
            // Rows flagged as uploads use the upload flow process as their summary; this is null
            // when no upload parameters were loaded.
            var model = new CompletedFlowProcessViewModel.InitValues
            {
                FlowTitle = crf.PreviousAnswer.FlowProcessName,
                CompletedFlowId = crf.PreviousAnswerId,
                PatientId = _patientId,
                FlowSummary = crf.IsUpload ? _fileUploadParams?.FlowProcess : _flowSummary
            };

            // When the upload summary is missing, the main flow summary is used instead.
            if (model.FlowSummary == null)
            {
                model.CompletedFlowId = crf.PreviousAnswerId;
                model.FlowSummary = _flowSummary;
            }

            // Upload rows build the model but do not navigate.
            if (!crf.IsUpload)
                await Navigation.Push<CompletedFlowProcessViewModel, CompletedFlowProcessViewModel.InitValues>(model);
        }


        public Color HeaderColor { get => _HeaderColor; set => SetProperty(ref _HeaderColor, value); }

        protected override async Task InitImplementation()
        {
            // Missing init values, a user id of zero or less, or a missing summary closes the page
            // without loading anything.
            if (InitParam == null
                || InitParam.UserId <= 0
                || InitParam.Summary == null
            )
            {
                await Navigation.Pop();
                return;
            }

            _patientId = InitParam.UserId;
            _flowSummary = InitParam.Summary;
            FlowTitle = InitParam.FlowTitle;

            // This must finish first, because LoadPreviousAnswers reads _fileUploadParams to
            // decide whether to merge upload results.
            await GetUploadFlowProcessAction.Run();
            await LoadPreviousCrfAnswers.Run();
        }

        /// <summary>
        /// One row in the history list, built either from a sub-task summary or from a completed
        /// flow summary with an optional sequence number.
        /// </summary>
        public class PreviousListItem
        {
            System.Globalization.CultureInfo _cultureInfo;

            public PreviousListItem(SubTaskSummary subTaskSummary)
            {
                TitleLabel = subTaskSummary.IncludedData.Attributes.Title;
                Name = subTaskSummary.IncludedData.Attributes.Name;
                // Default to a label if one was not given in the server config
                if (string.IsNullOrEmpty(subTaskSummary.IncludedData.Attributes.Label))
                {
                    Label = TitleLabel;
                }
                else
                {
                    Label = subTaskSummary.IncludedData.Attributes.Label;
                }

                // After the fallback, TitleLabel always ends up equal to Label.
                TitleLabel = Label;
                _cultureInfo = AppHelpers.GetCultureInfoSafely();
                // If the resolved time does not parse, submittedDate stays at DateTime.MinValue,
                // and that value is what gets formatted.
                DateTime.TryParse(subTaskSummary.Task.Attributes.ResolvedAt, out DateTime submittedDate);
                SubmittedDateFormat = $"{AppHelpers.Localized("FlowProcessSplashViewModelDateText")} {submittedDate.ToString("dd MMM yyyy", _cultureInfo)} |  {AppHelpers.Localized("FlowProcessSplashViewModelTimeText")} {submittedDate.ToString("hh:mmtt", _cultureInfo)}";
                SubmittedDate = $"{submittedDate.ToString("dd MMM yyyy", _cultureInfo)} | {submittedDate.ToString("hh:mm tt", _cultureInfo)}";
                SubTaskSummary = subTaskSummary;
            }

            public PreviousListItem(CompletedFlowSummary previousAnswer, string nameOfMainProcess)
            {
                PreviousAnswer = previousAnswer;
                // A completed flow counts as an upload whenever its process name differs from the
                // main flow title.
                IsUpload = previousAnswer.FlowProcessName != nameOfMainProcess;
                Label = previousAnswer.FlowProcessName;

                _cultureInfo = AppHelpers.GetCultureInfoSafely();
                SubmittedDateLabel = DateHelper.ToLocalDateTimeLabel(previousAnswer.SubmittedAt);
                PreviousAnswerId = previousAnswer.CompletedFlowSummaryId;
                TitleLabel = previousAnswer.FlowProcessName;
                var x = previousAnswer.SubmittedAt.ToLocalTime();

                SubmittedDateFormat = $"{AppHelpers.Localized("FlowProcessSplashViewModelDateText")} {x.ToString("dd MMM yyyy", _cultureInfo)} |  {AppHelpers.Localized("FlowProcessSplashViewModelTimeText")} {x.ToString("hh:mmtt", _cultureInfo)}";
                SubmittedDate = $"{x.ToString("dd MMM yyyy", _cultureInfo)} | {x.ToString("hh:mmtt", _cultureInfo)}";

                // The interpolated constant makes the label the process name followed by " 1",
                // which overrides the plain name set above.
                Label = $"{previousAnswer.FlowProcessName} {1}";
            }

            /// <summary>
            /// The base constructor runs first, and then the label's trailing number is replaced by
            /// the counter.
            /// </summary>
            public PreviousListItem(CompletedFlowSummary previousAnswer, string nameOfMainProcess, int counter)
                : this(previousAnswer, nameOfMainProcess)
            {
                TitleLabel = previousAnswer.FlowProcessName;
                _cultureInfo = AppHelpers.GetCultureInfoSafely();
                var x = previousAnswer.SubmittedAt.ToLocalTime();
                SubmittedDateFormat = $"{AppHelpers.Localized("FlowProcessSplashViewModelDateText")} {x.ToString("dd MMM yyyy", _cultureInfo)} |  {AppHelpers.Localized("FlowProcessSplashViewModelTimeText")} {x.ToString("hh:mmtt", _cultureInfo)}";
                SubmittedDate = $"{x.ToString("dd MMM yyyy", _cultureInfo)} | {x.ToString("hh:mmtt", _cultureInfo)}";
                Label = $"{previousAnswer.FlowProcessName} {counter}";
            }

            public SubTaskSummary SubTaskSummary { get; }

            public CompletedFlowSummary PreviousAnswer { get; }

            public bool IsUpload { get; set; }

            public string Label { get; }

            public string TitleLabel { get; }

            public string Name { get; }

            public string SubmittedDateFormat { get; }

            public string SubmittedDate { get; }

            public string SubmittedDateLabel { get; }

            public int PreviousAnswerId { get; }

            /// <summary>
            /// Name is set only by the sub-task constructor, so rows built from completed flows
            /// return null here when the setting is on.
            /// </summary>
            public string HistoryLabel => Settings.GetBoleanProperty("useNameForActivityHistory") ? Name : TitleLabel;
        }
    }


}
