// Stand-in for the WoteverCommon SDK's extension methods (SimHub-style SDK): only the members this library calls.
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace WoteverCommon.Extensions
{
    public static class JsonExtensions
    {
        /// <summary>Reads the JSON file at this path as a T.</summary>
        public static T FromJsonFile<T>(this string fileName)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
        }
    }

    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
