/*
 * First screen of the Amazon redemption flow: it receives an AmazonPayment as its init parameter
 * and exposes it for binding, and its next command pushes the confirm view model with that same
 * payment.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Clinical6SDK.Models;
using Xamarin.Forms;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class AmazonRedeemPaymentViewModel : BaseViewModel<AmazonPayment>
    {
        public AmazonPayment amazonPayment;
        public AmazonPayment AmazonPayment
        {
            get { return amazonPayment; }
            set { amazonPayment = value; OnPropertyChanged(); }
        }

        public ICommand NextCommand =>
                new Command(async () => await Navigation.Push<AmazonRedeemPaymentConfirmViewModel, AmazonPayment>(AmazonPayment));

        public AmazonRedeemPaymentViewModel()
        {
        }

        protected override async Task InitImplementation()
        {
            // The next command forwards whatever this sets, so the confirm screen receives the
            // same payment object.
            this.AmazonPayment = InitParam;
        }
    }
}
