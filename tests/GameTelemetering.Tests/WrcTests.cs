/*
 * Checks two rally telemetry sources end to end. WRCManager reads a named shared-memory map and
 * publishes decoded dashboard values. WRC23TelemetryReader takes UDP datagrams, built here from
 * marshalled structs tagged with a four-letter code, and puts updates and events into LatestData.
 */
using GameTelemetering.GameLogic.WRC.WRC10;
using GameTelemetering.GameLogic.WRC.WRC23;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GameTelemetering.Tests
{
    /// <summary>
    /// xUnit runs test classes in the same named collection one after another, so these tests never
    /// overlap others in that collection.
    /// </summary>
    [Collection("Shared state")]
    public class WrcTests : GameHarness
    {
        /// <summary>The map as the game's telemetry patch publishes it: 96 packed bytes, revs divided by ten, gear offset by one.</summary>
        private static byte[] WrcSample(int gear) => Block(96, (0, 1), (4, 1), (8, gear), (12, 3f), (16, 4f), (36, 80), (40, 750), (44, 550), (64, 0.1f));

        [Fact]
        public void WrcStartsBeforeItsMapAndPublishesEachSample()
        {
            var manager = new WRCManager(helper);
            var run = Task.Run(() => manager.ReadStart());
            try
            {
                // The pause lets ReadStart begin before the map exists, so the test covers a
                // reader that waits for the map to appear.
                Thread.Sleep(300);
                using (var map = Map("Local\\WRC-8wSotWzFKAhBlbW10ZJBKaWMdWszbBXg", WrcSample(4)))
                {
                    // From the sample, raw 550 becomes RPM "5500", 750 becomes MaxRPM "7500", and
                    // gear 4 shows as "3".
                    var dash = WaitDashboard(d => d.RPM == "5500");
                    Assert.Equal(new[] { "18", "7500", "3" }, new[] { dash.Speed, dash.MaxRPM, dash.Gear });
                    // Rewriting the same map with gear 0 must show up as reverse, which proves
                    // later writes are read, not only the first sample.
                    Write(map, WrcSample(0));
                    WaitDashboard(d => d.Gear == "R");
                }
            }
            finally
            {
                // Stop runs on its own task with a timeout, so a stop that hangs fails the test
                // instead of blocking it; then the read loop must also have returned.
                Assert.True(Task.Run(() => manager.ReadStop()).Wait(5000));
                Assert.True(run.Wait(3000));
            }
            // a manager that never started stops at once
            var idle = new WRCManager(helper);
            Assert.True(Task.Run(() => idle.ReadStop()).Wait(5000));
        }

        private static byte[] Datagram<T>(string code, T packet, int size = 0)
        {
            // The buffer is sized by the struct's marshalled layout.
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            // Pinning keeps the array's address fixed while StructureToPtr copies the fields into
            // it.
            Marshal.StructureToPtr(packet, handle.AddrOfPinnedObject(), false);
            handle.Free();
            // The tag overwrites the struct's leading bytes, so "SESU" fills bytes 0 to 3 of the
            // datagram.
            Encoding.ASCII.GetBytes(code).CopyTo(bytes, 0);
            return size == 0 ? bytes : bytes.Take(size).ToArray();
        }

        [Fact]
        public void EaWrcDispatchesUpdatesAndEventsByTheirCode()
        {
            var reader = new WRC23TelemetryReader();
            reader.ReadStart();
            try
            {
                var update = new WRC23SessionUpdate
                {
                    vehicle_speed = 25, vehicle_velocity_x = 20, vehicle_forward_direction_x = 2, vehicle_up_direction_y = 1, vehicle_left_direction_z = -1,
                };
                // A datagram one byte shorter than the struct must be ignored, so the reader still
                // reports not running after the wait.
                Send(reader.port, Datagram("SESU", update, Marshal.SizeOf(typeof(WRC23SessionUpdate)) - 1));
                Thread.Sleep(300);
                Assert.False(reader.IsRunning);

                Send(reader.port, Datagram("SESU", update));
                HidFolder.WaitFor(() => reader.IsRunning);
                var data = reader.LatestData;
                Assert.Equal(25f, data.SessionUpdate.vehicle_speed);
                // A forward direction along x with up along y gives yaw 90 and no pitch or roll,
                // and the world x velocity of 20 appears as local Z 20.
                Assert.Equal((90.0, 0.0, 0.0), (data.SessionUpdateYawPitchRoll.Yaw, data.SessionUpdateYawPitchRoll.Pitch, data.SessionUpdateYawPitchRoll.Roll));
                Assert.Equal((0.0, 20.0), (data.SessionUpdateLocalVelocity.X, data.SessionUpdateLocalVelocity.Z));

                // Events go to the port after the update port, and the pause, resume and end codes
                // each change the session state.
                Send(reader.port + 1, Datagram("SESP", new WRC23SessionEvent()));
                HidFolder.WaitFor(() => reader.LatestData.LastSessionState == SessionState.Paused);
                Send(reader.port + 1, Datagram("SESR", new WRC23SessionEvent()));
                HidFolder.WaitFor(() => reader.LatestData.LastSessionState == SessionState.Running);
                Send(reader.port + 1, Datagram("SESE", new WRC23SessionEvent { stage_current_time = 312.5f }));
                HidFolder.WaitFor(() => reader.LatestData.TimeAtSessionEnd == 312.5f);
                // The end event both records the stage time and leaves the reader paused.
                HidFolder.WaitFor(() => reader.IsPaused);

                Send(reader.port, Datagram("SESS", new WRC23SessionStart { stage_length = 9000 }));
                HidFolder.WaitFor(() => reader.LatestData.SessionStart?.stage_length == 9000);
                Assert.Null(reader.LatestData.SessionEnd);
            }
            finally
            {
                // Stopping in finally ends the listener even when an assertion fails.
                reader.ReadStop();
            }
        }
    }
}
