/*
 * Turns a completed flow into a numbered list of question titles and answer texts for display.
 * LoadFlowProcess fetches the completed steps, keeps only those with inputs, and wraps each one in
 * CompletedFlowStepCustom with a running index. Each wrapper reads the step's first three inputs.
 * It strips JSON-like brackets and quotes from the stored answers, maps choice codes to their
 * labels, and formats time inputs. Display failures fall back to a localized not-available text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core;

namespace Xamarin.Forms.Clinical6.ViewModels
{
	public class FlowCompletedSurveyProcessViewModel : CompletedFlowProcessViewModel
	{
		private string _submittedDate;
		public string SubmittedDate
		{
			get { return _submittedDate; }
			set { SetProperty(ref _submittedDate, value); }
		}


		private IList<CompletedFlowStepCustom> _flowStepsCompleted = new List<CompletedFlowStepCustom>();
		public FlowCompletedSurveyProcessViewModel(INavigationService navigationService, IFlowProcessService flowProcessService) : base(navigationService, flowProcessService)
		{
		}

		public IList<CompletedFlowStepCustom> FlowStepsCompleted
		{
			get
			{
				return _flowStepsCompleted;
			}
			set
			{
				// NoFlowSteps follows the new list's count, so a null result from the service
				// shows as empty through an empty list.
				SetProperty(ref _flowStepsCompleted, value,
					onChanged: () => NoFlowSteps = value.Count == 0);
			}
		}


		public override async Task LoadFlowProcess()
		{
			// Without a summary and a positive completed-flow id there is nothing to fetch, and
			// the previous state is kept.
			if (_flowSummary == null || _completedFlowId <= 0)
				return;
			SubmittedDate = InitParam.SubmittedDate;
			var completedFlow = await _flowProcessService.GetCompletedFlow(_flowSummary, _patientId, _completedFlowId);
			if (completedFlow == null)
			{
				FlowStepsCompleted = new List<CompletedFlowStepCustom>();
				return;
			}
			var completedFlowStepCustom = new List<CompletedFlowStepCustom>();

			var titleIndex = 1;
			// Steps without inputs are dropped before numbering. For example, if three steps come
			// back and the second has no inputs, the remaining two are titled 1 and 2.
			FlowSteps = completedFlow.Where(s => s.HasInputs).ToList();
			foreach (var step in FlowSteps)
			{
				completedFlowStepCustom.Add(new CompletedFlowStepCustom(step.Step, step.Values, titleIndex));
				titleIndex++;
			}
			FlowStepsCompleted = completedFlowStepCustom;
		}
	}

	public class CompletedFlowStepCustom : CompletedFlowStep
	{
		private int _index;
		public string TitleQuestion
		{
			get
			{
				try
				{
					// An empty Inputs list makes FirstOrDefault return null, and the resulting
					// exception leads to the not-available text, so the title getter does not
					// throw.
					return $"{_index}. {Step.Inputs.FirstOrDefault().Title}";
				}
				catch
				{
					return AppHelpers.Localized("FlowCompletedSurveyProcessViewModelNotAvailText");
				}
			}
		}
		public string FirstValue
		{
			get
			{
				try
				{
					// Stored answers look like ["1","3"]; removing brackets, quotes and newlines
					// leaves 1,3.
					var result = Inputs.FirstOrDefault().Value.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("\n", string.Empty).Trim();
					// Codes are mapped to choice labels only when the step has exactly one input
					// and that input has choices.
					if (Step.Inputs?.Count == 1 && Step.Inputs?.FirstOrDefault().Choices?.Count > 0)
					{
						var valueInput = result;
						try
						{
							if (valueInput.Trim().Split(Convert.ToChar(",")).Length > 0)
							{
								string resultTemp = string.Empty;
								string sep = string.Empty;
								foreach (var respIntem in valueInput.Trim().Split(Convert.ToChar(",")))
								{
									// Spaces are removed from each code before matching, so "1, 3"
									// matches codes 1 and 3. With bodies Low and High the result
									// is "Low, High". Codes with no matching choice are skipped.
									var newlabel = Step.Inputs.FirstOrDefault().Choices.Where(c => c.Code == respIntem.Replace(" ", ""))?.FirstOrDefault()?.Body;
									if (!string.IsNullOrEmpty(newlabel))
									{
										resultTemp += sep + newlabel;
										sep = ", ";
									}
								}
								// If no code matched, the stripped raw text is kept.
								if (!string.IsNullOrEmpty(resultTemp))
								{
									result = resultTemp;
								}
							}
							else
							{
								var newlabel = Step.Inputs.FirstOrDefault().Choices.Where(c=> c.Code == valueInput)?.FirstOrDefault()?.Body;
								if (!string.IsNullOrEmpty(newlabel))
								{
									result = newlabel;
								}
							}
						}
						catch
						{

						}
					}


					return result;
				}
				catch
				{
					return AppHelpers.Localized("FlowCompletedSurveyProcessViewModelNotAvailText");
				}
			}
		}

		public string SecondValue
		{
			get
			{
				// Returns an empty string when there is no second input or it has no value.
				if (Inputs.Count > 1 && Inputs[1].HasValue)
				{
					var result = Inputs[1].Value.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("\n", string.Empty).Trim();

					// Time inputs that parse are shown as hour, minutes and designator. For
					// example, 14:05 becomes 2:05 PM under an English culture.
					if (Step.Inputs[1].Style == Clinical6SDK.Models.FlowInputStyle.Time && DateTime.TryParse(result, out DateTime dateValue))
					{
						return dateValue.ToString("h:mm tt");
					}


					if (Step.Inputs?.Count > 1)
					{
						// Unlike FirstValue, label mapping here does not need the step to have a
						// single input, only that the second input has choices.
						if (Step.Inputs[1].Choices?.Count > 0)
						{
							var valueInput = result;
							try
							{
								if (valueInput.Trim().Split(Convert.ToChar(",")).Length > 0)
								{
									string resultTemp = string.Empty;
									string sep = string.Empty;

									foreach (var respIntem in valueInput.Trim().Split(Convert.ToChar(",")))
									{
										var newlabel = Step.Inputs[1].Choices.Where(c => c.Code == respIntem.Replace(" ", ""))?.FirstOrDefault()?.Body;
										if (!string.IsNullOrEmpty(newlabel))
										{
											resultTemp += sep + newlabel;
											sep = ", ";
										}
									}
									if (!string.IsNullOrEmpty(resultTemp))
									{
										result = resultTemp;
									}
								}
								else
								{
									var newlabel = Step.Inputs[1].Choices.Where(c => c.Code == valueInput)?.FirstOrDefault()?.Body;
									if (!string.IsNullOrEmpty(newlabel))
									{
										result = newlabel;
									}
								}
							}
							catch
							{

							}
						}
					}
					return result;


				}
				return string.Empty;
			}
		}

		public string ThirdValue
		{
			get
			{
				// Same pipeline as SecondValue, applied to the third input.
				if (Inputs.Count > 2 && Inputs[2].HasValue)
				{
					var result = Inputs[2].Value.Replace("[", "").Replace("]", "").Replace("\"", "").Replace("\n", string.Empty).Trim();

					if (Step.Inputs[2].Style == Clinical6SDK.Models.FlowInputStyle.Time && DateTime.TryParse(result, out DateTime dateValue))
					{
						return dateValue.ToString("h:mm tt");
					}


					if (Step.Inputs?.Count > 2)
					{
						if (Step.Inputs[2].Choices?.Count > 0)
						{
							var valueInput = result;
							try
							{
								if (valueInput.Trim().Split(Convert.ToChar(",")).Length > 0)
								{
									string resultTemp = string.Empty;
									string sep = string.Empty;

									foreach (var respIntem in valueInput.Trim().Split(Convert.ToChar(",")))
									{
										var newlabel = Step.Inputs[2].Choices.Where(c => c.Code == respIntem.Replace(" ", ""))?.FirstOrDefault()?.Body;
										if (!string.IsNullOrEmpty(newlabel))
										{
											resultTemp += sep + newlabel;
											sep = ", ";
										}
									}
									if (!string.IsNullOrEmpty(resultTemp))
									{
										result = resultTemp;
									}
								}
								else
								{
									var newlabel = Step.Inputs[2].Choices.Where(c => c.Code == valueInput)?.FirstOrDefault()?.Body;
									if (!string.IsNullOrEmpty(newlabel))
									{
										result = newlabel;
									}
								}
							}
							catch
							{

							}
						}
					}
					return result;


				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The index is the step's position among steps with inputs. It is used only in
		/// TitleQuestion.
		/// </summary>
		public CompletedFlowStepCustom(FlowStep step, IDictionary<int, string> values, int index) : base(step, values)
		{
			_index = index;
		}
	}
}
