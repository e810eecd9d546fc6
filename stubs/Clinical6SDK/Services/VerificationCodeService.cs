/*
 * Stand-in for the client SDK: turns a study's verification code into the address of its API.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Clinical6SDK.Services
{
    public class VerificationCodeResponse
    {
        [JsonProperty("hostname")]
        public string Hostname { get; set; }
    }

    public class VerificationCodeService : Clinical6BaseService
    {
        public VerificationCodeService()
        {
            BaseUrl = ClientSingleton.Instance.VerificationCodeUrl ?? ClientSingleton.Instance.BaseUrl;
        }

        public Task<VerificationCodeResponse> GetHostname(string code) => Send<VerificationCodeResponse>(HttpMethod.Get, $"/v3/verification_codes/{code}", null);
    }
}
