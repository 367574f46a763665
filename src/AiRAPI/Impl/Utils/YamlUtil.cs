/*
 * Reads typed values from a YAML mapping by key without throwing on missing or malformed entries,
 * falling back to an empty node, null, false or 0. Scalar reads go through GetValue, which finds
 * the key with GetNode and keeps only scalar nodes; number readers first strip quotes in
 * GetNumberValue.
 */
using System;
using System.Globalization;

using YamlDotNet.RepresentationModel;

namespace AiRAPI.Impl.Utils
{
    internal static partial class YamlUtil
    {
        internal static YamlSequenceNode GetList(this YamlMappingNode node, string key) 
            => node.GetChild<YamlSequenceNode>(key) ?? new YamlSequenceNode();

        internal static YamlMappingNode GetMap(this YamlMappingNode node, string key) 
            => node.GetChild<YamlMappingNode>(key) ?? new YamlMappingNode();

        /// <summary>
        /// Null, blank or "0" gives false; any other text, even "no", gives true.
        /// </summary>
        internal static bool GetBool(this YamlMappingNode node, string key)
        {
            string val = node.GetValue(key);
            if (string.IsNullOrWhiteSpace(val))
                return false;

            if (val == "0")
                return false;

            return true;
        }

        internal static byte GetByte(this YamlMappingNode node, string key)
        {
            var val = node.GetNumberValue(key);
            // Out-of-range or missing values yield 0, e.g. "300" or an absent key.
            if (!byte.TryParse(val, out byte result))
                return 0;

            return result;
        }

        internal static float GetFloat(this YamlMappingNode node, string key)
        {
            var val = node.GetNumberValue(key);
            // Invariant culture with thousands separators: "1,234.5" parses to 1234.5.
            if (!float.TryParse(val, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float result))
                return 0;

            return result;
        }

        internal static int GetInt(this YamlMappingNode node, string key)
        {
            var val = node.GetNumberValue(key);
            if (!int.TryParse(val, out int result))
                return 0;

            return result;
        }

        internal static string GetString(this YamlMappingNode node, string key) => node.GetValue(key);

        /// <summary>
        /// Builds a scalar key node to look up children, returning null when the key is absent.
        /// </summary>
        private static YamlNode GetNode(this YamlMappingNode node, string key)
            => node.Children.TryGetValue(new YamlScalarNode(key), out var val) ? val : null;

        private static string GetNumberValue(this YamlMappingNode node, string key)
        {
            var val = node.GetValue(key);
            if (val == null)
                return val;

            // A quote at either end removes all quotes, e.g. "42" with its quotes becomes 42.
            if (val.StartsWith("\"") || val.EndsWith("\""))
                val = val.Replace("\"", string.Empty);

            return val;
        }

        private static string GetValue(this YamlMappingNode node, string key) => (node.GetNode(key) as YamlScalarNode)?.Value;
    }
}
