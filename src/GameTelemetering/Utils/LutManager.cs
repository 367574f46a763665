/*
 * Works in two passes: it finds the .lut file named in one section of the car's electronics.ini,
 * then parses that file into a level-to-value map. Every missing file, car, section or table is
 * caught by a check first, so those cases yield the empty map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GameTelemetering.Utils
{
    /// <summary>
    /// 赛车的辅助等级表：游戏目录 content/cars/车型/data/electronics.ini 中该节（TRACTION_CONTROL 或 ABS）
    /// 指向的 .lut 文件，每行 "等级|数值"
    /// </summary>
    public static class LutManager
    {
        /// <summary>
        /// 找不到游戏目录、车型、节或表文件时返回空表
        /// </summary>
        public static Dictionary<int, double> GetLut(string section, string carModel, string acPath)
        {
            var lut = new Dictionary<int, double>();
            if (string.IsNullOrEmpty(acPath) || string.IsNullOrEmpty(carModel))
            {
                return lut;
            }
            var dataPath = Path.Combine(acPath, "content", "cars", carModel, "data");
            var ini = Path.Combine(dataPath, "electronics.ini");
            if (!File.Exists(ini))
            {
                return lut;
            }
            // Text after ';' is dropped, the header is matched case-insensitively and skipped, and
            // reading stops at the next '['. Example: under [ABS], "CURVE=abs.lut ; x" yields
            // abs.lut. An absent section yields null.
            var lutFile = File.ReadAllLines(ini)
                .Select(l => l.Split(';')[0].Trim())
                .SkipWhile(l => !l.Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase))
                .Skip(1)
                .TakeWhile(l => !l.StartsWith("["))
                .Select(l => l.Split('=').Last().Trim())
                .FirstOrDefault(v => v.EndsWith(".lut", StringComparison.OrdinalIgnoreCase));
            if (lutFile == null || !File.Exists(Path.Combine(dataPath, lutFile)))
            {
                return lut;
            }
            foreach (var line in File.ReadAllLines(Path.Combine(dataPath, lutFile)))
            {
                // Example: "2|0.35 ; mid" maps level 2 to 0.35. A repeated level overwrites the
                // earlier one, and lines without exactly one '|' or with unparsable parts are
                // skipped.
                var parts = line.Split(';')[0].Split('|');
                if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out var level)
                    && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    lut[level] = value;
                }
            }
            return lut;
        }
    }
}
