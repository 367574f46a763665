using GameTelemetering.GameLogic.AS2;
using GameTelemetering.GameLogic.RRRE64;
using GameTelemetering.ShareMedelInterface;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using R3E = GameTelemetering.GameLogic.RRRE64.R3E.Data;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class SharedMemoryGameTests : GameHarness
    {
        [Fact]
        public void RaceRoomFollowsWheelSpeedsAndAidsAndPublishes()
        {
            var data = new R3E.Shared
            {
                CarSpeed = 25f, EngineRps = 500f, MaxEngineRps = 900f, Gear = 3, LapTimePreviousSelf = 83.456f, LapTimeBestLeader = -1f,
                TireSpeed = new R3E.TireData<float> { FrontLeft = 4.9f / 3.6f, FrontRight = 20f, RearLeft = 20f, RearRight = 20f },
                AidSettings = new R3E.AidSettings { Tc = 5, Abs = 5 },
                BrakeTemp = new R3E.TireData<R3E.BrakeTemp> { FrontLeft = new R3E.BrakeTemp { CurrentTemp = 300f }, RearRight = new R3E.BrakeTemp { CurrentTemp = 200f } },
                VehicleInfo = new R3E.DriverInfo { CarNumber = 7 },
                DriverData = new[] { new R3E.DriverData { CarSpeed = 40f, BasePenaltyWeight = 10f, AidPenaltyWeight = 20f } }.Concat(new R3E.DriverData[127]).ToArray(),
            };
            using (var game = StartGame("RRRE64"))
            using (var map = Map("$R3E", data))
            {
                var reader = new RaceroomPacket(helper);
                var run = Task.Run(() => reader.ReadStart());
                try
                {
                    WaitCues("lock on", "TC on", "ABS on");
                    var dash = WaitDashboard(d => d.Gear == "3");
                    data.TireSpeed.FrontLeft = 5.1f / 3.6f;
                    data.AidSettings = new R3E.AidSettings { Tc = 1 };
                    Write(map, data);
                    WaitCues("lock on", "TC on", "ABS on", "lock off", "TC off");
                    data.CarSpeed = 0f;
                    Write(map, data);
                    WaitCues("lock on", "TC on", "ABS on", "lock off", "TC off", "ABS off");

                    Assert.Equal(new[] { "4775", "90", "01:23:456", "00:00:000" }, new[] { dash.RPM, dash.Speed, dash.LastLapTime, dash.BestLapTime });
                    var shared = ShareMedelData.SharedMedel;
                    Assert.Equal((300f, 200f, 7, 0), (shared.BrakeTemp.FrontLeft.CurrentTemp, shared.BrakeTemp.RearRight.CurrentTemp, shared.VehicleInfo.CarNumber, shared.VehicleInfo.NumCylinders));
                    Assert.Equal((40f, 10f, 20f), (shared.DriverData[0].CarSpeed, shared.DriverData[0].BasePenaltyWeight, shared.DriverData[0].AidPenaltyWeight));
                }
                finally
                {
                    game.Kill();
                    reader.ReadStop();
                    Assert.True(run.Wait(3000));
                }
            }
        }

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
                typeof(SharedMemoryOperation).GetField("_timeAlive", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, TimeSpan.FromMilliseconds(300));
                reader.ReadStart();
                try
                {
                    WaitCues("lock on", "WheelSlip on", "ABS on");
                    var dash = WaitDashboard(d => d.Gear == "4");
                    Thread.Sleep(600);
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
