/*
 * Checks the static entry points that start and stop each game's reader. The Ets2 test publishes
 * the game's shared memory through the harness and reads the dashboard. The lifecycle test starts
 * every reader, finds it through its private static field by reflection, and disposes it, both
 * after it settles and straight after starting. The toggle test steps GameName through several
 * values and reads GetGameToggle after each.
 */
using GameTelemetering.GameLogic.Ets2;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class GameEntranceTests : GameHarness
    {
        [Fact]
        public void Ets2PublishesSpeedRpmAndGear()
        {
            // Speed 25 reaches the dashboard as "90", which is 25 × 3.6.
            using (var map = Map("Local\\Ets2TelemetryServer", new Ets2Telemetry { speed = 25, engineRpm = 1500, engineRpmMax = 2500, gear = 5 }))
            {
                var reader = new Ets2KartkraftPacket(helper);
                // ReadStart keeps running until ReadStop, so it runs on a task, and ReadStop must
                // end that task within three seconds.
                var run = Task.Run(() => reader.ReadStart());
                var dash = WaitDashboard(d => d.Gear == "5");
                Assert.Equal(new[] { "90", "1500", "2500" }, new[] { dash.Speed, dash.RPM, dash.MaxRPM });
                reader.ReadStop();
                Assert.True(run.Wait(3000));
            }
        }

        /// <summary>
        /// Reads a private static field of GameEntrance by name; null means no reader is held.
        /// </summary>
        private static object Reader(string field) => typeof(GameEntrance).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void EveryStartMakesItsReaderAndEveryDisposeClearsIt()
        {
            var directory = Directory.GetCurrentDirectory();
            // Readers start with the working directory set to the test binaries' folder, and
            // finally restores the previous directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            try
            {
                // Each entry pairs a game's field name, as GameEntrance declares it, with that
                // game's start and dispose calls.
                var games = new (string field, Action start, Action dispose)[]
                {
                    ("_acs", () => GameEntrance._getACSData(helper, 0), GameEntrance._acsDispose),
                    ("_acc", () => GameEntrance._getACCData(helper), GameEntrance._accDispose),
                    ("_f12022Packet", () => GameEntrance._getF12022Data(helper), GameEntrance._f12022DataDispose),
                    ("_f12021Packet", () => GameEntrance._getF12021Data(helper), GameEntrance._f12021DataDispose),
                    ("_f12023Packet", () => GameEntrance._getF12023Data(helper), GameEntrance._f12023DataDispose),
                    ("_raceroom", () => GameEntrance._startListenRM(helper), GameEntrance._raceroomDispose),
                    ("_wrcManager", () => GameEntrance._startListenWRC10(helper), GameEntrance._raceroomDisposeWRC),
                    ("irsdkPacket", () => GameEntrance._getIRacingData(helper), GameEntrance._IriracingdkDispose),
                    ("_rF2Operation", () => GameEntrance._getRf2Data(helper), GameEntrance._rF2OperationDispose),
                    ("_dirtRallyGatDataPacket1", () => GameEntrance._getDirtrally1(helper), GameEntrance._dirtrally1Dispose),
                    ("_forzaHorizon5Packet", () => GameEntrance._getForzaHorizon5(helper), GameEntrance._forzaHorizon5Dispose),
                    ("sharedMemoryOperation", () => GameEntrance._startListenAS2(helper), GameEntrance._AS2Dispose),
                    ("_kartkraftTelemetryPacket", () => GameEntrance._getKartkraft(helper), GameEntrance._kartkraftDispose),
                    ("_ets2KartkraftPacket", () => GameEntrance._getEts2(helper), GameEntrance._getEts2Dispose),
                };
                foreach (var (field, start, dispose) in games)
                {
                    start();
                    HidFolder.WaitFor(() => Reader(field) != null);
                    // The pause lets the started reader run before it is disposed.
                    Thread.Sleep(300);
                    // Dispose runs on a task, so a hang fails the test after ten seconds instead
                    // of blocking it.
                    Assert.True(Task.Run(dispose).Wait(10000), field);
                    Assert.Null(Reader(field));
                    // a Dispose right after the start stops the reader that the start is making
                    start();
                    Assert.True(Task.Run(dispose).Wait(10000), field);
                    // The pause after disposal checks that the field stays null, so the start
                    // still in progress does not store its reader after the dispose.
                    Thread.Sleep(300);
                    Assert.Null(Reader(field));
                }

                // a second start stops the first reader, which frees the port for the new one
                GameEntrance._getDirtrally2(helper);
                HidFolder.WaitFor(() => Reader("_dirtRallyGatDataPacket2") != null);
                var first = Reader("_dirtRallyGatDataPacket2");
                Thread.Sleep(300);
                GameEntrance._getDirtrally2(helper);
                // The references are compared, so the field must hold a new reader object, not the
                // first one.
                HidFolder.WaitFor(() => Reader("_dirtRallyGatDataPacket2") != null && Reader("_dirtRallyGatDataPacket2") != first);
                Thread.Sleep(300);
                GameEntrance._dirtrally2Dispose();
                GameEntrance._iRacingDispose();
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
            }
        }

        [Fact]
        public void GameToggleReportsAChangeOfGameAndAChangeToNone()
        {
            GameEntrance.GameName = null;
            // The first call after clearing GameName only records the starting state; its result
            // is ignored.
            GameEntrance.GetGameToggle();
            GameEntrance.GameName = "AC";
            // Going from no game to AC is not reported as a change.
            Assert.False(GameEntrance.GetGameToggle());
            GameEntrance.GameName = "ACC";
            Assert.True(GameEntrance.GetGameToggle());
            // Each change is reported once: a repeat call with the same name returns false.
            Assert.False(GameEntrance.GetGameToggle());
            GameEntrance.GameName = null;
            // Going back to no game is reported.
            Assert.True(GameEntrance.GetGameToggle());
            Assert.False(GameEntrance.GetGameToggle());
        }
    }
}
