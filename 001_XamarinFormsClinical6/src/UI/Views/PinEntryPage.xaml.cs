/*
 * Moves keyboard focus on the PIN entry to follow view model state. The entry gets focus once the
 * view model reports it is initialized, and loses focus while the login action is busy. The
 * handlers are attached only between OnAppearing and OnDisappearing.
 */
using System.ComponentModel;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
	public partial class PinEntryPage : BaseContentPage<PinEntryViewModel>
	{
		/// <summary>
		/// Constructor that initializes the ContentPage
		/// </summary>
		public PinEntryPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// These subscriptions are paired with the removals in OnDisappearing, so showing the
			// page again does not stack handlers.
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			ViewModel.LoginAction.PropertyChanged += LoginAction_PropertyChanged;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			ViewModel.LoginAction.PropertyChanged -= LoginAction_PropertyChanged;
		}

		private void LoginAction_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "IsBusy" && ViewModel.LoginAction.IsBusy)
			{
				pin.Unfocus();
			}
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "Initialized" && ViewModel.Initialized)
			{
				pin.Focus();
			}
		}
	}
}
