/*
 * Shows the home tab's task list through a custom cell template; on each appearance it loads
 * consultation status, then starts auto-refresh, which disappearing switches off.
 */
using System;
using RalveRa.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.UI.Views;
using Xamarin.Forms.Xaml;

namespace RalveRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : BaseContentPage<MyTasksRenderViewModel>
    {
        public HomePage()
        {
            Title = AppHelpers.Localized("DashboardMasterPageHomeText");
            IconImageSource = "iconTaskMaterial";

            InitializeComponent();
            // tasksList is assigned only by InitializeComponent, so the template must be set after
            // that call.
            tasksList.ItemTemplate = new DataTemplate(CreateFlowCell);

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            ViewModel.AutoRefreshEnable = false;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            App.UpdateDevice();
            // A load already running is not started again, and auto-refresh here begins only once
            // the awaited load has finished.
            if (!ViewModel.LoadConsultationStatus.IsBusy)
            {
                await ViewModel.LoadConsultationStatus.Run();
                ViewModel.AutoRefreshEnable = true;
                ViewModel.AutoRefresh();
            }
        }
    }
}
