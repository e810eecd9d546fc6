/*
 * A PIN the user has chosen.
 */
namespace Xamarin.Forms.Clinical6.Core.Models
{
    public interface IReadonlyPin
    {
        string Pin { get; }
    }
}
