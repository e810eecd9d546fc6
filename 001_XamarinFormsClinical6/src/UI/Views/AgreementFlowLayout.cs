/*
 * A flow step the participant agrees to: header and inputs, then one button that agrees and goes
 * on along the step's first path.
 */
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public class AgreementFlowLayout : StandardFlowLayout
    {
        public AgreementFlowLayout()
        {
            ButtonDone = new Button();
        }

        protected override void BuildInputUI()
        {
            base.BuildInputUI();
            if (ViewModel?.CurrentStep == null)
                return;
            ButtonDone.Command = ViewModel.GoForwardAction.Command;
            ButtonDone.CommandParameter = ViewModel.CurrentStep.Paths?.FirstOrDefault()?.ButtonName ?? ViewModel.ForwardButtonName;
            if (string.IsNullOrEmpty(ButtonDone.Text))
                ButtonDone.Text = ViewModel.ForwardButtonName;
            Buttons = new List<Button> { ButtonDone };
        }
    }
}
