/*
 * The side menu's page over MenuViewModel; it loads its entries the first time it appears.
 */
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.UI.Views
{
    public partial class MenuPage : BaseContentPage<MenuViewModel>
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!ViewModel.Initialized)
                await ViewModel.Init();
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ViewModel.OpenCommand.Execute(e.Item);
        }
    }
}
