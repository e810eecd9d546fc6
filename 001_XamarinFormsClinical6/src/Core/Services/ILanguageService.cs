/*
 * The study's languages and the server's translations of the app's texts.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Clinical6SDK.Models;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface ILanguageService
    {
        Task<List<Language>> GetLanguages();

        // Loads the language's translations for the app's texts and makes it the current language.
        Task GetTranslations(Language language);
    }
}
