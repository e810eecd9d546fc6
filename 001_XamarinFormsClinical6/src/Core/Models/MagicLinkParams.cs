/*
 * Immutable inputs for a magic-link request: the email, the invitation, and whether it is a
 * password reset, which defaults to false.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public class MagicLinkParams
    {
        public MagicLinkParams(string email, string invitation, bool resetPassword = false)
        {
            Email = email;
            Invitation = invitation;
            ResetPassword = resetPassword;
        }
        public string Invitation { get; }
        public string Email { get; }
        public bool ResetPassword { get; }
    }
}
