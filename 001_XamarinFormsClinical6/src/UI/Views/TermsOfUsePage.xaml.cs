/*
 * Shows the view model's current flow step by swapping the page content between welcome, agreement
 * and standard flow layouts, picked from the step's content type. The constructor and every
 * CurrentStep change call SetStepUI. SetStepUI builds a new layout only when the layout kind
 * differs from the one already shown. Back presses are swallowed.
 */
using System.ComponentModel;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
	/// <summary>
	/// Generic FlowStep page
	/// </summary>
	public partial class TermsOfUsePage : BaseContentPage<TermsOfUseViewModel>
	{
		enum ViewType
		{
			Welcome,
			Agreement,
			Other
		}

		/// <summary>
		/// Null until a layout is first built, so the first non-null step always gets one.
		/// </summary>
		ViewType? _currentViewType;

		public TermsOfUsePage()
		{
			InitializeComponent();
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			SetStepUI();
		}

		void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ViewModel.CurrentStep))
			{
				SetStepUI();
			}
		}

		void SetStepUI()
		{
			if (ViewModel.CurrentStep == null)
			{
				return;
			}

			var viewType = GetViewType(ViewModel.CurrentStep);

			//Don't update if the last view was the same as the view we are setting.
			if(_currentViewType.HasValue && _currentViewType.Value == viewType)
			{
				return;
			}

			FlowLayout view;

			switch (viewType)
			{
				case ViewType.Welcome:
					view = new WelcomeFlowLayout();
					break;
				case ViewType.Agreement:
					view = new AgreementFlowLayout();
					break;
				default:
					view = new StandardFlowLayout();
					break;
			}

			if(view is AgreementFlowLayout && view.ButtonDone != null)
			{
				// This reads Paths[0], so an agreement step needs at least one path.
				view.ButtonDone.Text = ViewModel.CurrentStep.Paths[0].NextButtonText;
			}

			// Path "." binds ViewModel to the binding context the layout inherits once it is set
			// as Content.
			view.SetBinding(FlowLayout.ViewModelProperty, ".");
			Content = view;

			_currentViewType = viewType;
		}

		ViewType GetViewType(FlowStep step)
		{
			switch(step.ContentType)
			{
				case "agreement_consent":
					return ViewType.Agreement;
				case "intro_screens":
					return ViewType.Welcome;
			}

			return ViewType.Other;
		}

		protected override bool OnBackButtonPressed()
		{
			return true;
		}
	}
}
