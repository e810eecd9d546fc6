/*
 * The participant's alerts: the pending, unarchived notifications the study sent through the app,
 * newest first. Archiving one removes it from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Clinical6SDK;
using Clinical6SDK.Helpers;
using Clinical6SDK.Services.Requests;
using Xamarin.Forms.Clinical6.Core.Helpers;
using Xamarin.Forms.Clinical6.Core.Models;
using Xamarin.Forms.Clinical6.Core.Services;
using Xamarin.Forms.Clinical6.Views;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public class AlertsViewModel : BaseViewModel
    {
        readonly IClinical6Instance _clinical6;
        /// <summary>
        /// Starts empty, so HasNoAlerts is true until the first load fills the list.
        /// </summary>
        List<Swipeable> _notifications = new List<Swipeable>();
        bool _isRefreshing;

        public AlertsViewModel(INavigationService navigationService, IClinical6Instance clinical6Instance) : base(navigationService)
        {
            _clinical6 = clinical6Instance;
        }

        public List<Swipeable> Notifications
        {
            get => _notifications;
            set
            {
                SetProperty(ref _notifications, value);
                // HasNoAlerts is computed from the list and has no setter of its own, so its
                // change is raised here by hand; without this the empty-state view would keep its
                // old value after each load.
                OnPropertyChanged(nameof(HasNoAlerts));
            }
        }

        public bool HasNoAlerts => Notifications.Count == 0;

        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }

        public ICommand RefreshCommand => new Command(async () =>
        {
            IsRefreshing = true;
            try
            {
                await LoadAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Alerts Exception: {ex}");
            }
            // Reset after the catch, so the refresh spinner also stops when LoadAsync throws.
            IsRefreshing = false;
        });

        public ICommand ArchiveCommand => new Command<Swipeable>(async item =>
        {
            // The cast relies on LoadAsync, which builds every Swipeable with a Notification as
            // its Item.
            var notification = (Notification)item.Item;
            // Marked archived locally before the update is sent, so the reload that follows drops
            // it through the ArchivedAt filter in LoadAsync.
            notification.ArchivedAt = DateTime.UtcNow;
            await _clinical6.Update(notification);
            await LoadAsync();
        });

        async Task LoadAsync()
        {
            // The server is asked only for notifications in the "pending" state; the remaining
            // filtering happens on the phone.
            var options = new Options { UriQuery = new { state = new[] { "pending" } } };
            var notifications = await _clinical6.GetChildren<List<Notification>>(_clinical6.User, new Notification().Type, options);
            // Keeps only the "api" channel and unarchived ones, newest CreatedAt first.
            var shown = notifications.Where(n => n.ChannelType == "api" && !n.ArchivedAt.HasValue).OrderByDescending(n => n.CreatedAt).ToList();
            Notifications = shown.Select(n => new Swipeable { Item = n, Title = n.Title, Description = n.Message }).ToList();
            // Each cast yields null if the home page is not the dashboard, its detail not a
            // navigation page or its top page not the tab page; the badge update is then skipped.
            var tabs = ((MainService.HomePage?.Value as DashboardMasterPage)?.Detail as NavigationPage)?.CurrentPage as DashboardTabPage;
            // The badge counts the unread ones among those shown: of 5 shown alerts with 2 having
            // ReadAt set, it shows 3.
            tabs?.DashboardTabPageBadgeEvent(this, shown.Count(n => !n.ReadAt.HasValue));
        }

        protected override Task InitImplementation() => Task.CompletedTask;
    }
}
