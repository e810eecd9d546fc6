/*
 * Looks up texts and resources: a text is the server's translation for its key, else the
 * app's resource file, else the key itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms.Clinical6.Core.Resources;

namespace Xamarin.Forms.Clinical6.Core.Helpers
{
    public static class AppHelpers
    {
        // The translations the server gave for the current language.
        public static IDictionary<string, string> Translations { get; set; } = new Dictionary<string, string>();

        public static string Localized(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            if (Translations.TryGetValue(key, out var text) && !string.IsNullOrEmpty(text))
                return text;
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }

        public static object GetResource(string key)
        {
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
        }

        public static T GetResource<T>(string key)
        {
            return GetResource(key) is T value ? value : default(T);
        }

        // The culture of the app's current language, or the phone's when that is not known.
        public static CultureInfo GetCultureInfoSafely()
        {
            try
            {
                return AppResources.Culture ?? CultureInfo.CurrentCulture;
            }
            catch (Exception)
            {
                return CultureInfo.InvariantCulture;
            }
        }
    }
}
