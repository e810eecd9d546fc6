/*
 * Displays alerts and refreshes them each time the page appears.
 */
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Clinical6.Core.ViewModels;

namespace Xamarin.Forms.Clinical6.Views
{
    public partial class AlertsPage : BaseContentPage<AlertsViewModel>
    {
        public AlertsPage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var data = this.BindingContext as AlertsViewModel;

            // The IsRefreshing check keeps a second refresh from starting while one is running. A
            // binding context that is null or not an AlertsViewModel skips the refresh.
            if ((data != null) && (!data.IsRefreshing))
                data.RefreshCommand.Execute(null);
        }
    }
}
