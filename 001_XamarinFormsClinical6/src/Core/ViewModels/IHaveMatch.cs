/*
 * A condition on the answers of a flow (input id to value).
 */
using System.Collections.Generic;

namespace Xamarin.Forms.Clinical6.Core.ViewModels
{
    public interface IHaveMatch
    {
        bool Matches(IDictionary<int, string> fieldValues);
    }
}
