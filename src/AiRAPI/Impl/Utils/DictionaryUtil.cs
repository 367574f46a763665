/*
 * Returns the value for a key, or the type's default, such as null or 0, when the key is absent.
 */
using System.Collections.Generic;

namespace AiRAPI.Impl.Utils
{
    public static class DictionaryUtil
    {
        public static TValue TryGet<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key)
            => dict.TryGetValue(key, out var value) ? value : default;
    }
}
