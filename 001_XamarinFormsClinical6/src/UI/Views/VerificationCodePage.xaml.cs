/*
 * The study verification code over VerificationCodeViewModel: an unknown code shows the error.
 */
using Xamarin.Forms.Clinical6.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class VerificationCodePage : BaseContentPage<VerificationCodeViewModel>
    {
        public VerificationCodePage()
        {
            InitializeComponent();
        }
    }
}
