/*
 * Passes a typed number between a field and its input; a comma typed as the decimal separator
 * becomes a point.
 */
using System;
using System.Globalization;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class CurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().Replace(",", ".");
        }
    }
}
