/*
 * Adds a dictionary lookup that falls back to a caller-chosen value.
 */
using System.Collections.Generic;

namespace GameTelemetering.GameLogic.F1.DicExtensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// 有该键返回其值，否则返回 defaultValue
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            // A null key throws ArgumentNullException from TryGetValue.
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
