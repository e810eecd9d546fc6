/*
 * Stand-in for the client SDK: the mobile user's account calls.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Clinical6SDK.Services.Requests;
using JsonApiSerializer;
using JsonApiSerializer.JsonApi;

namespace Clinical6SDK.Services
{
    public class Clinical6MobileUserService : JsonApiHttpService
    {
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
