/*
 * How far an email's account is: new (invited, no password yet), existing, or one the app can't use.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public enum RegistrationStatus
    {
        Invalid,
        New,
        Existing,
        Disabled
    }
}
