/*
 * Lists past survey answers for a flow. Selecting a row hands it to SelectCrfAction. Back toggles
 * the dashboard menu when the page sits just above the root, then pops.
 */
using Xamarin.Forms.Clinical6.UI;
using Xamarin.Forms.Clinical6.UI.Views;
using System;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.ViewModels;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.FlowProcess
{
	public partial class FlowSurveyHistoryPage : BaseContentPage<Xamarin.Forms.Clinical6.ViewModels.FlowSurveyHistoryViewModel>
	{
		public FlowSurveyHistoryPage()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            CustomBackButtonAction = () => HandleTapped(this, null);
		}

		private void HandleTapped(object sender, EventArgs e)
		{
			if (this.Navigation?.NavigationStack?.Count == 2)
			{
				if (MainService.HomePage.Value is DashboardMasterPage masterDetailPage)
					masterDetailPage.IsPresented = !masterDetailPage.IsPresented;
			}

			this.ViewModel.Navigation.Pop();
		}

		async void Crf_Selected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			var cntrl = (sender as Xamarin.Forms.ListView);
			if (cntrl == null)
				return;

			if ((e.SelectedItem == null))
				return;

			// The as cast passes null when the selected item is not a PreviousListItem.
			await this.ViewModel.SelectCrfAction.Run((e.SelectedItem as FlowProcessSplashViewModel.PreviousListItem));

			// Clearing the selection lets the same row be tapped again. It re-raises ItemSelected
			// with a null item, which the check above ignores.
			cntrl.SelectedItem = null;

		}

		protected override async void OnAppearing()
		{
			// NavBarColor is stored in the view model's HeaderColor and then read back, so page
			// and view model start out with the same color.
			this.ViewModel.HeaderColor = this.NavBarColor;
			this.NavBarColor = this.ViewModel.HeaderColor;

			// Answers reload only when the view model reports Initialized. base.OnAppearing runs
			// after that load completes, and the header color is applied once more after it.
			if (this.ViewModel.Initialized)
				await this.ViewModel.LoadPreviousCrfAnswers.Run();

			base.OnAppearing();

			this.NavBarColor = this.ViewModel.HeaderColor;
		}
	}
}
