/*
 * Keeps the cached values as JSON in the app's settings on the phone.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Clinical6SDK.Models;
using Newtonsoft.Json;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Every cached key is stored under this prefix, e.g. "Cache.AuthToken", apart from the
        /// app's other settings.
        /// </summary>
        const string Prefix = "Cache.";

        // Kept by ClearAll: the API's address and key chosen for this phone.
        const string ApiStudySettings = "ApiStudySettings";

        /// <summary>
        /// The keys ClearAll wipes.
        /// </summary>
        static readonly string[] Keys =
        {
            "AuthToken", "DeviceId", "UserId", "RegisteredEmail", "HasPin", "TermsOfUseAccepted", "StudySettings", "CurrentLanguage", "VerificationCode", "VideoSession", "DateVideoSession"
        };

        /// <summary>
        /// Values are stored as JSON, e.g. true as "true" and a token as a quoted string. A missing
        /// key gives default(T): 0 for DeviceId, null for UserId, false for HasPin.
        /// </summary>
        static T Get<T>(string key)
        {
            var json = Settings.GetProperty(Prefix + key);
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        static Task Save<T>(string key, T value)
        {
            // A null value stores null instead of the JSON text "null".
            Settings.SetProperty(Prefix + key, value == null ? null : JsonConvert.SerializeObject(value));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reading the token also loads it into the shared client, so later API calls send it.
        /// </summary>
        public Task<string> GetAuthToken()
        {
            ClientSingleton.Instance.AuthToken = Get<string>("AuthToken");
            return Task.FromResult(ClientSingleton.Instance.AuthToken);
        }
        /// <summary>
        /// The client gets the token before it is stored; ClearAuthToken passes null, clearing
        /// both.
        /// </summary>
        public Task SaveAuthToken(string token)
        {
            ClientSingleton.Instance.AuthToken = token;
            return Save("AuthToken", token);
        }
        public Task ClearAuthToken() => SaveAuthToken(null);
        public Task<int> GetDeviceId() => Task.FromResult(Get<int>("DeviceId"));
        public Task SaveDeviceId(int id) => Save("DeviceId", id);
        public Task<int?> GetUserId() => Task.FromResult(Get<int?>("UserId"));
        public Task SaveUserId(int? id) => Save("UserId", id);
        // The signed-in user's site membership, kept by the sign-in as the "SiteMember" property.
        public Task<int?> GetSiteMemberId() => Task.FromResult(Application.Current?.Properties.TryGetValue("SiteMember", out var id) == true && id != null ? (int?)System.Convert.ToInt32(id) : null);
        public Task<string> GetRegisteredEmail() => Task.FromResult(Get<string>("RegisteredEmail"));
        public Task SaveRegisteredEmail(string email) => Save("RegisteredEmail", email);
        public Task SaveVideoSession(string consultationId) => Save("VideoSession", consultationId);
        public Task SaveDateVideoSession(string ticks) => Save("DateVideoSession", ticks);
        public Task<bool> GetHasPin() => Task.FromResult(Get<bool>("HasPin"));
        public Task SaveHasPin(bool hasPin) => Save("HasPin", hasPin);
        public Task<bool> GetTermsOfUseAccepted() => Task.FromResult(Get<bool>("TermsOfUseAccepted"));
        public Task SaveTermsOfUseAccepted(bool accepted) => Save("TermsOfUseAccepted", accepted);
        public Task SaveStudySettings(List<AppSettings> settings) => Save("StudySettings", settings);
        public Task<List<AppSettings>> GetAPIStudySettings() => Task.FromResult(Get<List<AppSettings>>(ApiStudySettings));
        public Task SaveAPIStudySettings(List<AppSettings> settings) => Save(ApiStudySettings, settings);
        public Task<Language> GetCurrentLanguage() => Task.FromResult(Get<Language>("CurrentLanguage"));
        public Task SaveCurrentLanguage(Language language) => Save("CurrentLanguage", language);
        public Task SaveVerificationCode(string code) => Save("VerificationCode", code);

        // Forgets the signed-in user's data (a new build starts clean).
        public Task ClearLocalData()
        {
            // Only the user id and study settings go; the token, email, PIN flag and language
            // stay.
            foreach (var key in new[] { "UserId", "StudySettings" })
                Settings.SetProperty(Prefix + key, null);
            return Task.CompletedTask;
        }

        public Task ClearAll()
        {
            // Resets the stored keys; the client's token is also dropped below, so the next
            // request is not sent with the old one.
            foreach (var key in Keys)
                Settings.SetProperty(Prefix + key, null);
            ClientSingleton.Instance.AuthToken = null;
            return Task.CompletedTask;
        }
    }
}
