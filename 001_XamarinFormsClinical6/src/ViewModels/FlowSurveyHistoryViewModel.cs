/*
 * Shows a participant's completed activity history, newest first, and opens a selected entry in a
 * detail view. Initialization reads the site member id from the cache, which LoadPreviousAnswers
 * then uses to fetch the history. Any failure during loading navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.ViewModels
{
	public class FlowSurveyHistoryViewModel : FlowProcessSplashViewModel
	{
		public readonly ICacheService CacheService;
		private int _siteMemberId;
		private List<PreviousListItem> _items;
		public FlowSurveyHistoryViewModel(INavigationService navigationService, ICacheService cacheService, IFlowProcessService flowProcessService) : base(navigationService, flowProcessService)
		{
			CacheService = cacheService;
		}

		protected override async Task InitImplementation()
		{
			// .Value on a null cached id throws InvalidOperationException, which fails
			// initialization.
			_siteMemberId = (await CacheService.GetSiteMemberId()).Value;
			await LoadPreviousCrfAnswers.Run();
		}

		private bool historyLoaded = false;
		public override async Task LoadPreviousAnswers()
		{

			int catchIndex = 0;
			try
			{
				// Once the history has been added, repeated calls do nothing, so PreviousCrfs is
				// not filled twice.
				if (historyLoaded) return;
				var crfHistory = (await _flowProcessService.GetCompletedActivityHistory(_siteMemberId));

				_items = new List<PreviousListItem>();
				foreach (var i in crfHistory)
				{
					_items.Add(new PreviousListItem(i));
				}
				historyLoaded = true;

				// Entries whose ResolvedAt does not parse sort as DateTime.MinValue and end up
				// last.
				PreviousCrfs.AddRange(_items.OrderByDescending(i => DateTime.TryParse(i.SubTaskSummary.Task.Attributes.ResolvedAt, out DateTime resolvedAt) ? resolvedAt : DateTime.MinValue), System.Collections.Specialized.NotifyCollectionChangedAction.Add);
			}
			catch (Exception)
			{
				// The flag defers navigation until after the catch block, so the page pops back
				// whenever anything in loading throws.
				catchIndex = 1;
			}
			if (catchIndex == 1)
			{
				await Navigation.Pop();
			}
		}


		public override async Task SelectCrf(PreviousListItem item)
		{
			var preInitParam = new CompletedHistoryViewModel.InitValues
			{
				Name = item.Name,
				Title = item.Label,
				SubmittedDate = item.SubmittedDate,
				SubTaskSummary = item.SubTaskSummary
			};

			await Navigation.Push<CompletedHistoryViewModel, CompletedHistoryViewModel.InitValues>(preInitParam);
		}

	}
}
