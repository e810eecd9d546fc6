/*
 * Final screen of the Amazon redemption flow: it takes no parameter and does no setup, and its
 * finish command pops the navigation stack back to the root page.
 */
using System;
using System.Threading.Tasks;
using Clinical6SDK;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Clinical6SDK.Models;
using Xamarin.Forms;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class AmazonRedeemPaymentFinishViewModel : BaseViewModel
    {
        public AmazonRedeemPaymentFinishViewModel()
        {

        }

        protected override async Task InitImplementation()
        {

        }

        public System.Windows.Input.ICommand FinishCommand =>
                new Command(async () => await Navigation.PopToRoot());
    }
}
