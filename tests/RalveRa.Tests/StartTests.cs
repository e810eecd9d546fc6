/*
 * The start: init reaches the sign-in page, and waits for the network when it is off.
 */
using Xunit;

namespace RalveRa.Tests
{
    public class StartTests : StudyAppTest
    {
        public StartTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void StartShowsTheSignInPage()
        {
            // Start returns the first screen after launch. It must hold the header, both fields,
            // the sign-in button (shown in parentheses) and both links.
            var screen = Start();

            Assert.Contains(T("EmailPMAPageLabelSignInHeader"), screen);
            Assert.Contains(T("EmailPMAPageEmailPlaceholder"), screen);
            Assert.Contains(T("EmailPMAPagePasswordPlaceholder"), screen);
            Assert.Contains("(" + T("EmailPMAPageSignInBtnText") + ")", screen);
            Assert.Contains(T("EmailPMAPageForgotPasswordText"), screen);
            Assert.Contains(T("EmailPMAPagePrivacyLinkText"), screen);
        }

        [Fact]
        public void StartWithoutNetworkWaitsForIt()
        {
            // The network is off before Start, so the app shows the no-internet page and not the
            // sign-in fields. Turning the network on must move on to sign-in without another
            // start.
            Phone.SetNetwork(false);

            var screen = Start();
            Assert.Contains(T("NoInternetErrorTitle"), screen);
            Assert.Contains(T("NoInternetErrorMessage2"), screen);
            Assert.DoesNotContain(T("EmailPMAPageEmailPlaceholder"), screen);

            screen = Do("network on");
            Assert.Contains(T("EmailPMAPageEmailPlaceholder"), screen);
        }
    }
}
