/*
 * Drives a multi-step survey flow on top of the base flow view model, adding draft saving, draft
 * reloading and time-entry rules for steps whose first input code is DD04.1 or DD05.1. GoForward
 * validates the current step, starts a background draft save, moves the local flow on and finishes
 * or pops at the end. SaveQuestionsAsDraftAsync blanks dependent time answers according to the
 * count answer before sending all answers, and CallbackAction runs on each step validation to keep
 * the start and end time inputs consistent. LoadPreviousAnswersAsync fetches a saved draft, writes
 * its values into the inputs, then replays GoForward up to the last answered step. The flags
 * _goingForward and _savingFlow stop a second call from starting while one is still running.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Clinical6SDK.Services;
using Clinical6SDK.Models;
using Clinical6SDK.Services.Requests;
using Xamarin.Forms.Clinical6.UI.Controls;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using RalveRa.Models;
using Xamarin.Essentials;

namespace RalveRa.ViewModels
{
    public class FlowProcessFillViewModel : Xamarin.Forms.Clinical6.Core.ViewModels.FlowProcessViewModel
    {
        #region Services

        public readonly ICacheService _cacheService;
        #endregion

        #region Commands

        /// <summary>
        /// Backing field for OnContinueFlowCommand, created on first access.
        /// </summary>
        Command _OnContinueFlowCommand;
        #endregion

        #region Tracker
        public ActionTracker GoContinueAction { get; }
        #endregion

        #region Constructors

        /// <summary>
        /// Starts each fill session with an empty title and no persisted StartDate, and turns the
        /// back option on.
        /// </summary>
        public FlowProcessFillViewModel(INavigationService navigationService, IDialogService dialogService, IFlowProcessService flowProcessService, ICacheService cacheService) : base(navigationService, dialogService, flowProcessService)
        {
            _cacheService = cacheService;

            FlowTitle = "";

            Application.Current.Properties["StartDate"] = null;

            // The save is not awaited, so the constructor returns before the properties reach
            // storage.
            _ = Application.Current.SavePropertiesAsync();

            IsBackAvailable = true;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Validates the current step, then either ends the flow or moves to the next step; a call
        /// that arrives while another is still running returns at once.
        /// </summary>
        protected override async Task GoForward(string buttonName)
        {
            if (_goingForward)
                return;

            _goingForward = true;

            try
            {
                // An empty name falls back to ForwardButtonName: Finish text or the step's own
                // text on the last step, otherwise the first path's text.
                if (string.IsNullOrEmpty(buttonName))
                {
                    buttonName = ForwardButtonName;
                }

                // A step that fails validation shows the error and stays where it is.
                if (!CurrentStep.Validate())
                {
                    await ShowValidationError();
                }
                else
                {
                    // With no next step for this button, the ili_symptom_surveillance_published
                    // flow just leaves the page; other flows are submitted through FinishFlow.
                    if (!Flow.HasAnotherStep(buttonName))
                    {
                        if (FlowSummary.PermanentLink == "ili_symptom_surveillance_published")
                        {
                            await Navigation.Pop();
                        }
                        else
                        {
                            await FinishFlow();
                        }
                    }
                    else
                    {
                        // The draft save runs on the thread pool and is not awaited, so a slow or
                        // failing save never holds up moving to the next step; its errors are only
                        // logged.
                        _= Task.Run(async () =>
                        {
                            try
                            {
                                await SaveDraftAsync(false);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        });

                        // Go forward at the local state flow.
                        if (Flow.GotoNextStep(buttonName))
                        {
                            // Update current step.
                            CurrentStep = Flow.CurrentStep;
                            // Removing before adding keeps the handler attached once, even when
                            // the same step is reached again.
                            CurrentStep.IsValidatedAction -= CallbackAction;
                            CurrentStep.IsValidatedAction += CallbackAction;
                        }

                        // In the ili_symptom_surveillance_published flow, arriving at step Id 32
                        // or 33 submits the flow at once and turns the back option off.
                        if((FlowSummary.PermanentLink == "ili_symptom_surveillance_published") && (CurrentStep.Id == 33 || CurrentStep.Id == 32))
                        {
                            IsBackAvailable = false;
                            await FinishFlow();
                        }
                    }
                }
            }
            finally
            {
                // Outside draft loading, the flag stays set for one more second, so a quick second
                // tap is ignored; during draft replay the delay is skipped to keep the replay
                // fast.
                if (!_loadingDraft)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }

                _goingForward = false;
            }
        }

        /// <summary>
        /// Saves every step's answers as a draft; returns early when saving is turned off or a save
        /// is still in progress.
        /// </summary>
        public override async Task SaveQuestionsAsDraftAsync()
        {
            try
            {
                if (_disableSaveAsDraft)
                {
                    return;
                }

                // The validation result is ignored here; the step is marked completed whether or
                // not it passed.
                CurrentStep.Validate();
                CurrentStep.Completed = true;

                if (_savingFlow)
                {
                    return;
                }

                _savingFlow = true;
                var response = new Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>();

                response.IsResponseSuccessful = true;

                // Copies the data group from the start parameters onto the flow, so the save below
                // goes to the same group.
                Flow.FlowDataGroup = InitParam.FlowDataGroup;

                await Task.Delay(TimeSpan.FromSeconds(0.3));
                Console.WriteLine("<<<<<< SaveQuestionsAsDraftAsync >>>>>>>");

                // For each DD04.1 or DD05.1 step: count "0" blanks every other input, and count
                // "1" blanks only the last input. For example, inputs [count "1", start "08:00",
                // end "09:00"] are saved as [count "1", start "08:00", end ""].
                foreach (FlowStep step in Flow.AllSteps)
                {
                    var firstInput = step.Inputs?.FirstOrDefault();
                    if (firstInput != null)
                    {
                        if (firstInput.Code == "DD04.1" || firstInput.Code == "DD05.1")
                        {
                            if (firstInput.Value == "0")
                            {
                                for (var i = 1; i < step.Inputs?.Count; i++)
                                {
                                    step.Inputs[i].Value = "";
                                }
                            }
                            else if (firstInput.Value == "1")
                            {
                                var lastInput = step.Inputs.LastOrDefault();
                                if (lastInput != null)
                                {
                                    lastInput.Value = "";
                                }
                            }
                        }
                    }
                }

                // Convert.ToInt32 throws on a non-numeric group Id; the catch below then clears
                // the flag, so later saves still run.
                await FlowProcessService.SaveAnswersAfDraft(FlowSummary, Flow, UserId, Convert.ToInt32(InitParam.FlowDataGroup.Id));

                await Task.Delay(TimeSpan.FromSeconds(0.6));
                // The flag is cleared only after the short delay, so a save requested during that
                // time is still dropped.
                _savingFlow = false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                _savingFlow = false;
            }
        }

        /// <summary>
        /// Re-run whenever the current step reports validation. For DD04.1 and DD05.1 steps it sets
        /// error messages and the required and enabled state of the start and end time inputs from
        /// the count answer. Being async void, it logs every exception itself.
        /// </summary>
        protected override async void CallbackAction()
        {
            try
            {
                OnPropertyChanged(nameof(Isvalidated));

                if (CurrentStep == null || CurrentStep.Inputs == null || CurrentStep.Inputs.Count <= 1)
                {
                    // The validation only applies to questions that have more than one input.
                    return;
                }

                var firstInput = CurrentStep.Inputs?.FirstOrDefault();

                // For a Selecthor first input, the chosen choice's Body is passed to the last
                // input's ChangeRange. int.Parse throws on a non-numeric value, which lands in the
                // catch.
                if (firstInput != null && firstInput.Isvalidated && firstInput.Style == FlowInputStyle.Selecthor)
                {
                    var selectedChoiceText = firstInput.Choices?.Where(c => c.Id == (int.Parse(firstInput?.Value))).FirstOrDefault()?.Body;
                    CurrentStep.Inputs.LastOrDefault().ChangeRange?.Invoke(selectedChoiceText);
                }

                var code = firstInput?.Code;

                if (code == "DD04.1" || code == "DD05.1")
                {
                    // The inputs other than the count are read as start time (first) and end time
                    // (last); if only one remains, both names refer to the same input.
                    var stepInputs = CurrentStep.Inputs?.Where(i => i.Code != code)?.ToList();

                    var numericInput = firstInput as NumericStepInput;

                    var startTime = stepInputs?.FirstOrDefault();
                    var endTime = stepInputs?.LastOrDefault();

                    // A value that cannot be parsed leaves its flag false, and the checks that
                    // follow then skip that value.
                    var parsedStartTime = TimeSpan.TryParse(startTime?.Value, out TimeSpan startTimeValue);
                    var parsedEndTime = TimeSpan.TryParse(endTime?.Value, out TimeSpan endTimeValue);

                    startTime.ErrorMessage = endTime.ErrorMessage = AppHelpers.Localized("TimeEntryValidationError");

                    // A missing or unparsable bound becomes TimeSpan.Zero. Adding it to new
                    // DateTime() turns it into a clock time, so 13:30 prints as "01:30 PM" and a
                    // missing bound prints as "12:00 AM".
                    TimeSpan.TryParse(startTime.ValidationDetails?.MinValue?.ToString(), out TimeSpan startMinTime);
                    TimeSpan.TryParse(startTime.ValidationDetails?.MaxValue?.ToString(), out TimeSpan startMaxTime);

                    TimeSpan.TryParse(endTime.ValidationDetails?.MinValue?.ToString(), out TimeSpan endMinTime);
                    TimeSpan.TryParse(endTime.ValidationDetails?.MaxValue?.ToString(), out TimeSpan endMaxTime);

                    // The localized template gets the lower bound as its first argument and the
                    // upper bound as its second; the end-time text is kept so it can be shown
                    // again below.
                    startTime.ErrorMessage = string.Format(startTime.ErrorMessage, ((new DateTime()) + (startMinTime)).ToString("hh:mm tt"), ((new DateTime()) + (startMaxTime)).ToString("hh:mm tt"));
                    var endTimeErrorMessage = string.Format(endTime.ErrorMessage, ((new DateTime()) + (endMinTime)).ToString("hh:mm tt"), ((new DateTime()) + (endMaxTime)).ToString("hh:mm tt"));
                    endTime.ErrorMessage = endTimeErrorMessage;

                    if (parsedStartTime)
                    {
                        // The parsed start time is handed to the end input as its DependentValue.
                        endTime.DependentValue = startTimeValue.ToString();
                    }

                    // An end before the start takes priority over the range check: start 14:00 and
                    // end 13:00 shows SprayValidationError, even if 13:00 lies inside the end
                    // input's range.
                    if (parsedStartTime && parsedEndTime && endTimeValue < startTimeValue)
                    {
                        endTime.ErrorMessage = AppHelpers.Localized("SprayValidationError");
                        endTime.IsErrorMessageVisible = true;
                    }
                    else if (parsedEndTime && (endTimeValue < endMinTime || endTimeValue > endMaxTime))
                    {
                        endTime.ErrorMessage = endTimeErrorMessage;
                        endTime.IsErrorMessageVisible = true;
                    }
                    else
                    {
                        endTime.IsErrorMessageVisible = false;
                    }

                    var timeControl1 = startTime.XFControl as FlowFieldDatePickerExtended;
                    var timeControl2 = endTime.XFControl as FlowFieldDatePickerExtended;

                    // The handler is detached here and added again at the end only if no handler
                    // is left, so it is not attached twice afterwards.
                    if(CurrentStep.IsValidatedAction != null)
                    {
                        CurrentStep.IsValidatedAction -= CallbackAction;
                    }

                    // Each time input that uses the extended date picker control re-checks its own
                    // min and max time.
                    if (timeControl1 != null)
                    {
                        await timeControl1.CheckMinMaxTime();
                    }

                    if (timeControl2 != null)
                    {
                        await timeControl2.CheckMinMaxTime();
                    }

                    // State from the count: all empty makes both times optional and enabled; "0"
                    // disables both and marks them valid; "1" requires the start and disables the
                    // end; any other count requires both.
                    if (string.IsNullOrEmpty(numericInput?.NumberText) && string.IsNullOrEmpty(startTime.Value) && string.IsNullOrEmpty(endTime.Value))
                    {
                        numericInput.Isvalidated = false; startTime.Isvalidated = endTime.Isvalidated = startTime.IsEnabled = endTime.IsEnabled = true; startTime.IsErrorMessageVisible = endTime.IsErrorMessageVisible = false; startTime.Required = endTime.Required = false;
                    }
                    else if (numericInput?.NumberText == "0")
                    {
                        startTime.Required = endTime.Required = startTime.IsEnabled = endTime.IsEnabled = endTime.IsErrorMessageVisible = startTime.IsErrorMessageVisible = false; startTime.Isvalidated = endTime.Isvalidated = true;
                        OnPropertyChanged(nameof(Isvalidated));
                    }
                    else if (numericInput?.NumberText == "1")
                    {
                        startTime.Required = true; startTime.IsEnabled = true; endTime.Required = endTime.IsErrorMessageVisible = endTime.IsEnabled = false;
                        endTime.Isvalidated = true; OnPropertyChanged(nameof(Isvalidated));
                    }
                    else
                    {
                        startTime.Required = endTime.Required = true; startTime.IsEnabled = endTime.IsEnabled = true;
                    }

                    if (CurrentStep.IsValidatedAction == null)
                    {
                        CurrentStep.IsValidatedAction += CallbackAction;
                    }

                    numericInput = null;
                    startTime = null;
                    endTime = null;
                    timeControl1 = null;
                    timeControl2 = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"CallbackAction Exception: {e}");
            }

        }
        #endregion

        #region Commmands Methods

        /// <summary>
        /// Handler for OnContinueFlowCommand; any exception from GoForward goes to HandleError
        /// instead of escaping the async void method.
        /// </summary>
        async void ExecuteContinueFlowCommand(object obj)
        {
            try
            {
                await GoForward(obj?.ToString());
            }
            catch (Exception e)
            {
                await HandleError(e);
            }
        }
        #endregion

        #region Propierties General

        /// <summary>
        /// The command parameter becomes the button name through ToString; a null parameter leads
        /// GoForward to use ForwardButtonName.
        /// </summary>
        public Command OnContinueFlowCommand => _OnContinueFlowCommand ?? (_OnContinueFlowCommand = new Command<object>(ExecuteContinueFlowCommand));

        /// <summary>
        /// Always false in this view model, whatever step is showing.
        /// </summary>
        public override bool CanGoBack
        {
            get { return false; }
        }

        /// <summary>
        /// Null with no current step. On the last step it is the step's NextButtonText or the
        /// localized Finish text; otherwise it is the first path's NextButtonText.
        /// </summary>
        public override string ForwardButtonName
        {
            get
            {
                if (CurrentStep == null)
                {
                    return null;
                }

                if (CurrentStep.IsLastStep)
                {
                    if (string.IsNullOrEmpty(CurrentStep.NextButtonText))
                    {
                        return AppHelpers.Localized("FinishText");
                    }
                    else
                    {
                        return CurrentStep.NextButtonText;
                    }
                }
                else
                {
                    return CurrentStep.Paths[0].NextButtonText;
                }
            }
        }
        #endregion

        #region Task for Answers

        /// <summary>
        /// Loads draft idDraft from the data collection API, writes each saved value into the input
        /// whose Id matches the key, then moves the flow forward to the last step that got an
        /// answer.
        /// </summary>
        protected override async Task LoadPreviousAnswersAsync(int? idDraft)
        {
            // The service is built per call from the API root and the cached auth token.
            var ServiceSDK = new Clinical6BaseService
            {
                BaseUrl = EnvironmentConfig.ApiRoot,
                AuthToken = await new CacheService().GetAuthToken()
            };

            var options = new Options()
            {
                Url = string.Format("/v3/data_collection/flow_process_values/{0}", idDraft)
            };

            try
            {
                var result = await ServiceSDK.Get<DataCollectionFlowProcessValues>(null, options);
                // Copies the summary Id into the start parameters before the answers are applied.
                InitParam.Summary.Id = FlowSummary.Id;
                FlowStep lastStep = null;

                if (result != null && result.Attributes != null)
                {
                    foreach (var item in result.Attributes)
                    {
                        foreach (var step in Flow.AllSteps)
                        {
                            foreach (var input in step.Inputs)
                            {
                                var code = input.Id;
                                // Draft keys are input Ids written as strings, so each key is
                                // compared against every input of every step.
                                if (code.ToString().Equals(item.Key))
                                {
                                    // Multiple Selection
                                    if (input.QuestionType == FlowQuestionType.Choice)
                                    {
                                        try
                                        {
                                            // Choice answers are stored comma-separated, for
                                            // example "3,7", and each part is selected on the
                                            // input through SelectChoice.
                                            string[] Values = item.Value.ToString().Split(Convert.ToChar(","));
                                            if (Values != null && Values.Length > 0)
                                            {
                                                string[] answers = item.Value.ToString().Split(Convert.ToChar(","));
                                                for (code = 0; code < answers.Length; code++)
                                                {
                                                    string answer = answers[code];
                                                    SelectChoice(answer, input);
                                                }
                                            }
                                            else
                                            {
                                                SelectChoice(item.Value.ToString(), input);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Console.WriteLine(e);
                                        }
                                    }
                                    else
                                    {
                                        // Other answers are written as text, marked filled, and
                                        // their step becomes the replay target.
                                        input.Value = item.Value?.ToString();
                                        input.IsFilled = true;
                                        lastStep = step;

                                        // Applies the same count rules as the draft save, but also
                                        // disables the blanked inputs. The break leaves this
                                        // step's input loop, and the search goes on with the next
                                        // step.
                                        if (input.Code == "DD04.1" || input.Code == "DD05.1")
                                        {
                                            if (input.Value == "0")
                                            {
                                                for (var i = 1; i < step.Inputs?.Count; i++)
                                                {
                                                    step.Inputs[i].Value = "";
                                                    step.Inputs[i].IsEnabled = false;
                                                }
                                                break;
                                            }
                                            else if (input.Value == "1")
                                            {
                                                var endTime = step.Inputs.LastOrDefault();
                                                if (endTime == null)
                                                {
                                                    break;
                                                }

                                                endTime.Value = ""; endTime.IsEnabled = false;
                                                break;
                                            }
                                        }
                                    }
                                    // Choice answers also move the replay target to their step.
                                    lastStep = step;
                                }
                            }
                        }
                    }

                    // A draft with only one value moves forward at most one step and skips the
                    // replay below.
                    if (result.Attributes.Count == 1)
                    {
                        if (Flow.HasAnotherStep(ForwardButtonName))
                        {
                            await GoForward(ForwardButtonName);
                        }
                        return;
                    }
                }

                // Replays GoForward, which needs a valid current step each time, until the current
                // step is the last answered one. It stops at the first invalid step; if no next
                // step exists and the flow has more than one step, it goes back one step and
                // stops.
                if (lastStep != null)
                {
                    do
                    {
                        if (Flow.HasAnotherStep(ForwardButtonName))
                        {
                            if (CurrentStep.Validate())
                            {
                                await GoForward(ForwardButtonName);
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            if (Flow.AllSteps.Count() > 1)
                            {
                                await GoBack();
                                return;
                            }
                        }
                    } while (lastStep.Id != CurrentStep.Id);
                }
            }
            catch (Exception e)
            {
                // On any error the flow stays wherever loading had reached.
                Console.WriteLine(e);
                return;
            }
        }

        /// <summary>
        /// On success, flows other than ili_symptom_surveillance_published report the submitted
        /// flow to the caller's callback and pop the page; ili flows do nothing more here. On
        /// failure the first error's title is shown in a quit prompt.
        /// </summary>
        protected override async Task OnFlowComplete(Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel> result)
        {
            if (result.IsResponseSuccessful)
            {
                if (FlowSummary.PermanentLink != "ili_symptom_surveillance_published")
                {
                    InitParam?.CallBackOnFlowSubmited?.Invoke(Flow);
                    await Navigation.Pop();
                }
            }
            else
            {
                await PromptToQuitFlow(result.Error?.Errors[0]?.Title);
            }
        }
        #endregion
    }
}
