/*
 * Wraps the mobile user service's Amazon payment calls so that callers get a fallback value
 * instead of an exception. The user service is resolved from the application container at
 * construction, and each method forwards its argument and awaits the result.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Clinical6SDK.Models;
using Clinical6SDK.Services;


namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class AmazonPaymentService : IAmazonPaymentService
    {
        IClinical6MobileUserService mobileUserService;

        public AmazonPaymentService()
        {
            mobileUserService = AppContainer.Current.Resolve<IClinical6MobileUserService>();
        }

        public async Task<AmazonPayment> GetAmazonPayments(string userId)
        {
            try
            {
               return await mobileUserService.GetAmazonPayments(userId);
            }
            catch (Exception e)
            {
            }
            // Reached only when the call throws, so callers then get an empty AmazonPayment.
            return new AmazonPayment();
        }

        public async Task<bool> RedeemAmazonBalance(RedeemPayment payment)
        {
            try
            {
                return await mobileUserService.RedeemAmazonPayments(payment);
            }
            catch (Exception e)
            {
            }
            return false;
        }
    }
}
