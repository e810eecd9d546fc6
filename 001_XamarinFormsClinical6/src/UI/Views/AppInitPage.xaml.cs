/*
 * The start page: busy while the app starts, and the reason with a retry button when it can't.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class AppInitPage : BaseContentPage<AppInitViewModel>
    {
        // True when every bound value is true.
        public static readonly IMultiValueConverter AllTrue = new AllTrueConverter();

        public AppInitPage()
        {
            InitializeComponent();
        }

        class AllTrueConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values.All(v => v is bool b && b);

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
