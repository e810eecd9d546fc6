/*
 * What the app keeps on the phone between starts: tokens, the registered email and its flags,
 * the study's settings and the current language.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Clinical6SDK.Models;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface ICacheService
    {
        Task<string> GetAuthToken();
        Task SaveAuthToken(string token);
        Task ClearAuthToken();
        Task<int> GetDeviceId();
        Task SaveDeviceId(int id);
        Task<int?> GetUserId();
        Task SaveUserId(int? id);
        Task<int?> GetSiteMemberId();
        Task<string> GetRegisteredEmail();
        Task SaveRegisteredEmail(string email);
        Task<bool> GetHasPin();
        Task SaveHasPin(bool hasPin);
        Task<bool> GetTermsOfUseAccepted();
        Task SaveTermsOfUseAccepted(bool accepted);
        Task SaveStudySettings(List<AppSettings> settings);
        Task<List<AppSettings>> GetAPIStudySettings();
        Task SaveAPIStudySettings(List<AppSettings> settings);
        Task<Language> GetCurrentLanguage();
        Task SaveCurrentLanguage(Language language);
        Task SaveVerificationCode(string code);
        Task ClearLocalData();
        Task ClearAll();

        // The video consultation a session was started for, and when.
        Task SaveVideoSession(string consultationId);

        Task SaveDateVideoSession(string ticks);
    }
}
