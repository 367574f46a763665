/*
 * Small static helpers for telemetry values: wrapping angles, turning gear text into numbers, 3D
 * distance, and filtering or picking the smallest positive time.
 */
using System;
using System.Linq;

namespace GameTelemetering.Utils.ComputeOpponents
{
    public class GameManagerBaseMaths
    {
        /// <summary>Normalize angle to be between -180 and 180 degrees</summary>
        public static double NormalizeAngle(double v)
        {
            // Adding ten turns keeps inputs from -3600 upward non-negative before the modulo,
            // since C# % keeps the dividend's sign. Example: -190 becomes 170, and 270 becomes
            // -90.
            v = (v + 3600.0) % 360.0;

            if (v > 180)
                v -= 360;

            return v;
        }

        /// <summary>
        /// Returns 0 for "N", -1 for "R", the parsed number for digit text, and 0 for anything
        /// else, null included.
        /// </summary>
        public static int GearToInt(string gear)
        {
            if (gear == "N")
                return 0;
            if (gear == "R")
                return -1;

            if (int.TryParse(gear, out int result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Euclidean distance using only the first three elements of each array.
        /// </summary>
        public static double Distance(double[] a, double[] b)
        {
            return Math.Sqrt(Math.Pow(b[0] - a[0], 2) + Math.Pow(b[1] - a[1], 2) + Math.Pow(b[2] - a[2], 2));
        }

        /// <summary>
        /// Turns null, zero and negative times into null.
        /// </summary>
        public static double? CleanTime(double? value)
        {
            if (value.GetValueOrDefault() > 0)
                return value;

            return null;
        }

        /// <summary>
        /// Skips null and non-positive entries, so (null, 0, 31.2, 29.8) returns 29.8; returns null
        /// when nothing is left.
        /// </summary>
        public static double? MinSector(params double?[] times)
        {
            var validSampleMilliseconds = times.Where(i => i != null && i.Value > 0.0).ToList();

            if (validSampleMilliseconds.Any())
            {
                var min = validSampleMilliseconds.Min();

                return min;
            }
            else
            {
                return null;
            }
        }

        public static TimeSpan? MinSector(params TimeSpan?[] times)
        {
            var validSampleMilliseconds = times.Where(i => i != null && i.Value > TimeSpan.Zero);

            if (validSampleMilliseconds.Any())
            {
                var min = validSampleMilliseconds.Min();

                return min;
            }
            else
            {
                return null;
            }
        }
    }
}
