/*
 * Study payments: redeeming the balance, and the confirm page's refusals (no network, the server
 * refusing the amount).
 */
using Xunit;

namespace RalveRa.Tests
{
    /// <summary>
    /// Every test uses the same account, and the payments page must show its balance as 45.50 after
    /// the study reset.
    /// </summary>
    public class PaymentTests : StudyAppTest
    {
        const string Email = "active@study.example";

        public PaymentTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Signs in, opens the payments menu item, checks the starting balance and taps redeem.
        /// Returns the confirm page's screen.
        /// </summary>
        string OpenConfirm()
        {
            Start();
            Do("type Email " + Email);
            Do("type Password Passw0rd!");
            Do("tap Sign in");
            Do("menu");
            Assert.Contains("45.50", Do("item Study payments"));
            return Do("tap " + T("AmazonBalanceRedeemButtonText"));
        }

        [Fact]
        public void RedeemingTheBalanceLeavesZero()
        {
            Assert.Contains(T("AmazonPaymentConfirmRedeemAmountDesc"), OpenConfirm());
            Assert.Contains(T("AmazonPaymentFinishDesc"), Do("tap " + T("AmazonPaymentConfirmRedeemButtonText")));
            // The whole 45.50 goes out in a single redemption, leaving the server balance at 0.
            Assert.Equal(0m, Study.User(Email).Balance);
            Assert.Equal(new[] { 45.50m }, Study.User(Email).Redemptions);

            Assert.Contains("=== Home ===", Do("tap " + T("AmazonPaymentFinishButtonText")));
            Do("menu");
            Assert.Contains("0.00", Do("item Study payments"));
        }

        [Fact]
        public void WithoutNetworkTheConfirmPageSaysSo()
        {
            OpenConfirm();
            // The network is cut only after the confirm page is open, so it is the redeem tap that
            // fails, and the server balance stays at 45.50.
            Do("network off");
            Assert.Contains(T("AmazonPaymentConfirmNetworkErrorSubTitle"), Do("tap " + T("AmazonPaymentConfirmRedeemButtonText")));
            Assert.Equal(45.50m, Study.User(Email).Balance);
        }

        [Fact]
        public void ARefusedRedemptionStaysOnTheConfirmPage()
        {
            OpenConfirm();
            // The balance is lowered to 10 while holding Study.Sync. The confirm page still asks
            // for 45.50, so the server must refuse it, and no redemption is recorded.
            lock (Study.Sync)
            {
                Study.User(Email).Balance = 10m;
            }
            Assert.Contains(T("AmazonPaymentConfirmRedeemAmountDesc"), Do("tap " + T("AmazonPaymentConfirmRedeemButtonText")));
            Assert.Empty(Study.User(Email).Redemptions);
        }
    }
}
