/*
 * Tests that start the Assetto Corsa and Assetto Corsa Competizione readers and check what they
 * send and publish, plus one test of LutManager's table lookup. Each reader test makes named
 * shared-memory maps, starts the reader with StartGet, changes the samples with Write and waits
 * for the cues, the dashboard or ShareMedelData.SharedMedel to show the expected values. StopGet
 * runs in a finally block so no reader keeps running into the next test. The LUT test builds a
 * small car folder in the temp directory and asks LutManager for its tables.
 */
using GameTelemetering.GameLogic.AC;
using GameTelemetering.GameLogic.ACC;
using GameTelemetering.ShareMedelInterface;
using GameTelemetering.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using AC = AssettoCorsaSharedMemory;
using ACC = ACCorsaSharedMemory;

namespace GameTelemetering.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and these tests need that because
    /// they change process-wide state: the default thread culture, the current directory and
    /// ShareMedelData.SharedMedel.
    /// </summary>
    [Collection("Shared state")]
    public class AssettoCorsaTests : GameHarness
    {
        /// <summary>
        /// The counter is static, so every Physics call gets a new PacketId, also across tests, and
        /// two samples with the same values still differ in their packet counter.
        /// </summary>
        private static int packet;

        /// <summary>
        /// Wheel arrays run front-left, front-right, rear-left, rear-right, as the assertions read
        /// them: TyreDirtyLevel[1] = 1 is TireDirt.FrontRight and TyreCoreTemperature[2] = 82 is
        /// TireTemperature.RearLeft. frontLeftSpeed sets only WheelAngularSpeed[0]; the other
        /// wheels turn at 50.
        /// </summary>
        private static AC.Physics Physics(float brake, float gas, float[] slip, float frontLeftSpeed, float abs = 0.2f, float tc = 0.1f, float bias = 0.67f) => new AC.Physics
        {
            PacketId = ++packet, SpeedKmh = 100, Gear = 4, Rpms = 6000, Brake = brake, Gas = gas, Abs = abs, TC = tc, BrakeBias = bias, SuspensionTravel = new[] { 0.05f, 0f, 0f, 0f },
            WheelSlip = slip, WheelAngularSpeed = new[] { frontLeftSpeed, 50f, 50f, 50f }, WheelsPressure = new[] { 26f, 26f, 26f, 26f },
            TyreCoreTemperature = new[] { 80f, 81f, 82f, 83f }, TyreDirtyLevel = new[] { 0f, 1f, 2f, 3f }, CarDamage = new[] { 0.5f, 0, 0, 0, 0 },
        };

        private static AC.StaticInfo StaticInfo(string car) => new AC.StaticInfo { CarModel = car, Track = "monza", MaxRpm = 8000 };

        [Fact]
        public void AssettoCorsaSendsEachCueAroundItsThresholdAndPublishes()
        {
            using (var graphics = Map("Local\\acpmf_graphics", new AC.Graphics { Status = AC.AC_STATUS.AC_LIVE, CompletedLaps = 2, NumberOfLaps = 10, LastTime = "1:23:456", Flags = AC.AC_FLAGS.AC_YELLOW_FLAG }))
            using (var info = Map("Local\\acpmf_static", StaticInfo("ks_test")))
            using (var physics = Map("Local\\acpmf_physics", Physics(0.8f, 0f, new[] { 0.51f, 0f, 0f, 0f }, 0.9f)))
            {
                var reader = new AssettoCorsaPacket(helper, 0);
                // a system culture with a decimal comma
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                // The reader starts only after the culture is set, so it starts under a culture
                // whose decimal separator is a comma.
                reader.StartGet();
                try
                {
                    // Each new sample moves one pair of values just across its threshold: braking
                    // slip 0.51 to 0.49 with front-left wheel speed 0.9 to 1.1, then under
                    // throttle slip 1.01 to 0.99 and 0.41 to 0.39. WaitCues gets the whole list of
                    // cues so far, so each step must add exactly its on or off cues, in this
                    // order.
                    WaitCues("ABS on", "lock on");
                    Write(physics, Physics(0.8f, 0f, new[] { 0.49f, 0f, 0f, 0f }, 1.1f));
                    WaitCues("ABS on", "lock on", "ABS off", "lock off");
                    Write(physics, Physics(0f, 0.8f, new[] { 1.01f, 0f, 0.41f, 0f }, 50f));
                    WaitCues("ABS on", "lock on", "ABS off", "lock off", "TC on", "WheelSlip on");
                    Write(physics, Physics(0f, 0.8f, new[] { 0.99f, 0f, 0.39f, 0f }, 50f));
                    WaitCues("ABS on", "lock on", "ABS off", "lock off", "TC on", "WheelSlip on", "TC off", "WheelSlip off");

                    Thread.Sleep(600);
                    Write(physics, Physics(0f, 0f, new[] { 0f, 0f, 0f, 0f }, 50f));
                    var dash = WaitDashboard(d => d.TCLevel == 1 && d.ABSLevel == 1);
                    // The sample's Gear 4 shows as "3". Pressure 26 shows as "1.79", which matches
                    // 26 × 0.0689 ≈ 1.79 (psi to bar). The test expects a decimal point even under
                    // de-DE.
                    Assert.Equal(new[] { "3", "6000", "100", "1:23:456", "1.79" }, new[] { dash.Gear, dash.RPM, dash.Speed, dash.LastLapTime, dash.LeftFontTirePressure });
                    // CurrentNumber 3 is CompletedLaps 2 + 1, and RemainingNumber 7 is
                    // NumberOfLaps 10 − 3. flag 1 is the yellow flag, and RightFontTyre.Center 81
                    // is TyreCoreTemperature[1].
                    Assert.Equal((3, 7, 1, 81f), (dash.CurrentNumber, dash.RemainingNumber, dash.flag, dash.RightFontTyre.Center));
                    var shared = ShareMedelData.SharedMedel;
                    Assert.Equal((1f, 82f, 8000f, 0.05), (shared.TireDirt.FrontRight, shared.TireTemperature.RearLeft, shared.MaxEngineRps, shared.Player.SuspensionTravelMetersFrontLeft));
                }
                finally
                {
                    reader.StopGet();
                    // Resetting to null keeps the comma culture away from later tests in the
                    // collection.
                    CultureInfo.DefaultThreadCurrentCulture = null;
                }
            }
        }

        [Fact]
        public void AssettoCorsaCompetizioneCorrectsTheBrakeBiasAndSendsCues()
        {
            var directory = Directory.GetCurrentDirectory();
            // The test binary folder becomes the current directory while the reader runs, so any
            // relative path it opens resolves there. The finally block restores the directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            using (var graphics = Map("Local\\acpmf_graphics", new ACC.Graphics { Status = ACC.AC_STATUS.AC_LIVE, CompletedLaps = 1, LastTime = "1:23:456", Flag = ACC.ACC_FLAG.ACC_BLUE_FLAG, TC = 3, ABS = 2, IDeltaLapTime = -1234 }))
            using (var info = Map("Local\\acpmf_static", StaticInfo("ferrari_488_gt3")))
            {
                var reader = new AssettoCorsaCompetizionePacket(helper);
                reader.StartGet();
                try
                {
                    Thread.Sleep(600);
                    // The physics map is created only after the reader has run for 600 ms, so the
                    // reader must pick up a map that appears late.
                    using (var physics = Map("Local\\acpmf_physics", Physics(0.8f, 0f, new float[4], 0.9f, 0.5f, 0.3f)))
                    {
                        WaitCues("ABS on", "TC on", "lock on");
                        // AidSettings.Tc must match the sample's TC of 0.3, and CarDamage.Engine
                        // must match CarDamage[0] of 0.5.
                        HidFolder.WaitFor(() => ShareMedelData.SharedMedel.AidSettings.Tc == 0.3f && ShareMedelData.SharedMedel.CarDamage.Engine == 0.5f);
                        Thread.Sleep(300);
                        Write(physics, Physics(0.8f, 0f, new float[4], 50f, 0f, 0f));
                        WaitCues("ABS on", "TC on", "lock on", "ABS off", "TC off", "lock off");

                        // For this car a brake bias of 0.67 shows as 50, and later 0.75 shows as
                        // 58. In both cases the displayed front bias is the raw percentage minus
                        // 17.
                        var dash = WaitDashboard(d => d.frontBrakeBias == 50f);
                        // LapSpeedDifference "-1.23" comes from IDeltaLapTime −1234, that is
                        // −1.234 shown with two decimals.
                        Assert.Equal(new[] { "3", "6000", "100", "1:23:456", "-1.23" }, new[] { dash.Gear, dash.RPM, dash.Speed, dash.LastLapTime, dash.LapSpeedDifference });
                        // TCLevel 3 and ABSLevel 2 come from the graphics map's TC and ABS, not
                        // from the physics Abs and TC values. flag 2 is the blue flag.
                        Assert.Equal((3f, 2f, 2, 81f), (dash.TCLevel, dash.ABSLevel, dash.flag, dash.RightFontTyre.Center));

                        // the brake bias follows again after a stop and a new start
                        reader.StopGet();
                        reader.StartGet();
                        Write(physics, Physics(0.8f, 0f, new float[4], 50f, 0f, 0f, 0.75f));
                        Thread.Sleep(300);
                        Write(physics, Physics(0.8f, 0f, new float[4], 50f, 0f, 0f, 0.75f));
                        WaitDashboard(d => d.frontBrakeBias == 58f);
                    }
                }
                finally
                {
                    reader.StopGet();
                    Directory.SetCurrentDirectory(directory);
                }
            }
        }

        [Fact]
        public void LutManagerReadsTheSectionsLevelTable()
        {
            // A fresh folder name for each run keeps earlier runs' files out of the lookup.
            var game = Path.Combine(Path.GetTempPath(), "ac-" + Guid.NewGuid().ToString("N"));
            var data = Path.Combine(game, "content", "cars", "ks_test", "data");
            Directory.CreateDirectory(data);
            // The TRACTION_CONTROL section has a trailing "; on" after PRESENT and names its table
            // with CURVE. ABS has no CURVE key.
            File.WriteAllText(Path.Combine(data, "electronics.ini"), "[ABS]\nPRESENT=1\n\n[TRACTION_CONTROL]\nPRESENT=1 ; on\nCURVE=tc.lut\n");
            // Table rows are "index|value"; the line starting with ';' must be skipped.
            File.WriteAllText(Path.Combine(data, "tc.lut"), "0|0.05\n1|0.10\n; end\n");

            Assert.Equal(new Dictionary<int, double> { [0] = 0.05, [1] = 0.10 }, LutManager.GetLut("TRACTION_CONTROL", "ks_test", game));
            // Not finding a table gives an empty dictionary rather than an exception: a section
            // without CURVE, an unknown car and a null game folder all give one.
            Assert.Empty(LutManager.GetLut("ABS", "ks_test", game));
            Assert.Empty(LutManager.GetLut("TRACTION_CONTROL", "other_car", game));
            Assert.Empty(LutManager.GetLut("TRACTION_CONTROL", "ks_test", null));
        }
    }
}
