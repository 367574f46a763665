/*
 * Covers the iRacing side: the reader against a hand-built shared memory map, and the camera
 * updater, gear ratio, YAML and sector helpers in isolation. The first test writes a header, four
 * variable descriptions and two data buffers into the map, then checks the ABS cue and the
 * dashboard as the newer buffer changes.
 */
using AiRAPI.Data.Enums;
using AiRAPI.Impl.Location;
using AiRAPI.Impl.Updater;
using AiRAPI.Impl.Updater.Updater;
using AiRAPI.Impl.Utils;
using GameTelemetering.GameLogic.irsdk;
using GameTelemetering.GameLogic.irsdk.Impl;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using Xunit;
using YamlDotNet.RepresentationModel;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class IRacingTests : GameHarness
    {
        /// <summary>Writes one data buffer: BrakeABSactive, Speed, RPM and Gear at offsets 0, 4, 8 and 12.</summary>
        private static void Buffer(MemoryMappedViewAccessor view, int offset, bool abs, float speed, float rpm, int gear)
        {
            view.Write(offset, abs);
            view.Write(offset + 4, speed);
            view.Write(offset + 8, rpm);
            view.Write(offset + 12, gear);
        }

        [Fact]
        public void IRacingSendsAbsFromTheNewestBufferAndPublishes()
        {
            using (var map = MemoryMappedFile.CreateNew("Local\\IRSDKMemMapFileName", 4096))
            using (var view = map.CreateViewAccessor())
            {
                // These header ints point the reader at four variable descriptions from 112 and at
                // two data buffers, at 1000 and 2000, paired with counters 5 and 7; the gear
                // asserted below shows the reader uses the one at 2000.
                foreach (var (at, value) in new[] { (0, 2), (4, 1), (24, 4), (28, 112), (32, 2), (36, 16), (48, 5), (52, 1000), (64, 7), (68, 2000) }) view.Write(at, value);
                var names = new[] { "BrakeABSactive", "Speed", "RPM", "Gear" };
                for (int i = 0; i < names.Length; i++)
                {
                    // Each 144-byte description holds the variable's offset into a buffer at +4
                    // and its name at +16, matching the offsets Buffer writes.
                    view.Write(112 + i * 144 + 4, i * 4);
                    view.WriteArray(112 + i * 144 + 16, Encoding.ASCII.GetBytes(names[i]), 0, names[i].Length);
                }
                Buffer(view, 1000, false, 10, 3000, 2);
                // Only the newer buffer has ABS active, gear 3 and 6000 rpm, so these values show
                // which buffer was read.
                Buffer(view, 2000, true, 25, 6000, 3);

                var reader = new IrsdkPacket(helper);
                reader.StartGet();
                try
                {
                    WaitCues("ABS on");
                    var dash = WaitDashboard(d => d.Gear == "3");
                    // Speed 25 reaches the dashboard as "90", which is 25 × 3.6.
                    Assert.Equal(new[] { "90", "6000" }, new[] { dash.Speed, dash.RPM });
                    // Clearing ABS and setting gear -1 in the same buffer turns the cue off and
                    // shows reverse as "R".
                    Buffer(view, 2000, false, 25, 6000, -1);
                    WaitCues("ABS on", "ABS off");
                    WaitDashboard(d => d.Gear == "R");
                }
                finally
                {
                    reader.StopGet();
                }
            }
        }

        [Fact]
        public void CameraUpdaterRaisesTheReplayTriggersOnChange()
        {
            var sim = (Simulation)ApiProvider.Simulation;
            var updater = new CameraUpdater(new DataUpdater());
            sim.Telemetry.CamGroupNumber = 4;
            sim.Telemetry.SessionTime = 100;
            sim.Telemetry.ReplaySessionTime = 98.5;
            updater.Update(sim);
            // The three updates, with the replay time moving from 98.5 to 99.5 behind a session
            // time of 100, must raise exactly two triggers, exit then enter replay, and set the
            // camera group to 4.
            updater.Update(sim);
            sim.Telemetry.ReplaySessionTime = 99.5;
            updater.Update(sim);
            Assert.Equal(new[] { EventType.ExitingReplay, EventType.EnteringReplay }, sim.Triggers.ToArray());
            Assert.Equal(4, sim.CameraManager.CurrentGroupId);
        }

        [Fact]
        public void GearRatioNeedsMoreThanThirtyCleanSamples()
        {
            var ratios = new GearRatios();
            // The first sample, with 20 where the others have 100, is not counted, and thirty
            // clean samples still give no ratio.
            ratios.Add(30, 3000, 8000, "3", 20, 0, 0, 0);
            for (int i = 0; i < 30; i++) ratios.Add(30, 3000, 8000, "3", 100, 0, 0, 0);
            Assert.Null(ratios.GetMPSPerRPM("3"));
            // The thirty-first clean sample yields a ratio: 40 / 4000 and 30 / 3000 both give 0.01
            // per rpm.
            ratios.Add(40, 4000, 8000, "3", 100, 0, 0, 0);
            Assert.Equal(0.01, ratios.GetMPSPerRPM("3").Value, 9);
            // A gear with no samples yields null.
            Assert.Null(ratios.GetMPSPerRPM("N"));
        }

        [Fact]
        public void YamlHelpersReadScalarsListsAndMaps()
        {
            var yaml = new YamlStream();
            // TrackLength is quoted and uses a thousands comma, which GetFloat still parses as
            // 1234.5.
            yaml.Load(new StringReader("WeekendInfo:\n  TrackName: spa\n  TrackLength: \"1,234.5\"\n  NumCars: 300\n  Official: 0\n  Sectors:\n  - 1\n  - 2\n"));
            var info = ((YamlMappingNode)yaml.Documents[0].RootNode).GetMap("WeekendInfo");
            // NumCars 300 reads as an int, but reading it as a byte gives 0.
            Assert.Equal(("spa", 1234.5f, 300, (byte)0), (info.GetString("TrackName"), info.GetFloat("TrackLength"), info.GetInt("NumCars"), info.GetByte("NumCars")));
            // A value of 0 reads as false, and a missing key gives false instead of throwing.
            Assert.False(info.GetBool("Official") || info.GetBool("Missing"));
            Assert.Equal(2, info.GetList("Sectors").Children.Count);
            // Asking for a map on a scalar returns an empty map.
            Assert.Empty(info.GetMap("TrackName").Children);
        }

        [Fact]
        public void SectorsCompareByIndexAndNearlyEqualLocation()
        {
            var sector = new Sector { Index = 1, Location = 0.3f };
            // Locations a millionth apart compare equal; locations a hundredth apart do not.
            Assert.True(sector.Equals(new Sector { Index = 1, Location = 0.300001f }));
            Assert.False(sector.Equals(new Sector { Index = 1, Location = 0.31f }));
            // CompareTo orders by Index, so 1 comes before 2.
            Assert.Equal(-1, sector.CompareTo(new Sector { Index = 2 }));
        }
    }
}
