/*
 * Hides the navigation bar and sends both the hardware back button and a tap through one back
 * routine. That routine ignores repeat requests while one is still awaited. It pops the page on
 * the flow's first step and otherwise runs the view model's back action.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.UI.Controls;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Xaml;

using RalveRa.ViewModels;
namespace RalveRa.Views
{   [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlowProcessSurveyPage : BaseContentPage<FlowProcessFillViewModel>
	{
		/// <summary>
		/// Set only while NavigateBack awaits, so a second tap or back press is dropped until the
		/// first finishes.
		/// </summary>
		bool _isRunning = false;
		public FlowProcessSurveyPage ()
		{
			InitializeComponent ();
			NavigationPage.SetHasNavigationBar(this, false);
			UpdateBackButton();
			ViewModel.DisplayContinue = true;
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "CanQuitFlow")
			{
				UpdateBackButton();
			}
		}

		void HandleTapped(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		void UpdateBackButton()
		{
			NavigationPage.SetHasBackButton(this, true);
		}

		protected override bool OnBackButtonPressed()
		{
			NavigateBack();
			// Returning true stops the platform's default back handling, so only NavigateBack
			// decides.
			return true;
		}

		async void NavigateBack()
		{
			if (_isRunning)
			{
				return;
			}

			try
			{
				_isRunning = true;
				if (ViewModel == null)
				{
					return;
				}
				else if (ViewModel.CurrentStep == null)
				{
					await ViewModel.GoBackAction.Run();
				}
				else if (ViewModel.CurrentStep.IsFirstStep)
				{
					// On the first step there is no earlier step, so the whole page is popped.
					await this.ViewModel.Navigation.Pop();
				}
				else
				{
					await ViewModel.GoBackAction.Run();
				}
			}
			catch
			{
				// Any failure above still ends in the view model's back action.
				await ViewModel.GoBackAction.Run();
			}
			finally
			{
				_isRunning = false;
			}
		}
	}
}
