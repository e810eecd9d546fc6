/*
 * Reads a dictionary value with a fallback when the key is missing.
 */
using System.Collections.Generic;

namespace Xamarin.Forms.Clinical6.Core.Helpers
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            return dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
