/*
 * Code-behind for the consent status screen. The constructor only builds the XAML layout and
 * leaves content and actions to the view model.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Clinical6.UI.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsentStatusPage : BaseContentPage<ConsentStatusViewModel>
    {
        #region [Constructor]
        public ConsentStatusPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
