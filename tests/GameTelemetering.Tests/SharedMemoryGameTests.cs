/*
 * Tests the RaceRoom and Automobilista 2 shared-memory readers. Each test starts a game process
 * through GameHarness, maps a block of bytes under the game's map name, and runs the reader while
 * rewriting the block to switch the cues on and then off. The tests then check the dashboard
 * strings and the values published to ShareMedelData.SharedMedel. ReadStop must end each reader
 * within three seconds, including a RaceRoom reader that never started.
 */
using GameTelemetering.GameLogic.AS2;
using GameTelemetering.GameLogic.RRRE64;
using GameTelemetering.ShareMedelInterface;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class SharedMemoryGameTests : GameHarness
    {
        [Fact]
        public void RaceRoomFollowsWheelSpeedsAndAidsAndPublishes()
        {
            // The map at r3e.h's offsets: 1944 bytes, then 128 drivers of 292 bytes, the player's first.
            byte[] Shared(float frontLeftSpeed, int tc, int abs, float speed) => Block(1944 + 128 * 292,
                (Offset("TractionControlSetting"), 4), (Offset("TractionControlPercent"), 35f), (1336, speed), (1340, 500f), (1344, 900f), (1352, 3), (1052, 83.456f), (1016, -1f), (1220, 7), (1468, abs), (1472, tc),
                (1580, frontLeftSpeed), (1584, 20f), (1588, 20f), (1592, 20f), (1804, 300f), (1836, 200f), (2176, 40f), (2196, 10f), (2200, 20f));
            using (var game = StartGame("RRRE64"))
            using (var map = Map("$R3E", Shared(4.9f / 3.6f, 5, 5, 25f)))
            {
                var reader = new RaceroomPacket(helper);
                // ReadStart is run on a task, and the finally block checks that it returns once
                // ReadStop is called.
                var run = Task.Run(() => reader.ReadStart());
                try
                {
                    // A front left wheel speed of 4.9 km/h against 20 for the others turns lock
                    // on, and the TC and ABS values of 5 turn those cues on.
                    WaitCues("lock on", "TC on", "ABS on");
                    var dash = WaitDashboard(d => d.Gear == "3");
                    // At 5.1 km/h, with TC 1 and ABS 0, lock and TC go off, but ABS stays on.
                    Write(map, Shared(5.1f / 3.6f, 1, 0, 25f));
                    WaitCues("lock on", "TC on", "ABS on", "lock off", "TC off");
                    // ABS goes off only once the car speed is written as 0.
                    Write(map, Shared(5.1f / 3.6f, 1, 0, 0f));
                    WaitCues("lock on", "TC on", "ABS on", "lock off", "TC off", "ABS off");

                    // A speed of 25 m/s shows as "90", and TC1 and TC2 come from the
                    // TractionControlSetting of 4 and TractionControlPercent of 35 set above.
                    Assert.Equal(new[] { "4775", "90", "01:23:456", "00:00:000", "4", "35" }, new[] { dash.RPM, dash.Speed, dash.LastLapTime, dash.BestLapTime, dash.TC1, dash.TC2 });
                    var shared = ShareMedelData.SharedMedel;
                    Assert.Equal((300f, 7, 0), (shared.BrakeTemp.FrontRight.CurrentTemp, shared.VehicleInfo.CarNumber, shared.VehicleInfo.NumCylinders));
                    // DriverData[0] is the first of the 128 driver entries, which is where the
                    // player is placed.
                    Assert.Equal((40f, 10f, 20f), (shared.DriverData[0].CarSpeed, shared.DriverData[0].BasePenaltyWeight, shared.DriverData[0].AidPenaltyWeight));
                }
                finally
                {
                    game.Kill();
                    reader.ReadStop();
                    Assert.True(run.Wait(3000));
                }
            }
            // a reader that never started stops at once
            var idle = new RaceroomPacket(helper);
            Assert.True(Task.Run(() => idle.ReadStop()).Wait(3000));
        }

        /// <summary>
        /// Returns the byte offset of a field in the Shared struct, so the test follows the struct
        /// layout instead of a fixed number.
        /// </summary>
        private static int Offset(string field) => (int)Marshal.OffsetOf(typeof(GameTelemetering.GameLogic.RRRE64.R3E.Data.Shared), field);

        /// <summary>
        /// Fuel 0.25 × 80 gives 20 remaining, ABS setting 3 gives ABSLevel 3, and the TC setting of
        /// −1 gives TCLevel 0.
        /// </summary>
        private static AutomoblistaData Ams2(float tyreRps, float slipSpeed, bool absActive) => new AutomoblistaData
        {
            mSpeed = 25f, mRpm = 6000f, mMaxRPM = 8000f, mGear = 4, mFuelLevel = 0.25f, mFuelCapacity = 80f, mEngineDamage = 0.3f, mCrashState = 2, mLastLapTime = 83.456f,
            mTyreRPS = new[] { tyreRps, 10f, 10f, 10f }, mTyreSlipSpeed = new[] { slipSpeed, 0f, 0f, 0f }, mAntiLockActive = absActive, mAntiLockSetting = 3, mTractionControlSetting = -1,
        };

        [Fact]
        public void Automobilista2KeepsReadingPastItsAliveWindowAndStops()
        {
            using (var game = StartGame("AMS2AVX"))
            using (var map = Map("$pcars2$", Ams2(0.5f, 5f, true)))
            {
                var reader = new SharedMemoryOperation(helper);
                // Shortens the private _timeAlive to 300 ms so that the 600 ms sleep below takes
                // the reader past it.
                typeof(SharedMemoryOperation).GetField("_timeAlive", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, TimeSpan.FromMilliseconds(300));
                reader.ReadStart();
                try
                {
                    // The front left tyre at 0.5 rps against 10 for the others turns lock on, a
                    // slip speed of 5 turns WheelSlip on, and the active anti-lock turns ABS on.
                    WaitCues("lock on", "WheelSlip on", "ABS on");
                    var dash = WaitDashboard(d => d.Gear == "4");
                    Thread.Sleep(600);
                    // Cues still go off after the alive window, so the reader keeps reading past
                    // it.
                    Write(map, Ams2(10f, 0f, false));
                    WaitCues("lock on", "WheelSlip on", "ABS on", "lock off", "WheelSlip off", "ABS off");

                    Assert.Equal(new[] { "6000", "90", "01:23:456", "8000" }, new[] { dash.RPM, dash.Speed, dash.LastLapTime, dash.MaxRPM });
                    Assert.Equal((20f, 3f, 0f), (dash.fuelRemaining, dash.ABSLevel, dash.TCLevel));
                    var shared = ShareMedelData.SharedMedel;
                    Assert.Equal((80f, 0.3f, 2f), (shared.FuelCapacity, shared.CarDamage.Engine, shared.CarDamage.LastImpactET));
                }
                finally
                {
                    game.Kill();
                    Assert.True(Task.Run(() => reader.ReadStop()).Wait(3000));
                }
            }
        }
    }
}
