/*
 * Sign-in on the app's sign-in page and every outcome it routes; policies, biometrics and the
 * session timeout.
 */
using System;
using System.Linq;
using Xunit;

namespace RalveRa.Tests
{
    public class SignInTests : StudyAppTest
    {
        public SignInTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// An empty email skips typing into the email field, but the password is always typed
        /// before the tap.
        /// </summary>
        string SignIn(string email, string password = "Passw0rd!")
        {
            if (email.Length > 0)
                Do("type Email " + email);
            Do("type Password " + password);
            return Do("tap Sign in");
        }

        [Fact]
        public void ActiveParticipantSignsInToTheDashboard()
        {
            Start();
            var screen = SignIn("active@study.example");

            // The expected text is the tab list holding only the home tab, followed by '*'.
            Assert.Contains("tabs: [" + T("DashboardMasterPageHomeText") + "]*", screen);
            Assert.Contains(string.Format(T("HomeWelcome"), "Alex"), screen);
            Assert.Contains(T("MenuPageTitleText"), Do("menu"));
        }

        [Fact]
        public void FirstSignInAcceptsThePoliciesAndSkipsBiometrics()
        {
            Start();
            var screen = SignIn("firsttime@study.example");
            // On the first sign-in the policies page shows its continue button disabled until the
            // accept box is checked.
            Assert.Contains(T("PoliciesPageContinueButtonText") + ") disabled", screen);

            // Each link must show its own policy body and none of the others. Single requires the
            // study to hold exactly one policy of each kind.
            var links = new[] { ("PoliciesPageTermsLinkText", "terms_of_use"), ("PoliciesPagePrivacyPolicyText", "privacy_policy"), ("PoliciesPageAntiSpamLinkText", "anti_spam_policy") };
            foreach (var (link, kind) in links)
            {
                screen = Do("tap " + T(link));
                var policy = Study.Policies.Single(p => p.Kind == kind);
                Assert.Contains(policy.Body, screen);
                Assert.All(Study.Policies.Where(p => p.Kind != kind), p => Assert.DoesNotContain(p.Body, screen));
                Do("tap " + T("PolicyPageCloseText"));
            }
            // The all-policies link must show every body at once.
            screen = Do("tap " + T("PoliciesPageAllPoliciesLinkText"));
            Assert.All(Study.Policies, p => Assert.Contains(p.Body, screen));
            Do("tap " + T("PolicyPageCloseText"));

            Do("check " + T("PoliciesPagePolicyAcceptNewText"));
            screen = Do("tap " + T("PoliciesPageContinueButtonText"));
            // A TermsOfUseAcceptedAt value on the server shows the acceptance was sent, and the
            // biometric offer follows.
            Assert.NotNull(Study.User("firsttime@study.example").TermsOfUseAcceptedAt);
            Assert.Contains(T("BiometricBiometrisNotNow"), screen);

            screen = Do("tap " + T("BiometricBiometrisNotNow"));
            Assert.Contains(string.Format(T("HomeWelcome"), "Jordan"), screen);
        }

        [Fact]
        public void AcceptingThePoliciesWhenTheServerIsUnreachableShowsAnError()
        {
            Start();
            SignIn("firsttime@study.example");
            Do("check " + T("PoliciesPagePolicyAcceptNewText"));
            // The server becomes unreachable only after the box is checked, so just the continue
            // tap fails. Once the server is reachable again and the dialog is closed, the same tap
            // reaches the biometric offer without checking the box again.
            Reachable(false);
            var screen = Do("tap " + T("PoliciesPageContinueButtonText"));
            Assert.Contains(T("ErrorMessageRetry"), screen);
            Reachable(true);
            Do("tap " + T("DialogOk"));
            Assert.Contains(T("BiometricBiometrisNotNow"), Do("tap " + T("PoliciesPageContinueButtonText")));
        }

        [Fact]
        public void EnabledBiometricsSignInAtTheNextStart()
        {
            Start();
            SignIn("firsttime@study.example");
            Do("check " + T("PoliciesPagePolicyAcceptNewText"));
            Do("tap " + T("PoliciesPageContinueButtonText"));
            // Choosing the fingerprint and authenticating reaches home. After Restart on the same
            // phone folder, the app asks for the fingerprint instead of the sign-in form.
            Do("tap " + T("BiometricUseFingerprint"));
            Assert.Contains(string.Format(T("HomeWelcome"), "Jordan"), Do("tap Authenticate"));

            Assert.Contains("Touch the fingerprint sensor", Restart());
            Assert.Contains(string.Format(T("HomeWelcome"), "Jordan"), Do("tap Authenticate"));
        }

        [Fact]
        public void DisabledAccountGetsAnAlert()
        {
            Start();
            var screen = SignIn("disabled@study.example");

            // A disabled account gets the friendly error dialog carrying the disabled-account
            // message.
            Assert.Contains("dialog: " + T("ErrorMessageFriendly"), screen);
            Assert.Contains(T("EmailEntryViewModelAccountDisabledMsg"), screen);
        }

        [Fact]
        public void InactiveAccountsShowTheDisabledAccountPage()
        {
            Start();
            // The study-complete account shows the inactive-account page, whose privacy link shows
            // all the policy bodies.
            var screen = SignIn("study_complete@study.example");
            Assert.Contains(T("InactiveAccountDescription"), screen);

            screen = Do("tap " + T("EmailPMAPagePrivacyLinkText"));
            Assert.All(Study.Policies, p => Assert.Contains(p.Body, screen));
        }

        [Fact]
        public void UnknownEmailGetsAnAlert()
        {
            Start();
            var screen = SignIn("nobody@study.example");

            // An unknown email gets an alert with the remaining-attempts text.
            Assert.Contains("dialog: " + T("LoginPMAViewModelAlertHeaderText"), screen);
            Assert.Contains(T("LoginPMAViewModelRemainingAtemptTextBody"), screen);
        }

        [Fact]
        public void AnUnreachableServerIsNotTakenForWrongCredentials()
        {
            Start();
            // With the server unreachable, the sign-in must show the retry error and not the
            // remaining-attempts text. A network failure is therefore not reported like wrong
            // credentials.
            Reachable(false);
            var screen = SignIn("active@study.example");
            Assert.Contains(T("ErrorMessageRetry"), screen);
            Assert.DoesNotContain(T("LoginPMAViewModelRemainingAtemptTextBody"), screen);
        }

        [Fact]
        public void WrongPasswordGetsTheInvalidCredentialsAlert()
        {
            Start();
            var screen = SignIn("active@study.example", "wrong");

            Assert.Contains("dialog: " + T("InvalidCredentialsTitle"), screen);
            // One wrong password must count exactly one failed sign-in on the server.
            Assert.Equal(1, Study.User("active@study.example").FailedSignIns);
        }

        [Fact]
        public void RepeatedWrongPasswordsLockTheAccount()
        {
            Start();
            // The email and password stay filled, so each later 'Sign in' tap repeats the wrong
            // password. The third failure shows the locked page and locks the account on the
            // server.
            SignIn("locktest@study.example", "wrong");
            Do("tap " + T("OkTitle"));
            Do("tap Sign in");
            Do("tap " + T("OkTitle"));
            var screen = Do("tap Sign in");
            Assert.Contains(T("LockedPageLockAccountText"), screen);
            Assert.True(Study.User("locktest@study.example").Locked);

            Assert.Contains(T("ForgotPinEnterEmailPageSendEmailText"), Do("tap " + T("LockedPageResetPasswordText")));
            Do("back");
            Assert.Contains(T("EmailPMAPageEmailPlaceholder"), Do("tap " + T("LockedPageReturnToSignInText")));
        }

        [Fact]
        public void ExpiredPasswordShowsTheExpiredPage()
        {
            Start();
            var screen = SignIn("expired@study.example");
            Assert.Contains(T("PasswordExpiredPagePasswordExpiredText"), screen);
            // The version line is VersionFormatText formatted with '1.0.0', the version this test
            // expects the app to report.
            Assert.Contains(string.Format(T("VersionFormatText"), "1.0.0"), screen);

            screen = Do("tap " + T("EmailPMAPagePrivacyLinkText"));
            Assert.Contains(Study.Policies.Single(p => p.Kind == "privacy_policy").Body, screen);
            Do("tap " + T("PolicyPageCloseText"));
            Assert.Contains(T("ForgotPinEnterEmailPageSendEmailText"), Do("tap " + T("PasswordExpiredPageResetPasswordText")));
        }

        /// <summary>
        /// Two cases: an empty email shows the required-email text, and 'active@study' shows the
        /// invalid-email text. Neither may open a dialog or add a failed sign-in to the known
        /// account.
        /// </summary>
        [Theory]
        [InlineData("", "LoginPMAViewModelEmailReqText")]
        [InlineData("active@study", "ForgotPinEnterEmailViewModelInvalidEmailText")]
        public void BadEmailShowsTheErrorAndSendsNothing(string email, string error)
        {
            Start();
            var screen = SignIn(email, "wrong");

            Assert.Contains(T(error), screen);
            Assert.DoesNotContain("dialog:", screen);
            Assert.Equal(0, Study.User("active@study.example").FailedSignIns);
        }

        [Fact]
        public void SessionTimeoutAsksToSignInAgain()
        {
            Start();
            SignIn("active@study.example");
            // The timeout is set on the running MainService after sign-in. Waiting 3 seconds
            // passes the 1-second timeout and brings up the session-timeout page.
            Xamarin.Forms.Clinical6.MainService.Instance.SessionTimeout = TimeSpan.FromSeconds(1);

            var screen = Do("wait 3");
            Assert.Contains(T("SessionTimeOutPageHeaderText"), screen);
            // The page refreshes its fields off the main thread when it appears; let that finish first.
            Do("wait 1");

            // Only the password is asked for, and the right one returns to the home screen with
            // the welcome text.
            Do("type " + T("SessionTimeOutPagePasswordPlaceHolderText") + " Passw0rd!");
            screen = Do("tap " + T("SessionTimeOutPageSigInText"));
            Assert.Contains(string.Format(T("HomeWelcome"), "Alex"), screen);
        }
    }
}
