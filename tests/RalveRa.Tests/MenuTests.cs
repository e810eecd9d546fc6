/*
 * The dashboard's side menu and what it opens (appointments, activity history), signing out, and
 * archiving alerts.
 */
using System;
using System.Linq;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// Signs in as the active seed participant and works through the side menu: its entries,
    /// upcoming appointments, sign-out, archiving alerts and the activity history of a submitted
    /// diary. The sign-out test starts a second phone on the same data folder to check that the
    /// signed-out state survives a restart. The history test moves a seed task's date, fills in the
    /// diary, then reads the submission back with its answers.
    /// </summary>
    public class MenuTests : StudyAppTest
    {
        const string Email = "active@study.example";

        public MenuTests(ServerFixture server) : base(server)
        {
        }

        string SignIn()
        {
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            return Do("tap Sign in");
        }

        [Fact]
        public void TheMenuListsItsEntriesAndEachOpensItsScreen()
        {
            SignIn();
            var screen = Do("menu");
            Assert.Contains("- Alerts", screen);
            Assert.Contains("- Appointments", screen);
            Assert.Contains("- Activity history", screen);
            Assert.Contains("(" + T("MenuPageSignOutText") + ")", screen);

            screen = Do("item Appointments");
            // Only future appointments, soonest first; the seed holds two of these and exactly one
            // past one, which Single below requires.
            var upcoming = Study.User(Email).Appointments.Where(a => a.Date > DateTimeOffset.UtcNow).OrderBy(a => a.Date).ToList();
            Assert.Equal(2, upcoming.Count);
            // Dates are formatted in local time, as the list shows them.
            Assert.All(upcoming, a => Assert.Contains(a.Date.ToLocalTime().ToString("dd MMM yyyy | dddd | h:mm tt"), screen));
            Assert.DoesNotContain(Study.User(Email).Appointments.Single(a => a.Date < DateTimeOffset.UtcNow).Date.ToLocalTime().ToString("dd MMM yyyy"), screen);
            // Back from a menu screen returns to the open menu, not home.
            Assert.Contains("(menu open)", Do("back"));
            Assert.Contains("Diary reminder", Do("item Alerts"));
        }

        [Fact]
        public void NoAppointmentsShowTheEmptyTexts()
        {
            lock (Study.Sync)
            {
                Study.User(Email).Appointments.Clear();
            }
            SignIn();
            Do("menu");
            Assert.Contains(T("AppointmentsPageNoUpcomingAppointments"), Do("item Appointments"));
        }

        [Fact]
        public void SigningOutEndsTheSession()
        {
            SignIn();
            Do("menu");
            Assert.Contains(T("EmailPMAPageLabelSignInHeader"), Do("tap " + T("MenuPageSignOutText")));
            // Signing out must also remove every server session of this user.
            Assert.DoesNotContain(Study.Sessions.Values, s => s.UserId == Study.User(Email).Id);

            // The first phone is disposed and a second one started on its data folder, like a
            // relaunch; it must open on sign-in, so nothing kept there signs the user back in.
            Phone.Dispose();
            var next = new PhoneHost.Phone(Phone.DataFolder);
            next.Start(() => new global::RalveRa.App(), app => ((global::RalveRa.App)app).CreateMainPage());
            try
            {
                Assert.Contains(T("EmailPMAPageLabelSignInHeader"), next.Do("show"));
            }
            finally
            {
                // The finally block disposes the second phone even if the assertion fails.
                next.Dispose();
            }
        }

        [Fact]
        public void ArchivingAnAlertRemovesItUntilNoneIsLeft()
        {
            SignIn();
            Do("tap " + T("AlertsText"));
            // The first X archives notification 401, the Diary reminder, which the server records;
            // the badge falls from two to one.
            var screen = Do("tap X");
            Assert.DoesNotContain("Diary reminder", screen);
            Assert.Contains("[" + T("AlertsText") + " (1)]", screen);
            Assert.NotNull(Study.User(Email).Notifications.Single(n => n.Id == 401).ArchivedAt);

            screen = Do("tap X");
            Assert.Contains(T("NoAlertsTitle"), screen);
            Assert.Contains(T("NoAlertsDescription"), screen);
            // With no alert left, the badge shows no count at all.
            Assert.Contains("[" + T("AlertsText") + "]", screen);
        }

        [Fact]
        public void ASubmittedSurveyIsInTheHistoryWithItsAnswers()
        {
            // The seed's completed diary: last day of the previous month, whose date text sorts after today's.
            lock (Study.Sync)
            {
                // Example: on the 15th, today minus 15 days is the last day of the previous month.
                Study.User(Email).Tasks.Single(t => t.Id == 303).ResolvedAt = DateTimeOffset.Now.Date.AddDays(-DateTime.Today.Day);
            }
            SignIn();
            Do("tap Start diary");
            Do("item Well");
            Do("tap Next");
            Do("tap About your day");
            // Today's date answers the medicine question; it is read back below as d MMM yyyy.
            Do("pick dt " + DateTime.Today.ToString("yyyy-MM-dd"));
            Do("check These answers are about today.");
            Do("tap Next");
            Do("check My answers are true and complete.");
            Do("tap Submit");

            Do("menu");
            // Keeps only the diary rows; two are expected, the seed's completed diary and this
            // submission.
            var rows = Do("item Activity history").Split('\n').Where(l => l.StartsWith("- Daily symptom diary")).ToList();
            Assert.Equal(2, rows.Count);
            // Today's row must come first even though the seed row's date text sorts after it.
            Assert.Contains(DateTime.Today.ToString("dd MMM yyyy"), rows[0]);
            // Substring(2) drops the "- " prefix to get the item name to open.
            var screen = Do("item " + rows[0].Substring(2));
            Assert.Contains("- Think about the whole day. | Well", screen);
            Assert.Contains("- When did you last take your study medicine? | " + DateTime.Today.ToString("d MMM yyyy"), screen);
        }
    }
}
