/*
 * Remote consent and its status, for the seed participant who still has to consent.
 */
using System.Linq;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// Signs in as the consent participant and accepts the policies. It then declines biometrics
    /// and reaches a home that shows the consent description, and checks consent from the side
    /// menu. Signing and closing the web page completes consent: the server account becomes active,
    /// and home drops the consent text. Cutting the network before the page closes gives a retry
    /// error instead. A grant the test marks with an error shows that message, and the signing page
    /// never opens.
    /// </summary>
    public class ConsentTests : StudyAppTest
    {
        /// <summary>
        /// Seed participant whose home shows the consent description instead of tasks until consent
        /// is signed; OpenMenu's policies steps show this account has not accepted the policies
        /// yet.
        /// </summary>
        const string Email = "consent@study.example";

        public ConsentTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// The steps must stay in this order: the policies page, then the biometric prompt, then
        /// home. Home is asserted to show the consent text before the menu text is returned, so
        /// each test starts from a consent-pending dashboard.
        /// </summary>
        string OpenMenu()
        {
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            Do("check " + T("PoliciesPagePolicyAcceptNewText"));
            Do("tap " + T("PoliciesPageContinueButtonText"));
            Assert.Contains(T("HomePageConsentDescription"), Do("tap " + T("BiometricBiometrisNotNow")));
            return Do("menu");
        }

        [Fact]
        public void SigningTheConsentCompletesIt()
        {
            OpenMenu();
            Assert.Contains(T("MyTasksStatusCardConsentInProgressTitle"), Do("item Consent status"));
            Do("back");
            Do("menu");
            Do("item Sign consent");
            // The begin tap must show a web view at the server's signing address for grant 1001;
            // TrimEnd keeps a Root ending in '/' from giving a doubled slash before consent.
            Assert.Contains("[web: " + Server.Root.TrimEnd('/') + "/consent/sign/1001]", Do("tap " + T("BeginEsignatureProcessText")));
            Assert.Contains(T("ConsentCompletedDescription"), Do("tap Close page"));

            // Continuing after completion returns home with no consent text, and the server
            // account moves to active.
            var screen = Do("tap " + T("PinActionContinue"));
            Assert.Contains("=== Home ===", screen);
            Assert.DoesNotContain(T("HomePageConsentDescription"), screen);
            Assert.Equal("active", Study.User(Email).AccountState);
            Do("menu");
            Assert.Contains(T("ConsentCompletedDescription"), Do("item Consent status"));
        }

        [Fact]
        public void ClosingTheSigningPageWhenTheServerIsUnreachableShowsAnError()
        {
            OpenMenu();
            Do("item Sign consent");
            Do("tap " + T("BeginEsignatureProcessText"));
            // The network is cut only after the signing page is open, so only what happens when
            // the page closes meets an unreachable server.
            Reachable(false);
            var screen = Do("tap Close page");
            Assert.Contains(T("ErrorMessageRetry"), screen);
            Assert.DoesNotContain(T("ConsentCompletedDescription"), screen);
        }

        [Fact]
        public void AGrantWithAnErrorShowsTheServersMessage()
        {
            // The edit is made under Study.Sync, the lock every study-data change in these tests
            // takes; Single requires this user to hold exactly one consent grant.
            lock (Study.Sync)
            {
                Study.User(Email).ConsentGrants.Single().Error = "The phone number +1 000 is not valid";
            }
            OpenMenu();
            Do("item Sign consent");
            var screen = Do("tap " + T("BeginEsignatureProcessText"));
            Assert.Contains(T("InvalidPhoneNumber"), screen);
            Assert.Contains("The phone number +1 000 is not valid", screen);
            // With no web marker, the error is shown in place of opening the signing page.
            Assert.DoesNotContain("[web:", screen);
        }
    }
}
