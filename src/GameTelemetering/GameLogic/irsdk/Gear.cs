/*
 * Learns an average speed-per-RPM ratio for each gear from driving samples, keeping only steady,
 * straight, high-throttle readings, and exposes a gear's ratio once it has enough samples.
 */
using System;

namespace GameTelemetering.GameLogic.irsdk
{
    public class GearRatio
    {
        public long NumSamples { get; set; }
        public double Ratio { get; set; }

        public void Add(double speedMPS, double rpms)
        {
            // Running mean: with Ratio 0.01 over 2 samples, adding 30 m/s at 2000 rpm gives (0.02
            // + 0.015) / 3 ≈ 0.0117 and NumSamples 3.
            Ratio = (Ratio * NumSamples + speedMPS / rpms) / ++NumSamples;
        }
    }

    public class GearRatios
    {
        public GearRatio[] Ratios { get; set; } = new GearRatio[10];

        public void Add(double speedMPS, double rpms, double maxrpms, string gear,
            double throttle, double clutch, double brake, double steering)
        {
            // filter values to try avoid getting samples in shift or burnouts
            if (throttle < 50 ||
                clutch > 5 ||
                brake > 5 ||
                speedMPS < 10 ||
                rpms < 700 ||
                rpms / maxrpms > 0.8 ||
                Math.Abs(steering) > 0.05 ||
                rpms < 100)
            {
                return;
            }
            // Index 0 is reverse and 1 to 9 are forward gears; other labels such as "N" or "10"
            // give -1, and the sample is dropped.
            var gearIdx = ToGearIdx(gear);
            if (gearIdx < 0) return;
            Ratios[gearIdx] = Ratios[gearIdx] ?? new GearRatio();
            Ratios[gearIdx].Add(speedMPS, rpms);
        }

        private static int ToGearIdx(string gear)
        {
            var gearIdx = -1;
            if (gear == "R") gearIdx = 0;
            if (int.TryParse(gear, out int intGear) &&
                intGear > 0 &&
                intGear < 10) gearIdx = intGear;
            return gearIdx;
        }

        internal double? GetMPSPerRPM(string gear)
        {
            var gearIdx = ToGearIdx(gear);
            // A ratio is returned only after more than 30 samples, that is from the 31st on; until
            // then callers get null.
            if (gearIdx < 0 ||
                Ratios[gearIdx] == null ||
                Ratios[gearIdx].NumSamples <= 30) return null;
            return Ratios[gearIdx].Ratio;
        }
    }
}
