/*
 * Stand-in for the client SDK's HTTP services: JSON:API requests against the study API with the
 * Bearer token. A request that the server refuses throws Clinical6ServerException.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Clinical6SDK.Common.Exceptions;
using Clinical6SDK.Services.Requests;
using JsonApiSerializer;

namespace Clinical6SDK.Services
{
    public class Clinical6BaseService
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static int _inFlight;

        // Requests that have not come back yet (the phone stand-in waits for them).
        public static int InFlight => _inFlight;

        string _baseUrl;
        string _authToken;

        public string BaseUrl { get => _baseUrl ?? ClientSingleton.Instance.BaseUrl; set => _baseUrl = value; }

        public string AuthToken { get => _authToken ?? ClientSingleton.Instance.AuthToken; set => _authToken = value; }

        public Task<T> Get<T>(Options options) => Send<T>(HttpMethod.Get, options.Url, null);

        // Reads a resource: from options.Url when given, else from the model's /v3/<type>/<id>.
        public Task<T> Get<T>(T model, Options options = null) => Send<T>(HttpMethod.Get, options?.Url ?? JsonApiHttpService.PathOf(model), null);

        // Sends a request and returns the raw JSON:API document it answered with.
        public async Task<string> SendRaw(HttpMethod method, string url, string body)
        {
            var request = new HttpRequestMessage(method, BaseUrl.TrimEnd('/') + "/" + url.TrimStart('/'));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(AuthToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AuthToken);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            Interlocked.Increment(ref _inFlight);
            try
            {
                var response = await Client.SendAsync(request);
                var json = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new Clinical6ServerException((int)response.StatusCode, json);
                return json;
            }
            finally
            {
                Interlocked.Decrement(ref _inFlight);
            }
        }

        public async Task<T> Send<T>(HttpMethod method, string url, string body)
        {
            var json = await SendRaw(method, url, body);
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonApiConvert.Deserialize<T>(json);
        }
    }
}
