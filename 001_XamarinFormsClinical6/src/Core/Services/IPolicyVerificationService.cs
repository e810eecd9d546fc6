/*
 * Tells whether the signed-in user has accepted the study's policies (terms of use, privacy and
 * anti-spam), so sign-in knows to show the policies page first.
 */
using Clinical6SDK.Helpers;

namespace Xamarin.Forms.Clinical6.Core.Services
{
    public interface IPolicyVerificationService
    {
        bool PoliciesAccepted(User user);
    }

    public class PolicyVerificationService : IPolicyVerificationService
    {
        public bool PoliciesAccepted(User user)
        {
            return user?.TermsOfUseAcceptedAt != null && user.PrivacyPolicyAcceptedAt != null && user.AntiSpamPolicyAcceptedAt != null;
        }
    }
}
