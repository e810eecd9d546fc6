/*
 * The participant's study payments: the balance to redeem, and redeeming it.
 */
using System.Threading.Tasks;
using Clinical6SDK.Models;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IAmazonPaymentService
    {
        Task<AmazonPayment> GetAmazonPayments(string userId);

        Task<bool> RedeemAmazonBalance(RedeemPayment payment);
    }
}
