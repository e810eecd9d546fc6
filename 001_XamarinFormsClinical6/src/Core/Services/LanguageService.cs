/*
 * Reads languages and translations from the study API.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Clinical6SDK.Models;
using Clinical6SDK.Services;
using Clinical6SDK.Services.Requests;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Resources;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public class LanguageService : ILanguageService
    {
        readonly ICacheService _cacheService;

        public LanguageService(ICacheService cacheService)
        {
            _cacheService = cacheService;
        }

        public Task<List<Language>> GetLanguages()
        {
            // This request carries no auth token.
            return new Clinical6BaseService { BaseUrl = EnvironmentConfig.ApiRoot }.Get<List<Language>>(new Options { Url = "/v3/languages" });
        }

        public async Task GetTranslations(Language language)
        {
            // A null language leaves the translations, the culture and the cached language
            // unchanged.
            if (language == null)
                return;

            var translations = await new Clinical6BaseService { BaseUrl = EnvironmentConfig.ApiRoot }
                .Get<List<Translation>>(new Options { Url = $"/v3/languages/{language.Id}/translations" });
            // Entries with empty keys are dropped, and for a duplicate key the last entry wins; a
            // null reply replaces the translations with an empty dictionary.
            AppHelpers.Translations = (translations ?? new List<Translation>())
                .Where(t => !string.IsNullOrEmpty(t.Key))
                .GroupBy(t => t.Key)
                .ToDictionary(g => g.Key, g => g.Last().Value);
            try
            {
                // An Iso code the platform doesn't know sets AppResources.Culture to null instead
                // of failing, so resources follow the current UI culture.
                AppResources.Culture = new CultureInfo(language.Iso);
            }
            catch (CultureNotFoundException)
            {
                AppResources.Culture = null;
            }
            // The language is cached only after the translations have loaded; a failed request
            // throws before this point and the cached language stays as it was.
            await _cacheService.SaveCurrentLanguage(language);
        }
    }
}
