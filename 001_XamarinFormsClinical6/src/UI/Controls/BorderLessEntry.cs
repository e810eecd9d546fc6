/*
 * Extends Entry with a RightTitle string property, backed by a bindable property whose default is
 * the localized text for the NavActionDone key.
 */
using Xamarin.Forms;
using static Xamarin.Forms.Clinical6.UI.Constants.ControlsConstants;
using Xamarin.Forms.Clinical6.Core.Helpers;

namespace Xamarin.Forms.Clinical6.UI.Controls
{
    public class BorderLessEntry : Entry
    {
        /// <summary>
        /// The default is computed once, when the type is first initialized, so every entry shares
        /// that text until RightTitle is set.
        /// </summary>
        public static readonly BindableProperty RightTitleProperty = BindableProperty.CreateAttached("RightTitle", typeof(string), typeof(BorderLessEntry), AppHelpers.Localized("NavActionDone"));

        public string RightTitle
        {
            get { return (string)GetValue(RightTitleProperty); }
            set { SetValue(RightTitleProperty, value); }
        }
        public BorderLessEntry()
        {
        }
    }
}
