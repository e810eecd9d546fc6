/*
 * Links that arrive on the phone: the mailed password reset (also from the expired-password page)
 * and the invitation of a new or an existing participant.
 */
using System.Linq;
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// The base constructor calls Study.Reset() and gives each test a new phone folder. A password
    /// changed by one test is therefore not what the next test starts with.
    /// </summary>
    public class PasswordTests : StudyAppTest
    {
        public PasswordTests(ServerFixture server) : base(server)
        {
        }

        // Asks for a reset mail from the sign-in page (or the page the app is on) and opens its link.
        string OpenResetLink(string email)
        {
            // The email is typed on the page that the first tap opens. LastMail is read only after
            // the send tap, so it returns the mail this request produced and not an earlier one.
            Do("tap " + T("EmailPMAPageForgotPasswordText"));
            Do("type " + T("ForgotPinEnterEmailLabel") + " " + email);
            Do("tap " + T("ForgotPinEnterEmailPageButtonSendLinkText"));
            // Returns the screen shown after opening the mailed link, which callers check for the
            // reset page.
            return Do("open " + Study.LastMail(email).Link);
        }

        /// <summary>
        /// Fills the code, the new password and its confirmation in that order, taps the reset
        /// button and returns the resulting screen. The two password values are separate parameters
        /// so that a test can make them differ.
        /// </summary>
        string Reset(string code, string password, string confirmation)
        {
            Do("type " + T("ForgotPinActivationCodePlaceHolder") + " " + code);
            Do("type " + T("CreatePinEntryPlaceholder") + " " + password);
            Do("type " + T("CreatePinConfirmationEntryPlaceholder") + " " + confirmation);
            return Do("tap " + T("LockedPageResetPasswordText"));
        }

        /// <summary>
        /// Finds the fields by the literal labels Email and Password rather than through T. Returns
        /// the screen after the sign-in tap, which may show an alert.
        /// </summary>
        string SignIn(string email, string password)
        {
            Do("type Email " + email);
            Do("type Password " + password);
            return Do("tap Sign in");
        }

        [Fact]
        public void TheResetLinkSetsANewPassword()
        {
            Start();
            Assert.Contains(T("ForgotPinResetPageText"), OpenResetLink("active@study.example"));
            // The code comes from the same mail whose link was opened. It can only be read after
            // OpenResetLink, because that call is what sends the mail.
            var code = Study.LastMail("active@study.example").Code;

            Assert.Contains(T("ForgotPinResetSuccessPageText"), Reset(code, "NewPass1!", "NewPass1!"));
            // Restart quits and starts the app again on the same phone folder, and the sign-in
            // page must come back.
            Assert.Contains(T("EmailPMAPageForgotPasswordText"), Restart());
            // The old password must now be refused, which shows the reset reached the server. OK
            // closes that alert before the new password is tried.
            Assert.Contains(T("InvalidCredentialsBody"), SignIn("active@study.example", "Passw0rd!"));
            Do("tap OK");
            Assert.Contains("=== Home ===", SignIn("active@study.example", "NewPass1!"));
        }

        [Fact]
        public void AMalformedEmailAWrongCodeOrTwoDifferentPasswordsShowTheirError()
        {
            Start();
            Do("tap " + T("EmailPMAPageForgotPasswordText"));
            // 'active@study' has no dot after the @, so the send tap must show the invalid-email
            // text instead of mailing a link. Back leaves that page so that OpenResetLink can
            // start from the forgot-password link again.
            Do("type " + T("ForgotPinEnterEmailLabel") + " active@study");
            Assert.Contains(T("ForgotPinEnterEmailViewModelInvalidEmailText"), Do("tap " + T("ForgotPinEnterEmailPageButtonSendLinkText")));
            Do("back");
            OpenResetLink("active@study.example");

            // A code that does not match the mailed one is refused first. After OK, the real code
            // with a differing confirmation checks the mismatch message on its own.
            Assert.Contains("The reset code is not right", Reset("000000", "NewPass1!", "NewPass1!"));
            Do("tap OK");
            var code = Study.LastMail("active@study.example").Code;
            Assert.Contains("The password and its confirmation do not match", Reset(code, "NewPass1!", "Other1!"));
        }

        [Fact]
        public void AnExpiredPasswordIsResetAndSignsIn()
        {
            Start();
            // The expired account signs in with its current password and reaches the
            // expired-password page. That page's reset button leads to the same email page that
            // the forgot-password link opens.
            SignIn("expired@study.example", "Passw0rd!");
            Do("tap " + T("PasswordExpiredPageResetPasswordText"));
            Do("type " + T("ForgotPinEnterEmailLabel") + " expired@study.example");
            Do("tap " + T("ForgotPinEnterEmailPageButtonSendLinkText"));
            Do("open " + Study.LastMail("expired@study.example").Link);

            Reset(Study.LastMail("expired@study.example").Code, "Fresh2Pass!", "Fresh2Pass!");
            Do("tap " + T("EmailPMAPageSignInBtnText"));
            Assert.Contains("=== Home ===", SignIn("expired@study.example", "Fresh2Pass!"));
        }

        [Fact]
        public void AnInvitationRegistersANewParticipant()
        {
            Start();
            // The invitation mail for the new address is produced by this call, so LastMail below
            // finds its link.
            Study.SendInvitations(Server.Root);

            Assert.Contains("Welcome to the RalveRa study", Do("open " + Study.LastMail("new@study.example").Link));
            Do("tap Next");
            Do("check I agree to the terms of use");
            Do("tap I agree");
            Assert.Contains(T("CreatePinEntryInstructions"), Do("tap Continue"));
            Do("type " + T("CreatePinEntryPlaceholder") + " Avery1pass");
            Do("type " + T("CreatePinConfirmationEntryPlaceholder") + " Avery2pass");
            // The two entries differ by one character, so Continue shows the mismatch dialog.
            // After OK only the confirmation is retyped, so the test relies on the first entry
            // being kept.
            Assert.Contains(T("CreatePinMismatchErrorDialogMessage"), Do("tap " + T("PinActionContinue")));
            Do("tap OK");
            Do("type " + T("CreatePinConfirmationEntryPlaceholder") + " Avery1pass");

            // The server must then hold the chosen password and exactly one flow-process value
            // with answers. Single fails on zero values or on several.
            Assert.Contains("tabs: [" + T("DashboardMasterPageHomeText") + "]*", Do("tap " + T("PinActionContinue")));
            Assert.Equal("Avery1pass", Study.User("new@study.example").Password);
            Assert.NotEmpty(Study.User("new@study.example").FlowProcessValues.Single().Answers);
        }

        [Fact]
        public void AnInvitationOfAKnownParticipantAsksForThePassword()
        {
            Start();
            // The invitation link is built by hand, with the @ percent-encoded as %40. For a
            // participant the study already knows, the page must show the email and ask only for
            // the password.
            var screen = Do("open " + Server.Root.TrimEnd('/') + "/mobile_user/patient/invitation?email=active%40study.example&invitation_token=any");
            Assert.Contains("active@study.example", screen);

            Do("type " + T("EmailPMAPagePasswordPlaceholder") + " wrong");
            // A wrong password here shows the incorrect-password text, and OK closes it before the
            // right password is typed.
            Assert.Contains(T("PasswordYouEnteredIncorrect"), Do("tap " + T("EmailPMAPageSignInBtnText")));
            Do("tap OK");
            Do("type " + T("EmailPMAPagePasswordPlaceholder") + " Passw0rd!");
            Assert.Contains("=== Home ===", Do("tap " + T("EmailPMAPageSignInBtnText")));
        }
    }
}
