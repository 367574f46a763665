/*
 * Tests the rFactor 2 reader: it creates the plugin's named memory maps, starts a game process
 * through GameHarness, and runs rF2Operation until its cues and dashboard match the mapped data.
 * Telemetry and scoring are rewritten mid-run to switch the cues off, and after StopGet a further
 * rewrite must produce no cue. A second test drives MappedBuffer directly, to show how it treats
 * an update whose begin and end versions differ.
 */
using GameTelemetering.GameLogic.rF2;
using GameTelemetering.GameLogic.rF2.rFactor2Data;
using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class RFactor2Tests : GameHarness
    {
        /// <summary>
        /// Begin and end versions are equal so that a read sees a complete update; the version is
        /// raised on each rewrite so the reader treats it as new data.
        /// </summary>
        private static rF2Telemetry Telemetry(uint version, float frontLeftRotation, double rawThrottle) => new rF2Telemetry
        {
            mVersionUpdateBegin = version, mVersionUpdateEnd = version, mNumVehicles = 1,
            mVehicles = new[]
            {
                new rF2VehicleTelemetry
                {
                    // The asserts below derive from these values: a local z velocity of 25 m/s
                    // gives a speed of "90" (25 × 3.6); a rear bias of 0.44 gives a front bias of
                    // 56; and centre temperatures of 353.15 + i kelvin give 81 for the front right
                    // and 82 for the rear left.
                    mID = 5, mGear = 3, mEngineRPM = 7000, mLocalVel = new rF2Vec3 { z = 25 }, mFilteredThrottle = 0.5, mUnfilteredThrottle = rawThrottle, mRearBrakeBias = 0.44,
                    mWheels = new[] { frontLeftRotation, 2f, 2f, 2f }.Select((rotation, i) => new rF2Wheel { mRotation = rotation, mPressure = 180 + i, mTemperature = new[] { 0, 353.15 + i, 0 } }).ToArray(),
                },
            }.Concat(new rF2VehicleTelemetry[127]).ToArray(),
        };

        [Fact]
        public void RFactor2ConnectsSendsLockAndTcAndPublishes()
        {
            // Pads the player name to 32 bytes and the vehicles to 128 entries. The 83.456 s lap
            // shows as "01:23:456" and is 1.456 s slower than the 82 s best ("1.46"), and 100 − 70
            // puts the current lap at 30000 ms.
            var scoring = new rF2Scoring
            {
                mScoringInfo = new rF2ScoringInfo { mNumVehicles = 1, mCurrentET = 100, mPlayerName = Encoding.ASCII.GetBytes("Driver").Concat(new byte[26]).ToArray() },
                mVehicles = new[] { new rF2VehicleScoring { mID = 5, mIsPlayer = 1, mLastLapTime = 83.456, mBestLapTime = 82.0, mLapStartET = 70 } }.Concat(new rF2VehicleScoring[127]).ToArray(),
            };
            var names = new[] { "Rules", "ForceFeedback", "Graphics", "PitInfo", "Weather", "HWControl", "WeatherControl", "RulesControl" };
            var sizes = new[] { typeof(rF2Rules), typeof(rF2ForceFeedback), typeof(rF2Graphics), typeof(rF2PitInfo), typeof(rF2Weather), typeof(rF2HWControl), typeof(rF2WeatherControl), typeof(rF2RulesControl) };
            // Creates every other map under the plugin's naming pattern, sized to its struct, so
            // that each buffer the reader may open exists; they are disposed in finally.
            var maps = names.Zip(sizes, (name, type) => MemoryMappedFile.CreateNew("$rFactor2SMMP_" + name + "$", System.Runtime.InteropServices.Marshal.SizeOf(type))).ToList();
            using (var game = StartGame("rFactor2"))
            using (var telemetry = Map("$rFactor2SMMP_Telemetry$", Telemetry(1, 0.5f, 0.9)))
            using (var scoringMap = Map("$rFactor2SMMP_Scoring$", scoring))
            using (var extended = Map("$rFactor2SMMP_Extended$", new rF2Extended { mPhysics = new rF2PhysicsOptions { mAntiLockBrakes = 2, mTractionControl = 1 } }))
            using (var pluginControl = Map("$rFactor2SMMP_PluginControl$", new rF2PluginControl()))
            {
                var reader = new rF2Operation(helper);
                reader.ReadStart();
                try
                {
                    // The first telemetry has the front left wheel at 0.5 against 2 for the
                    // others, with a raw throttle of 0.9, which turns TC and lock on.
                    WaitCues("TC on", "lock on");
                    var dash = WaitDashboard(d => d.Gear == "3");
                    // Version 2 with the wheel at 1.5 and a throttle of 0.5 switches both cues
                    // off.
                    Write(telemetry, Telemetry(2, 1.5f, 0.5));
                    WaitCues("TC on", "lock on", "TC off", "lock off");

                    Assert.Equal(new[] { "7000", "90", "01:23:456", "180", "Driver", "1.46" },
                        new[] { dash.RPM, dash.Speed, dash.LastLapTime, dash.LeftFontTirePressure, dash.Surname.TrimEnd('\0'), dash.LapSpeedDifference });
                    Assert.Equal((81f, 82f, 30000f), (dash.RightFontTyre.Center, dash.LeftBackTyre.Center, dash.LapTimeCurrentSelf));
                    // The ABS and TC levels come from the Extended map's physics options.
                    Assert.Equal((2f, 1f), (dash.ABSLevel, dash.TCLevel));
                    Assert.Equal(56, dash.frontBrakeBias, 3);
                    using (var stream = pluginControl.CreateViewStream())
                    {
                        var bytes = new byte[16];
                        stream.Read(bytes, 0, 16);
                        // The reader wrote into the plugin control map: an int of 1 at byte 8 and
                        // an unsigned value of 245 at byte 12.
                        Assert.Equal((1, 245u), (BitConverter.ToInt32(bytes, 8), BitConverter.ToUInt32(bytes, 12)));
                    }

                    reader.StopGet();
                    Thread.Sleep(200);
                    // This data would turn both cues on again, so after StopGet the count must
                    // stay at the four cues already seen.
                    Write(telemetry, Telemetry(3, 0.5f, 0.9));
                    Thread.Sleep(500);
                    Assert.Equal(4, Cues().Length);
                }
                finally
                {
                    reader.StopGet();
                    game.Kill();
                    maps.ForEach(m => m.Dispose());
                }
            }
        }

        [Fact]
        public void MappedBufferSkipsATornUpdate()
        {
            using (var map = MemoryMappedFile.CreateNew("$rFactor2SMMP_Test$", 16))
            {
                var buffer = new MappedBuffer<rF2WeatherControl>("$rFactor2SMMP_Test$");
                buffer.Connect();
                var data = new rF2WeatherControl { mVersionUpdateBegin = 1, mVersionUpdateEnd = 1, mLayoutVersion = 7 };
                // A consistent write followed by a read gives layout version 7.
                buffer.PutMappedData(ref data);
                var read = default(rF2WeatherControl);
                buffer.GetMappedData(ref read);
                Assert.Equal(7, read.mLayoutVersion);

                // Begin 2 and end 1 look like a write still in progress, so the synchronized read
                // keeps the earlier 7, while the unsynchronized read takes the 8.
                Write(map, new rF2WeatherControl { mVersionUpdateBegin = 2, mVersionUpdateEnd = 1, mLayoutVersion = 8 });
                buffer.GetMappedData(ref read);
                Assert.Equal(7, read.mLayoutVersion);
                buffer.GetMappedDataUnsynchronized(ref read);
                Assert.Equal(8, read.mLayoutVersion);
                buffer.Disconnect();
                // Connecting to a map that was never created throws.
                Assert.ThrowsAny<Exception>(() => new MappedBuffer<rF2WeatherControl>("$rFactor2SMMP_Absent$").Connect());
            }
        }
    }
}
