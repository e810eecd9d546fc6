/*
 * Home after sign-in: the participant's tasks and site card, contacting the site, refreshes,
 * the alerts badge and the phone's registration.
 */
using System;
using System.Linq;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// Signs in as a seed participant and checks the home built from the study data: greeting,
    /// study week, open-task cards and the primary site contact. Other tests change the server's
    /// data after sign-in. They use a pull refresh or a timed wait to see the change, and check the
    /// alerts badge against unread notifications. Further tests cover the push token and time zone
    /// that sign-in registers, a consent-pending participant, and a withdrawn one.
    /// </summary>
    public class HomeTests : StudyAppTest
    {
        const string Email = "active@study.example";

        public HomeTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// The optional email lets the consent test reuse the same sign-in; returns the home text.
        /// </summary>
        string SignIn(string email = Email)
        {
            Start();
            Do("type Email " + email);
            Do("type Password Passw0rd!");
            return Do("tap Sign in");
        }

        [Fact]
        public void HomeShowsTheOpenTasksAndTheSite()
        {
            var screen = SignIn();

            Assert.Contains(string.Format(T("HomeWelcome"), "Alex"), screen);
            Assert.Contains(string.Format(T("HomeWeek"), 5, 12), screen);
            var user = Study.User(Email);
            // Derives the expected open tasks; index i matches task and definition because Select
            // keeps order. A task counts only if it is not completed and its definition is shown
            // in the app and run by neither the system nor site staff.
            var open = user.Tasks.Select(t => Study.DefinitionById(t.DefinitionId))
                .Where((d, i) => user.Tasks[i].Status != "completed" && !d.SystemExecuted && !d.SiteUserExecuted && d.ShowInPma).ToList();
            Assert.Contains(string.Format(T("HomeYouHaveActivities"), open.Count), screen);
            // Each open task is expected as a card line "- title | body | (button)".
            Assert.All(open, d => Assert.Contains("- " + d.Title + " | " + d.Body + " | (" + d.Button + ")", screen));
            var site = Study.Sites.Single();
            // Single requires exactly one primary contact; the next test covers a site with none.
            var contact = site.Contacts.Single(c => c.IsPrimaryContact);
            Assert.Contains(site.Name, screen);
            Assert.Contains(site.Location.City, screen);
            Assert.Contains(contact.FirstName + ", " + contact.LastName, screen);
            Assert.Contains(contact.Phone, screen);
            Assert.Contains(contact.Email, screen);
        }

        [Fact]
        public void ASiteWithoutAPrimaryContactStillShowsItsName()
        {
            lock (Study.Sync)
            {
                // With every primary flag cleared there is no contact to show, yet the site's name
                // and city must still appear.
                Study.Sites.Single().Contacts.ForEach(c => c.IsPrimaryContact = false);
            }
            var screen = SignIn();
            Assert.Contains(Study.Sites.Single().Name, screen);
            Assert.Contains(Study.Sites.Single().Location.City, screen);
        }

        [Fact]
        public void ContactOpensAMailToTheSite()
        {
            SignIn();
            var screen = Do("tap " + T("ContactPageViewText"));

            var contact = Study.Sites.Single().Contacts.Single(c => c.IsPrimaryContact);
            Assert.Contains("* opened mailto:" + contact.Email, screen);
        }

        [Fact]
        public void HomeRefreshesOnPullAndEveryTenSeconds()
        {
            SignIn();
            Study.AddTask(Email, 2, title: "Extra questionnaire");
            // Starts a pull refresh on the tasks list in the first tab of the home master-detail
            // page, run on the phone loop because it touches pages.
            Phone.Loop.Invoke(() =>
            {
                var home = (Xamarin.Forms.Page)Xamarin.Forms.Clinical6.MainService.HomePage.Value;
                var tabs = (Xamarin.Forms.TabbedPage)((Xamarin.Forms.MasterDetailPage)home).Detail.Navigation.NavigationStack[0];
                ((Xamarin.Forms.ListView)tabs.Children[0].FindByName("tasksList")).BeginRefresh();
            });
            // The added task raises the activity count to three.
            Assert.Contains(string.Format(T("HomeYouHaveActivities"), 3), Do("show"));

            Study.AddNotification(Email, "New message", "Please call your site.");
            // The notification added after sign-in must reach the badge within 11 seconds with no
            // tap, one second past the ten-second refresh; 3 is the two seed alerts plus this one.
            Assert.Contains("[" + T("AlertsText") + " (3)]", Do("wait 11"));
        }

        [Fact]
        public void ARefreshShowsANewTaskInPlaceOfACompletedOne()
        {
            SignIn();
            lock (Study.Sync)
            {
                // Completing task 301 on the server removes its Start diary card after the
                // refresh, leaving two Start questionnaire cards: the seed's and the added one.
                Study.User(Email).Tasks.Single(t => t.Id == 301).Status = "completed";
            }
            Study.AddTask(Email, 2);
            var screen = Do("wait 11");
            // Counts lines, not occurrences, so each card counts once.
            Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("(Start questionnaire)")));
            Assert.DoesNotContain("Start diary", screen);
        }

        [Fact]
        public void AlertsTabShowsTheUnreadCount()
        {
            var screen = SignIn();

            // Counts only api-channel notifications that are neither read nor archived, the rule
            // the badge count must match.
            var unread = Study.User(Email).Notifications.Count(n => n.ChannelType == "api" && n.ReadAt == null && n.ArchivedAt == null);
            Assert.Contains("[" + T("AlertsText") + " (" + unread + ")]", screen);
            Assert.Contains(Study.User(Email).Notifications.First(n => n.ArchivedAt == null).Title, Do("tap " + T("AlertsText")));
        }

        [Fact]
        public void HomeRegistersThePhonesPushTokenAndTimeZone()
        {
            SignIn();

            // The token the app saved in the phone's preferences must be among the push ids the
            // server holds for this user.
            Assert.Contains(Xamarin.Essentials.Preferences.Get("PushDevicetoken", null), Study.PushIds(Email));
            Assert.Equal(TimeZoneInfo.Local.Id, Study.User(Email).Profile.TimeZone);
        }

        [Fact]
        public void ConsentRequiredParticipantSeesTheConsentTextInsteadOfTasks()
        {
            var user = Study.User("consent@study.example");
            // All three policies are marked accepted so sign-in skips the policies page and lands
            // on home.
            user.TermsOfUseAcceptedAt = user.PrivacyPolicyAcceptedAt = user.AntiSpamPolicyAcceptedAt = DateTimeOffset.UtcNow;
            var screen = SignIn("consent@study.example");

            Assert.Contains(T("HomePageConsentDescription"), screen);
            // No "- " line at all means no task cards are listed.
            Assert.DoesNotContain("- ", screen);
        }

        [Fact]
        public void WithdrawnParticipantIsSentToTheDisabledAccountPage()
        {
            SignIn();
            // The server withdraws the account after sign-in; the next timed refresh within 11
            // seconds must move the app to the disabled-account page.
            Study.SetAccountState(Email, "withdrawn");

            Assert.Contains(T("InactiveAccountDescription"), Do("wait 11"));
        }
    }
}
