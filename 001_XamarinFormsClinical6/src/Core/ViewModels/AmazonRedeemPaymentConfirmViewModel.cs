/*
 * Confirms redemption of an Amazon payment balance. The screen receives an AmazonPayment as its
 * init parameter. Its next command first checks connectivity, then sends the current user's id and
 * the balance, both as strings, to the payment service. It pushes the finish screen only when the
 * service reports success. Without internet access it shows a localized alert and makes no service
 * call.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Clinical6SDK.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class AmazonRedeemPaymentConfirmViewModel : BaseViewModel<AmazonPayment>
    {
        readonly IAmazonPaymentService amazonPaymentService;
        readonly IClinical6Instance clinical6Instance;
        readonly IDialogService dialogService;

        public AmazonPayment amazonPayment;
        public AmazonPayment AmazonPayment
        {
            get { return amazonPayment; }
            set { amazonPayment = value; OnPropertyChanged(); }
        }

        public ICommand NextCommand =>
                new Command(async () => await SubmitAmazonPaymentAsync());

        public AmazonRedeemPaymentConfirmViewModel(IAmazonPaymentService amazonPaymentService, IClinical6Instance clinical6Instance, IDialogService dialogService)
        {
            this.amazonPaymentService = amazonPaymentService;
            this.clinical6Instance = clinical6Instance;
            this.dialogService = dialogService;

        }

        protected override async Task InitImplementation()
        {
            // Copies the navigation parameter into the bound property, so the confirm screen shows
            // the balance that the next command will redeem.
            this.AmazonPayment = InitParam;
        }

        async Task SubmitAmazonPaymentAsync()
        {
            // This check runs before the request is built, so an offline device gets the alert and
            // nothing is sent.
            if(!IsInternetConnected())
            {
                await dialogService.ShowAlert(AppHelpers.Localized("AmazonPaymentConfirmNetworkErrorTitle"),
                AppHelpers.Localized("AmazonPaymentConfirmNetworkErrorSubTitle"));
                return;
            }

            RedeemPayment redeemPayment = new RedeemPayment()
            {
                UserId = clinical6Instance.User.Id.Value.ToString(),
                Amount = AmazonPayment.Balance.ToString()
            };

            var successResponse = await amazonPaymentService.RedeemAmazonBalance(redeemPayment);

            // On a false result the user stays on this screen, and this method shows no message of
            // its own.
            if(!successResponse){
                return;
            }

            await Navigation.Push<AmazonRedeemPaymentFinishViewModel>();

        }

        bool IsInternetConnected()
        {
            var networkAccess = Connectivity.NetworkAccess;
            // Constrained internet access counts as connected, while every other access state
            // returns false.
            if (networkAccess == NetworkAccess.Internet || networkAccess == NetworkAccess.ConstrainedInternet)
            {
                return true;
            }
            return false;
        }
    }
}
