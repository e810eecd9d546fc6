/*
 * The app's small settings: strings and flags kept on the phone's preferences.
 */
using Xamarin.Essentials;

namespace Xamarin.Forms.Clinical6.Core.Helpers
{
    public static class Settings
    {
        // When the participant last consented (cleared when the study address changes).
        public static string LastConsentedAt { get => GetProperty(nameof(LastConsentedAt)); set => SetProperty(nameof(LastConsentedAt), value); }

        public static string GetProperty(string key)
        {
            return Preferences.Get(key, null);
        }

        public static void SetProperty(string key, string value)
        {
            Preferences.Set(key, value);
        }

        public static bool GetBoleanProperty(string key)
        {
            return bool.TryParse(GetProperty(key), out var value) && value;
        }

        public static void SetBoleanProperty(string key, bool value)
        {
            SetProperty(key, value.ToString());
        }

        public static bool PinFlagMigrationComplete
        {
            get => GetBoleanProperty(nameof(PinFlagMigrationComplete));
            set => SetBoleanProperty(nameof(PinFlagMigrationComplete), value);
        }
    }
}
