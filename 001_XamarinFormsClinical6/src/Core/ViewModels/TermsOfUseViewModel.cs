using System;
using System.Threading.Tasks;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Services;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    /// <summary>
    /// Displays a Terms Of Use form and handles agreement and validation.
    /// </summary>
    public class TermsOfUseViewModel : FlowProcessViewModel
    {
        public readonly IUserService _userService;

        public string TermsPermanentLink { get; set; }

        public TermsOfUseViewModel(INavigationService navigationService,
                                   IDialogService dialogService,
                                   IFlowProcessService flowProcessService,
                                   IUserService userService) : base(navigationService,
                                                                    dialogService,
                                                                    flowProcessService)
        {
            _userService = userService;
            TermsPermanentLink = "log_in";
        }

        protected override async Task InitImplementation()
        {
            if (this.InitParam == null)
            {
                var serviceUser = await _userService.GetUserId();
                var userId = serviceUser ?? 0;
                var summary = new Models.SimpleFlowSummary
                {
                    PermanentLink = this.TermsPermanentLink
                };
                this.InitParam = new FlowProcessInitValues(summary, string.Empty, userId);
            }

            await base.InitImplementation();
        }

        protected override async Task OnFlowComplete(Models.Result<Models.CommonDataModel<Models.FlowAnswerResponse>, Models.ErrorsModel> result)
        {
            if (result.IsResponseSuccessful)
            {
                await _userService.SaveTermsOfUseAccepted(true);
                await this.Navigation.SwitchPage<CreatePinViewModel, Func<IUserService, Models.IReadonlyPin, Task<bool>>>(CreatePinViewModel.SetPinNormally);
            }
            else
            {
                // they didn't agree, we should exit because they can't use the app with the flow they were given
                await this.PromptToQuitFlow();
            }
        }

        protected override async Task ShowValidationError()
        {
            await this.DialogService.ShowAlert(AppHelpers.Localized("AgreementValidationErrorTitle"), AppHelpers.Localized("AgreementValidationErrorMessage"));
        }

        #region Properties

        public override string FlowTitle { get => AppHelpers.Localized("PageTitleLogin"); set { /* do nothing */} }
        public override string StepDescription => this.CurrentStep?.Description;
        public override bool CanQuitFlow => false;
        /// <summary>Default is whether we're not the first step. Override for custom behavior.</summary>
        public override bool CanGoBack => this.CurrentStep == null ? false : !this.CurrentStep.IsFirstStep;
        /// <summary>Indicates whether we're at the end of the flow. The final submit button will be visible.</summary>
        public virtual bool IsFinal => false;
        /// <summary>Indicates whether the flow can be progressed to the next step.</summary>
        public virtual bool CanGoForward => true;
        #endregion
    }
}
