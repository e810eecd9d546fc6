/*
 * Builds the read-only view of one completed activity from the values passed in at navigation. It
 * picks the heading, copies the submitted date, then runs LoadAttributes through LoadAction, so
 * the page shows as busy while answers are formatted. Each subtask's attributes object is changed
 * in place: the answer is reformatted by its type and markup is removed from the question. The
 * whole set then replaces Attributes at once.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.Core.Helpers;
using System.Collections.ObjectModel;
using Xamarin.Forms.Clinical6.Helpers;

namespace Xamarin.Forms.Clinical6.ViewModels
{
	public class CompletedHistoryViewModel : BaseViewModel<CompletedHistoryViewModel.InitValues>
	{
		private string _flowTitle;
		private string _submittedDate;
		private ObservableCollection<SubTaskResultsAttributes> _attributes;

		public string FlowTitle
		{
			get => _flowTitle;
			set => SetProperty(ref _flowTitle, value);
		}

		public string SubmittedDate
		{
			get => _submittedDate;
			set => SetProperty(ref _submittedDate, value);
		}

		public ObservableCollection<SubTaskResultsAttributes> Attributes
		{
			get => _attributes;
			set => SetProperty(ref _attributes, value);
		}

		public ActionTracker LoadAction { get; }

		public override BusyTracker PageBusy => LoadAction;

		public class InitValues
		{
			public string Name { get; set; }
			public string Title { get; set; }
			public string SubmittedDate { get; set; }
			public SubTaskSummary SubTaskSummary { get; set; }
		}

		public CompletedHistoryViewModel(INavigationService navigationService)
			: base(navigationService)
		{
			// LoadAttributes runs through this tracker, which also serves as PageBusy.
			LoadAction = new ActionTracker(LoadAttributes, null, ActionTracker<object>.IgnoreErrors);
		}

		protected override async Task InitImplementation()
		{
			// Without init values there is nothing to show, so the page closes itself.
			if (InitParam == null)
			{
				await Navigation.Pop();
				// Not properly initialized, nothing to do
				return;
			}

			// This setting chooses whether the heading uses the Name or the Title field.
			bool useName = Settings.GetBoleanProperty("useNameForActivityHistory");
			FlowTitle = useName? InitParam.Name : InitParam.Title;
			SubmittedDate = InitParam.SubmittedDate;

			await LoadAction.Run();
		}

		public virtual Task LoadAttributes()
		{
			var resultAttribs = new ObservableCollection<SubTaskResultsAttributes>();

			foreach (var subTask in InitParam.SubTaskSummary.SubTasks)
			{
				var result = subTask.Attributes;
				// Answer types not listed here are shown as stored.
				switch (result?.AnswerResultType)
				{
					case "multi_value":

						// Each comma-separated choice goes on its own line, so "Red,Blue" shows as
						// two lines.
						result.Answer = result.Answer.Replace(",", System.Environment.NewLine);
						break;
					case "date_value":
						result.Answer = DateHelper.TryParseDateTime(result.Answer, "d MMM yyyy");
						break;
					case "datetime_value":
						result.Answer = DateHelper.TryParseDateTime(result.Answer, "d MMM yyyy | h:mm tt");
						break;
					case "time_value":

						// Uses the variant without local time, formatted as hour, minute and
						// AM/PM.
						result.Answer = DateHelper.TryParseDateTimeWithoutLocalTime(result.Answer, "h:mm tt");
						break;
				}

				if (!string.IsNullOrEmpty(result?.Question) && result.Question.ContainsHtml())
				{
					result.Question = result.Question.StripHtml();
				}

				
				resultAttribs.Add(result);
			}

			// Assigning a new collection raises one property change instead of one per item.
			Attributes = resultAttribs;

			return Task.CompletedTask;
		}
	}
}
