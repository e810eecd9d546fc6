/*
 * The dashboard's tabs: the app's home page first, then the alerts. Pages report the unread alert count through
 * DashboardTabPageBadgeEvent; each tab shows its count as BadgeText.
 */
using System;
using System.Linq;
using Xamarin.Forms.Clinical6.Core.ViewModels;
using Xamarin.Forms.Clinical6.UI;

namespace Xamarin.Forms.Clinical6.Views
{
    public class DashboardTabPage : TabbedPage
    {
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(DashboardTabPage), null);

        public DashboardTabPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            if (DependencyConfig.HomeViewModel != null)
                Children.Add((Page)Activator.CreateInstance(DependencyConfig.ViewModelPages[DependencyConfig.HomeViewModel]));
            Children.Add(new AlertsPage());
        }

        bool _initialized;

        // The tabs' view models start once, when the dashboard first shows, as pushed pages' do.
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (_initialized)
                return;
            _initialized = true;
            foreach (var page in Children.ToList())
                if (page.BindingContext is BaseViewModel viewModel)
                    await viewModel.Init();
        }

        public static string GetBadgeText(BindableObject page) => (string)page.GetValue(BadgeTextProperty);

        public static void SetBadgeText(BindableObject page, string value) => page.SetValue(BadgeTextProperty, value);

        // Shows the number of unread alerts on the alerts tab.
        public void DashboardTabPageBadgeEvent(object sender, int badge)
        {
            var alerts = Children.FirstOrDefault(c => c.GetType().Name == "AlertsPage");
            if (alerts != null)
                SetBadgeText(alerts, badge > 0 ? badge.ToString() : null);
        }
    }
}
