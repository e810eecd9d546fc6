/*
 * Stand-in for the client SDK: the mobile user's account calls, and the user's payment balance
 * and its redemption (the study server pays out; no store is called).
 */
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Services.Requests;
using JsonApiSerializer;
using JsonApiSerializer.JsonApi;

namespace Clinical6SDK.Services
{
    public interface IClinical6MobileUserService
    {
        Task<Models.AmazonPayment> GetAmazonPayments(string userId);

        Task<bool> RedeemAmazonPayments(Models.RedeemPayment payment);
    }

    public class Clinical6MobileUserService : JsonApiHttpService, IClinical6MobileUserService
    {
        public Task<Models.AmazonPayment> GetAmazonPayments(string userId) =>
            Send<Models.AmazonPayment>(HttpMethod.Get, $"/v3/mobile_users/{userId}/amazon_payments", null);

        public async Task<bool> RedeemAmazonPayments(Models.RedeemPayment payment)
        {
            await SendRaw(HttpMethod.Post, $"/v3/mobile_users/{payment.UserId}/amazon_payments/redemptions", JsonApiConvert.Serialize(payment));
            return true;
        }

        // Asks the server how far an email's account is (registration status, and whether a password is set).
        public async Task<T> GetRegistrationStatusWithResponse<T>(RegistrationStatusRequest request)
        {
            var json = await SendRaw(HttpMethod.Post, "/v3/mobile_users/registration_status", JsonApiConvert.Serialize(request));
            return typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(DocumentRoot<>)
                ? (T)typeof(JsonApiConvert).GetMethod(nameof(JsonApiConvert.Read)).MakeGenericMethod(typeof(T).GetGenericArguments()[0]).Invoke(null, new object[] { json })
                : JsonApiConvert.Deserialize<T>(json);
        }
    }
}
