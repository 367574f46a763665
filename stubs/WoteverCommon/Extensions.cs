// Stand-in for the WoteverCommon SDK's extension methods (SimHub-style SDK): only the members this library calls.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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

        /// <summary>The value of the key, added from the factory when missing; with useLock the dictionary is locked meanwhile.</summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory, bool useLock)
        {
            if (useLock)
            {
                lock (dictionary)
                {
                    return dictionary.GetOrAdd(key, factory, false);
                }
            }
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = factory();
                dictionary[key] = value;
            }
            return value;
        }
    }

    public static class StringExtensions
    {
        /// <summary>The first letters of the words, upper-case, at most count; a single word gives its first count letters.</summary>
        public static string GetInitials(this string name, int count)
        {
            var words = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var initials = words.Length > 1 ? new string(words.Select(w => w[0]).ToArray()) : name.Trim();
            return initials.Substring(0, Math.Min(count, initials.Length)).ToUpperInvariant();
        }

        /// <summary>"Lewis Hamilton" gives "L. Hamilton"; a single word stays as it is.</summary>
        public static string GetShortName(this string name)
        {
            var words = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length > 1 ? words[0][0] + ". " + words[words.Length - 1] : name.Trim();
        }
    }

    public static class MathExtensions
    {
        /// <summary>
        /// The signed shortest way from one lap fraction to another around the lap, in -0.5 .. 0.5:
        /// negative when "to" is behind "from". From 0.95 to 0.05 gives 0.1.
        /// </summary>
        public static double ShortestDifferencePercent(double from, double to)
        {
            var difference = (to - from) % 1.0;
            if (difference > 0.5) difference -= 1.0;
            if (difference < -0.5) difference += 1.0;
            return difference;
        }
    }
}
