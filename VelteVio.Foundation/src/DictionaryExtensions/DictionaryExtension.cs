using System;
using System.Collections.Generic;

namespace VelteVio.Foundation.DictionaryExtensions
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value under key; when the key is absent, factory's value is stored there first.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
                dictionary[key] = value = factory();
            return value;
        }
    }
}
