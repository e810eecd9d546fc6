/*
 * Drives a step-by-step flow process screen. It loads a flow, exposes the current step's text,
 * footer, progress and navigation state for binding, and moves between steps. Init copies the user
 * id, summary and title from the init parameters, then runs LoadFlow through LoadFlowAction.
 * LoadFlow fetches the flow, can replay a saved draft, and pops the page if no step or id is left.
 * Going forward validates the step, then either finishes the flow by saving answers or starts a
 * background draft save and advances. Several boolean fields shared by these methods block
 * overlapping forward moves and unwanted draft saves.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Helpers;
using Xamarin.Forms.Clinical6.UI.Controls;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
	public class FlowProcessViewModel : BaseViewModel<FlowProcessInitValues>
	{
		/// <summary>
		/// Set under _lockObject in GoForward so a second forward request returns at once while one
		/// is in progress; GoForwardTask clears it on each exit, and GoBack clears it too.
		/// </summary>
		bool isForwardRunning;
		protected SimpleFlowSummary FlowSummary;
		protected int UserId;


		/// <summary>
		/// Makes the check-and-set of isForwardRunning in GoForward atomic.
		/// </summary>
		private object _lockObject = new object();
		bool _isBackAvailable;

		public IDialogService DialogService;
		public readonly IFlowProcessService FlowProcessService;
		/// <summary>
		/// True while LoadPreviousAnswersAsync replays a draft; GoForwardTask skips its one-second
		/// settle delay then.
		/// </summary>
		protected bool _loadingDraft;
		/// <summary>
		/// Second re-entry guard inside GoForwardTask, which is public and can be reached without
		/// going through GoForward's lock.
		/// </summary>
		protected bool _goingForward;
		/// <summary>
		/// Set during LoadFlow's setup and draft replay so SaveQuestionsAsDraftAsync returns
		/// without uploading; cleared at the end of LoadFlow.
		/// </summary>
		protected bool _disableSaveAsDraft = false;
		/// <summary>
		/// Stops a second SaveAnswersAfDraft call from starting while one is awaited; reset on
		/// success and on exception.
		/// </summary>
		protected bool _savingFlow;

		protected FlowProcess Flow { get; set; }

		protected virtual bool UploadOnCompletion { get { return true; } }

		string _flowTitle;
		public virtual string FlowTitle { get => _flowTitle; set => SetProperty (ref _flowTitle, value); }

		public virtual bool IsBackAvailable {
			get { return _isBackAvailable;}
			set {
				if (value != _isBackAvailable) {
					_isBackAvailable = value;
					OnPropertyChanged ("IsBackAvailable");
				}
			}
		}

		FlowStep _currentStep;
		/// <summary>
		/// Besides storing the step, the setter raises change notifications for the properties
		/// derived from it. An ImageUrl is cleared only when "invalid_link" is found at index above
		/// 0, so a match at the very start is kept.
		/// </summary>
		public virtual FlowStep CurrentStep { 
			get { return _currentStep; } 
			set {
				_currentStep = value;
				//Remove invalid links
				if (_currentStep?.ImageUrl?.IndexOf("invalid_link") > 0)
				{
					_currentStep.ImageUrl = string.Empty;
				}
				OnPropertyChanged ("StepTitle");
				OnPropertyChanged ("StepSubtitle");
				OnPropertyChanged ("StepDescription");
				OnPropertyChanged ("HelpText");

				OnPropertyChanged ("ShowProgress");

				OnPropertyChanged ("CanQuitFlow");
				OnPropertyChanged ("CanGoBack");
				OnPropertyChanged ("CanGoForward");
				OnPropertyChanged ("IsFinal");
				OnPropertyChanged ("ForwardButtonName");

				OnPropertyChanged ("Progress");
				OnPropertyChanged("DisplayContinue");
				OnPropertyChanged ("CurrentStep");
				// Removing the handler before adding it keeps exactly one CallbackAction
				// subscription, even when the same step is assigned again.
				if (CurrentStep != null)
				{
					CurrentStep.RefreshActions ();
					CurrentStep.IsValidatedAction -= CallbackAction;
					CurrentStep.IsValidatedAction += CallbackAction;
				}


				OnPropertyChanged ("IsFootertAvailable");
				OnPropertyChanged ("StepFooter");
				OnPropertyChanged ("IsHTMLTextFootertAvailable");

				OnPropertyChanged ("IsPlainTextFootertAvailable");
				OnPropertyChanged ("StepFooter");
				OnPropertyChanged ("HtmlStepFooter");
				OnPropertyChanged ("PlainStepFooter");

				OnPropertyChanged ("Isvalidated");
				//Label
				OnPropertyChanged ("ShowDescription");
				OnPropertyChanged ("HtmlDescription");

			}
		}

		public virtual bool? Isvalidated => CurrentStep?.IsValidated;
		public virtual string StepTitle => CurrentStep?.Title;
		public virtual string StepSubtitle => CurrentStep?.Subtitle;
		public virtual string StepDescription => CurrentStep?.Description;

		/// <summary>
		/// Hidden for a step that has no inputs but has an image; otherwise shown whenever
		/// Description is non-empty.
		/// </summary>
		public virtual bool ShowDescription { get {
				if (CurrentStep != null)
				{
					if (CurrentStep?.Inputs.Count <= 0)
					{
						if (!string.IsNullOrEmpty(CurrentStep?.ImageUrl))
						{
							return false;
						}

					}
				}
				if (!string.IsNullOrEmpty(CurrentStep?.Description))
				{
					return true;
				}
				return false;
			} }
		public virtual string HtmlDescription
		{
			get
			{
				if (string.IsNullOrEmpty(CurrentStep?.Description))
				{
					return string.Empty;
				}
				// Rebuilds styled HTML from Description with the flowTitleStepDescription style
				// resource on every read.
				var html = new HtmlLabel { Style =(Style)AppHelpers.GetResource("flowTitleStepDescription"), Text = CurrentStep?.Description }.GetStyledHtml(true);
				System.Console.WriteLine(html);
				return (html);
			}
		}
		public virtual string StepImageUrl => CurrentStep?.ImageUrl;
		public virtual string HelpText => CurrentStep?.HelpText;

		/// <summary>
		/// True when there is no step or the step is the first one, so quitting is offered only
		/// before any progress.
		/// </summary>
		public virtual bool CanQuitFlow => CurrentStep?.IsFirstStep ?? true;
		/// <summary>
		/// Back is disabled on the first and on the last step, and when no step is loaded.
		/// </summary>
		public virtual bool CanGoBack {
			get {
				if (CurrentStep == null)
					return false;
				if (CurrentStep.IsFirstStep || CurrentStep.IsLastStep)
					return false;
				return true;
			}
		}
		/// <summary>
		/// True when the forward button name leads to no further step, i.e. pressing it will call
		/// FinishFlow instead of advancing.
		/// </summary>
		public virtual bool IsFinal { get { return !String.IsNullOrEmpty(ForwardButtonName) && Flow != null && !Flow.HasAnotherStep(ForwardButtonName); } }
		public virtual bool DisplayContinue { get; set; }

		/// <summary>
		/// False with no step. On the last step it is false only when DisplayContinue is set.
		/// </summary>
		public virtual bool CanGoForward {
			get {
				if (CurrentStep == null)
					return CurrentStep != null;
				if (CurrentStep.IsLastStep && DisplayContinue)
					return false;


				return CurrentStep != null;


			}
		}

		Command _OnContinueFlowCommand;
		public Command OnContinueFlowCommand {
			get {
				return _OnContinueFlowCommand ?? (_OnContinueFlowCommand = new Command<object>(ExecuteContinueFlowCommand));
			}
		}

		/// <summary>
		/// Being async void, any exception from GoForward is caught here and sent to HandleError. A
		/// null parameter becomes a null button name, which GoForwardTask replaces with
		/// ForwardButtonName.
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

		/// <summary>
		/// On the last step the fallback order is the step's NextButtonText, then the first path's
		/// ButtonName, then the localized "ActionContinue". On other steps it is the NextButtonText
		/// of the last path.
		/// </summary>
		public virtual string ForwardButtonName {
			get {
				if (CurrentStep == null)
					return null;
				if (CurrentStep.IsLastStep)
				{
					if (string.IsNullOrEmpty(CurrentStep.NextButtonText))
					{
						var pathButtonName = CurrentStep.Paths?.FirstOrDefault()?.ButtonName;
						if (string.IsNullOrEmpty(pathButtonName))
							return Xamarin.Forms.Clinical6.Core.Helpers.AppHelpers.Localized("ActionContinue");
						return pathButtonName;
					}
					return CurrentStep.NextButtonText;
				}
				return CurrentStep.Paths.LastOrDefault ().NextButtonText;
			}
		}

		public ActionTracker GoContinueAction { get; }

		/// <summary>
		/// The footer properties read Flow.CurrentStep rather than the CurrentStep property.
		/// </summary>
		public virtual bool IsFootertAvailable => !string.IsNullOrEmpty(Flow?.CurrentStep?.Footer);
		public virtual string StepFooter {
			get { 
				if ( CurrentStep == null) return String.Empty;
				if (string.IsNullOrEmpty(Flow?.CurrentStep?.Footer))
				{
					return String.Empty;
				}
				return Flow?.CurrentStep?.Footer;
			}
		}
		/// <summary>
		/// Decided by ContainsHtml on the footer. IsPlainTextFootertAvailable is its negation and
		/// is therefore also true when there is no footer, so PlainStepFooter checks both.
		/// </summary>
		public bool IsHTMLTextFootertAvailable { get { 
				if (!IsFootertAvailable)
					return false;
				return Flow.CurrentStep.Footer.ContainsHtml();

			} }
		public bool IsPlainTextFootertAvailable { get {
				return !IsHTMLTextFootertAvailable;

			} }
		/// <summary>
		/// The text colour comes from the Label.TextColor setter of the style resource. It falls
		/// back to #888888 when the style is missing or any step throws, and the footer is wrapped
		/// in a div with a fixed font size and family.
		/// </summary>
		public string HtmlStepFooter {
			get {
				var fColor = "#888888";
				try{
					Style style = (Style)AppHelpers.GetResource ("flowTitleStepDescription");
					if (style != null) {
						fColor = ((Color)(style.Setters.Where (c => c.Property == Label.TextColorProperty).FirstOrDefault ()).Value).ToHex ();
					}
				}catch(Exception){}

				string footer = StepFooter;
				string span_style = string.Format("font-size: 15px; color: {0}; font-family: {1} !important", fColor, "'Roboto-Regular', 'Roboto', sans-serif");
				return string.Format("<div style=\"{0}\">{1}</div>", span_style, footer);
			}
		}
		public string PlainStepFooter {
			get
			{
				if (!IsFootertAvailable)
				{
					return string.Empty;
				}
				if (!IsPlainTextFootertAvailable)
				{
					return string.Empty;
				}
				return StepFooter;
			}
		}

		public virtual bool ShowProgress => CurrentStep?.ShowProgressBar ?? false;
		public virtual double Progress => Flow?.Progress ?? 0;



		public ActionTracker LoadFlowAction { get; }
		public ActionTracker GoBackAction { get; }
		public ActionTracker<string> GoForwardAction { get; }
		public ActionTracker<string> GoForwardContinueAction { get; }

		public MultiBusyTracker AnyBusy { get; }

		/// <summary>
		/// The page-level busy state follows LoadFlowAction only; SaveDraftAsync also sets it
		/// through SetIsBusy.
		/// </summary>
		public override BusyTracker PageBusy => LoadFlowAction;

		/// <summary>
		/// Resets the StartDate application property to null without awaiting the save. It then
		/// wraps LoadFlow, GoBack and GoForward in trackers that route errors to HandleError; both
		/// forward trackers run the same GoForward, and AnyBusy combines all four.
		/// </summary>
		public FlowProcessViewModel (INavigationService navigationService, IDialogService dialogService, IFlowProcessService flowProcessService) 
			: base (navigationService)
		{
			
			DialogService = dialogService;
			FlowProcessService = flowProcessService;
			FlowTitle = "...";
			//DefaultValue
			Application.Current.Properties ["StartDate"] = null;
			Application.Current.SavePropertiesAsync ();
			LoadFlowAction = new ActionTracker(
	 LoadFlow,
	 onError: HandleError);
			GoBackAction = new ActionTracker(
				 GoBack,
				 onError: HandleError);
			GoForwardAction = new ActionTracker<string>(
				 GoForward,
				onError: HandleError);

			GoForwardContinueAction = new ActionTracker<string>(
				 GoForward,
				onError: HandleError);
			AnyBusy = new MultiBusyTracker(LoadFlowAction, GoBackAction, GoForwardAction, GoForwardContinueAction);
		}

		/// <summary>
		/// The fields must be set before LoadFlowAction runs, because LoadFlow reads FlowSummary,
		/// UserId-dependent services and InitParam.
		/// </summary>
		protected override async Task InitImplementation ()
		{
			UserId = InitParam.UserId;
			FlowSummary = new SimpleFlowSummary (InitParam.Summary);
			FlowTitle = InitParam.FlowTitle;
			await LoadFlowAction.Run ();

		}

		private async Task LoadFlow ()
		{
			// A summary with exactly this name gets an empty FlowProcess instead of a service
			// call.
			if ((InitParam.Summary is FlowProcessSummary summarySimple) && summarySimple.Name== "Mock FlowProcessSummary Name")
			{
				this.Flow = new FlowProcess();
			}else
			{
				this.Flow = await FlowProcessService.GetFlowProcess(FlowSummary);
			}

			//Check Access
			if (Flow == null)
			{
				await Navigation.Pop ();
				return;
			}

			if (String.IsNullOrWhiteSpace (InitParam?.FlowTitle))
				FlowTitle = Flow.Name;

			CurrentStep = Flow.CurrentStep;

			// A summary without a positive id takes the flow's id, or 0 if the flow has none. A 0
			// makes the check below pop the page.
			if (FlowSummary.Id<=0)
			FlowSummary.Id = Flow?.Id ?? 0;
			_disableSaveAsDraft = true;

			if (InitParam.LoadPreviousAnswers)
			{
				try
				{
					_loadingDraft = true;
					await LoadPreviousAnswersAsync(InitParam.FlowDataGroup?.Id);
				}

				finally
				{
					_loadingDraft = false;

				}
			}
			// This check runs after any draft replay, so it sees the step the replay ended on.
			if (CurrentStep == null || FlowSummary?.Id<=0)
			{
				await Navigation.Pop();
				return;
			}
			CurrentStep.IsValidatedAction += CallbackAction;

			// Validation runs after subscribing, so CallbackAction sees the initial state while
			// draft saves are still disabled.
			CurrentStep.Validate();
			//Do not Sace on IsValidated
			_disableSaveAsDraft = false;
		}

		/// <summary>
		/// Builds its own SDK service from ApiRoot and the cached auth token, then fetches the
		/// draft values keyed by input id. Every key is compared with the Id string of each input
		/// of each step. lastStep ends up as the step of the last matched input, in attribute
		/// order, and failures are only logged.
		/// </summary>
		protected virtual async Task LoadPreviousAnswersAsync(int? idDraft)
		{
			var ServiceSDK = new Clinical6BaseService();
			ServiceSDK.BaseUrl = EnvironmentConfig.ApiRoot;
			ServiceSDK.AuthToken = await new CacheService().GetAuthToken ();
			Options filter = new Options { Url = $"/v3/data_collection/flow_process_values/{idDraft}" };
			try
			{
				DataCollectionFlowProcessValues dataDraft = await ServiceSDK.Get<DataCollectionFlowProcessValues>(null, filter);


				InitParam.Summary.Id = FlowSummary.Id;
				FlowStep lastStep = null;
				if (dataDraft != null && dataDraft.Attributes != null)
				{
					foreach (var resquestion in dataDraft.Attributes)
					{
						foreach (var step in Flow.AllSteps)
						{
							foreach (var input in step.Inputs)
							{
								if (input.Id.ToString().Equals(resquestion.Key))
								{
									if (input.QuestionType == Clinical6SDK.Models.FlowQuestionType.MultipleChoice)
									{
										try
										{

											// Each comma-separated part is selected separately;
											// for example ["a","b"] splits into ["a" and "b"],
											// which SelectChoice strips to a and b.
											if (resquestion.Value.ToString().Split(Convert.ToChar(",")) is string[] values && values.Length > 0)
											{
												foreach (var item in resquestion.Value.ToString().Split(Convert.ToChar(",")))
												{
													SelectChoice(item, input);
												}
											}
											else
											{
												SelectChoice(resquestion.Value.ToString(), input);
											}
										}
										catch (Exception e)
										{
											Console.WriteLine(e);
										}

									}
									else
									{
										input.Value = resquestion.Value?.ToString();
										input.IsFilled = true;
									}
									lastStep = step;
								}
							}
						}
					}

					// With a single answer, the flow moves forward once if a next step exists and
					// then stops without the replay loop.
					if (dataDraft.Attributes.Count == 1)
					{
						if (Flow.HasAnotherStep(ForwardButtonName))
						{
							await GoForward(ForwardButtonName);
						}
						return;
					}
				}


					// Replay loop: it validates and moves forward until CurrentStep is lastStep,
					// and stops at the first invalid step. When no next step exists and the flow
					// has more than one step, it goes back once and returns.
					if (lastStep != null)
					{
						do
						{
							if (Flow.HasAnotherStep(ForwardButtonName))
							{
								if (!CurrentStep.Validate())
								{
									break;
								}
								await GoForward(ForwardButtonName);
							}
							else if (Flow.AllSteps.Count() > 1)
							{
								await GoBack();
								return;
							}

						}
						while (lastStep.Id != CurrentStep.Id);
					}

				

			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}

		}

		/// <summary>
		/// Strips brackets, quotes and newlines and trims; for example "3" becomes 3. The result is
		/// matched against choice codes, but the raw string is stored as Value. An unmatched value
		/// changes nothing.
		/// </summary>
		protected void SelectChoice(string inputCheck, StepInput input)
		{
			var response = inputCheck.Replace("[", "").Replace("]", "").Replace('"', ' ').Replace("\"", string.Empty).Replace(Environment.NewLine, string.Empty).Trim();
			var choice = input.Choices.Where(c => (c.Code == response)).FirstOrDefault();
			if (choice != null)
			{
				input.Value = inputCheck;
				input.IsFilled = true;
				choice.Selected = true;
			}
		}

		/// <summary>
		/// When the step has more than one input and the first is a validated dropdown, the first
		/// input's value is parsed as a choice id. That choice's Body is passed to the last input's
		/// ChangeRange. A non-numeric value throws and is only logged.
		/// </summary>
		protected virtual void CallbackAction()
		{
			try
			{
				OnPropertyChanged("Isvalidated");
				if (CurrentStep != null)
				{
					if (CurrentStep.Inputs?.Count > 1)
					{
						var firstInput = CurrentStep?.Inputs?.FirstOrDefault();
						if (firstInput != null && firstInput.Isvalidated && firstInput.Style == FlowInputStyle.DropDown)
						{

							var valueInput = firstInput.Choices?.Where(c => (c.Id == int.Parse(firstInput?.Value)))?.FirstOrDefault()?.Body;
							CurrentStep.Inputs.LastOrDefault().ChangeRange?.Invoke(valueInput);
						}

					}
				}

			}
			catch (Exception e)
			{
				Console.WriteLine($"CallbackAction Exception: {e}");
			}

		}

		/// <summary>
		/// Shows the previous step if there is one. Otherwise it pops the page when already on the
		/// first step. Exceptions are swallowed, and the method returns a completed task.
		/// </summary>
		protected virtual Task GoBack()
		{
			try
			{
				var continueStep = Flow.GotoPreviousStep();
				isForwardRunning = false;
				if (continueStep)
				{
					CurrentStep = Flow.CurrentStep;
				}
				else
				{
					if (CurrentStep.IsFirstStep)
					{
						return Navigation.Pop();
					}
				}
			}
			catch
			{

			}

			return Task.FromResult(false);
		}

		/// <summary>
		/// The lock covers only the flag check and the synchronous start of GoForwardTask, whose
		/// task is returned without being awaited inside the lock.
		/// </summary>
		protected virtual Task GoForward(string buttonName)
		{
			lock (_lockObject)
			{
				if (isForwardRunning)
				{
					return Task.CompletedTask;
				}

				isForwardRunning = true;
				return GoForwardTask(buttonName);
			}
		}

		/// <summary>
		/// Order matters: a failed validation shows a dialog and stops; no next step finishes the
		/// flow; otherwise a draft save starts and the flow advances. The finally block keeps the
		/// flags set for one second, except during draft replay, so repeated taps in that window
		/// are ignored.
		/// </summary>
		public async Task GoForwardTask(string buttonName)
		{
			if (_goingForward)
			{
				isForwardRunning = false;
				return;
			}

			_goingForward = true;

			try
			{
				if (string.IsNullOrEmpty(buttonName))
					buttonName = ForwardButtonName;

				if (!CurrentStep.Validate())
				{
					await ShowValidationError();
					isForwardRunning = false;
					return;
				}


				if (!Flow.HasAnotherStep(buttonName))
				{
					await FinishFlow();
					isForwardRunning = false;
					return;
				}

				// Not awaited, so navigation does not wait on the network; errors are only logged.
				_ = System.Threading.Tasks.Task.Run(async () =>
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
				if (Flow.GotoNextStep(buttonName))
				{
					CurrentStep = Flow.CurrentStep;

					CurrentStep.IsValidatedAction -= CallbackAction;
					CurrentStep.IsValidatedAction += CallbackAction;
				}

				isForwardRunning = false;
			}
			finally
			{
				if (_loadingDraft == false)
					await Task.Delay(TimeSpan.FromSeconds(1));
				isForwardRunning = false;
				_goingForward = false;
			}
		}

		/// <summary>
		/// Matches the step by a title containing "start date" in any case, or by Id 56. It then
		/// stores the first input's value in the StartDate application property, and errors are
		/// swallowed.
		/// </summary>
		public virtual async Task SaveStartDate ()
		{
			try
			{
				if (CurrentStep.Title == null)
					return;
				if ((CurrentStep.Title == "Start Date") || (CurrentStep.Id == 56) || (CurrentStep.Title.ToLower()== "start date") || (CurrentStep.Title.ToLower().IndexOf("start date") >= 0))
				{
					var startDate = CurrentStep?.Inputs?.FirstOrDefault()?.Value;
					Application.Current.Properties["StartDate"] = startDate;
					await Application.Current.SavePropertiesAsync();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Marks the step completed, waits one second, saves the answers, waits half a second, then
		/// hands the result to OnFlowComplete. Exceptions reach the caller, e.g.
		/// ExecuteContinueFlowCommand sends them to HandleError.
		/// </summary>
		public virtual async Task FinishFlow ()
		{
			
				CurrentStep.Completed = true;

				var result = new Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel>() { IsResponseSuccessful=true };
				await Task.Delay (TimeSpan.FromSeconds (1));
				result = await FlowProcessService.SaveAnswers (FlowSummary, Flow, UserId);
				await Task.Delay (TimeSpan.FromSeconds (0.5));

				await OnFlowComplete (result);
			
		}

		/// <summary>
		/// On success it invokes the submit callback and pops the page. On failure it offers to
		/// quit, showing the first error title or the default message when there is none.
		/// </summary>
		protected virtual async Task OnFlowComplete (Result<CommonDataModel<FlowAnswerResponse>, ErrorsModel> result)
		{
			if (result.IsResponseSuccessful)
			{
				InitParam?.CallBackOnFlowSubmited?.Invoke(Flow);
				await Navigation.Pop ();
			} else {
				await PromptToQuitFlow (result.Error?.Errors.FirstOrDefault()?.Title);
			}
		}

		/// <summary>
		/// With displayQuestion, it asks the user; confirming marks the page busy, saves, invokes
		/// the exit callback and pops, and declining stays. Without it, as in GoForwardTask, it
		/// saves silently.
		/// </summary>
		public virtual async Task SaveDraftAsync(bool displayQuestion = true)
		{

			if (displayQuestion)
			{
				var isConfirm = await DialogService.ShowDialog(string.Empty, AppHelpers.Localized("FlowSaveDraftTitle"), AppHelpers.Localized("FlowSaveDraftStay"), AppHelpers.Localized("FlowSaveDraftExit"));
				if (isConfirm)
				{

					LoadFlowAction.SetIsBusy();
					await SaveQuestionsAsDraftAsync();
					await Task.Delay(TimeSpan.FromSeconds(0.5));
					InitParam?.CallBackOnExitFlow?.Invoke();
					await Navigation.Pop();

				}
			}
			else
			{
				await SaveQuestionsAsDraftAsync();
			}
		}

		/// <summary>
		/// Validate and Completed run before the _savingFlow check, so a skipped overlapping call
		/// still marks the step completed. A null FlowDataGroup throws here, and the exception is
		/// caught and logged.
		/// </summary>
		public virtual async Task SaveQuestionsAsDraftAsync()
		{
			try
			{
				if (_disableSaveAsDraft)
					return;
				CurrentStep.Validate();
				CurrentStep.Completed = true;
				if (_savingFlow)
					return;
				_savingFlow = true;
				Flow.FlowDataGroup = InitParam.FlowDataGroup;

				await Task.Delay(TimeSpan.FromSeconds(0.3));
				System.Console.WriteLine("<<<<<< SaveQuestionsAsDraftAsync >>>>>>>");
				await FlowProcessService.SaveAnswersAfDraft(FlowSummary, Flow, UserId, Convert.ToInt32(InitParam.FlowDataGroup.Id));

				await Task.Delay(TimeSpan.FromSeconds(0.6));
				_savingFlow = false;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
				_savingFlow = false;
			}
		}

		/// <summary>
		/// Any tracked action error leads to the quit prompt with its default message; the
		/// exception itself is not shown.
		/// </summary>
		protected virtual Task HandleError (Exception ex)
		{
			return PromptToQuitFlow ();
		}

		/// <summary>
		/// Uses the error message of the first invalid input that has one; otherwise it shows the
		/// generic localized message.
		/// </summary>
		protected virtual async Task ShowValidationError ()
		{
			var message = AppHelpers.Localized ("FlowValidationDialogMessage");
			var inputs = CurrentStep?.Inputs;
			if (inputs != null && inputs.Any ()) {
				foreach (var input in inputs) {
					if (!input.Isvalidated && !string.IsNullOrEmpty (input.ErrorMessage)) {
						message = input.ErrorMessage;
						break;
					}
				}
			}
			await DialogService.ShowAlert (AppHelpers.Localized ("FlowValidationDialogTitle"), message, AppHelpers.Localized ("DialogOk"));
		}

		/// <summary>
		/// The page is popped only when the user picks the quit option; continuing leaves the flow
		/// as it is.
		/// </summary>
		protected async Task PromptToQuitFlow (string message = null)
		{
			var stop = await DialogService.ShowDialog (AppHelpers.Localized ("ErrorMessageFriendly"), message ?? AppHelpers.Localized ("FlowQuitDialogMessage"), AppHelpers.Localized ("DialogQuit"), AppHelpers.Localized ("DialogContinue"));

			if (stop) {
				await Navigation.Pop ();
			}
		}
	}
}
