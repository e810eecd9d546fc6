/*
 * A flow step as the framework shows it by default: header, inputs and a button for each path.
 */
namespace Xamarin.Forms.Clinical6.UI.Views
{
    public class StandardFlowLayout : FlowLayout
    {
        public StandardFlowLayout()
        {
            this.SetBinding(TitleProperty, "StepTitle");
            this.SetBinding(SubtitleProperty, "StepSubtitle");
            this.SetBinding(DescriptionProperty, "StepDescription");
            this.SetBinding(ShowDescriptionProperty, "ShowDescription");
            this.SetBinding(ShowProgressProperty, "ShowProgress");
            this.SetBinding(ProgressProperty, "Progress");
            this.SetBinding(FormBusyProperty, "AnyBusy");
        }
    }
}
