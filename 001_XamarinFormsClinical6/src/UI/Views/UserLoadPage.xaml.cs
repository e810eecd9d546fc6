/*
 * The page shown while the app prepares the user before it starts, over UserLoadViewModel.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class UserLoadPage : BaseContentPage<UserLoadViewModel>
    {
        public UserLoadPage()
        {
            InitializeComponent();
        }
    }
}
