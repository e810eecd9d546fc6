/*
 * Writes dates the way the app shows and sends them: ISO 8601 for the study API, short local
 * labels for the participant.
 */
using System;
using System.Globalization;

namespace Xamarin.Forms.Clinical6.Core.Helpers
{
    public static class DateHelper
    {
        public static string ToIso8601DateTime(this DateTime date)
        {
            return date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        // e.g. "5 Mar 2024".
        public static string ToDateLabel(this DateTime date)
        {
            return date.ToString("d MMM yyyy", AppHelpers.GetCultureInfoSafely());
        }

        // e.g. "5 Mar 2024 | 9:30 AM", in the phone's time zone.
        public static string ToLocalDateTimeLabel(this DateTime date)
        {
            return date.ToLocalTime().ToString("d MMM yyyy | h:mm tt", AppHelpers.GetCultureInfoSafely());
        }

        // The text as a local date in the given format; the text itself when it is not a date.
        public static string TryParseDateTime(string text, string format)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date.ToLocalTime().ToString(format, AppHelpers.GetCultureInfoSafely())
                : text;
        }

        // As TryParseDateTime, but the time stays as written (no change of time zone).
        public static string TryParseDateTimeWithoutLocalTime(string text, string format)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date.ToString(format, AppHelpers.GetCultureInfoSafely())
                : text;
        }
    }
}
