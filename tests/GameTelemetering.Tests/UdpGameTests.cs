/*
 * Tests the UDP readers for Dirt Rally 1 and 2, Forza Horizon 5 and Kartkraft. Each test opens the
 * reader's socket, sends packets built here to its port through GameHarness.Send, and waits for
 * the expected cues and dashboard. It then checks the strings and the values published to
 * ShareMedelData.SharedMedel. Both Dirt Rally readers get the same 66-float packet, which shows
 * how they differ in scaling and fields. Kartkraft frames are FlatBuffers, and only frames with
 * the right file identifier are read.
 */
using GameTelemetering.Config;
using GameTelemetering.GameLogic.DirtRally1;
using GameTelemetering.GameLogic.DirtRally2;
using GameTelemetering.GameLogic.ForzaHorizon5;
using GameTelemetering.GameLogic.Kartkraft;
using GameTelemetering.ShareMedelInterface;
using Google.FlatBuffers;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class UdpGameTests : GameHarness
    {
        /// <summary>
        /// A Codemasters extradata=3 packet at 90 km/h in the pits, sector 2, gear 3, TC 2, 35.5 l of fuel, all wheels at the given speed.
        /// </summary>
        private static byte[] DirtPacket(float wheelSpeed) => Floats(66,
            (7, 25f), (22, 0.7f), (25, wheelSpeed), (26, wheelSpeed), (27, wheelSpeed), (28, wheelSpeed), (33, 3f), (37, 650f), (39, 5f),
            (43, 2f), (45, 35.5f), (47, 1f), (48, 2f), (49, 31.5f), (51, 400f), (55, 20f), (56, 21f), (57, 22f), (58, 23f), (60, 10f), (62, 83.457f));

        [Fact]
        public void DirtRally2LocksAroundItsThresholdAndPublishes()
        {
            // Both Dirt Rally readers are sent packets on port 20777.
            var reader = new DirtRallyGatDataPacket2(helper);
            reader.OpenUdp();
            try
            {
                // All four wheels at 1.9 turn lock on, and 2.1 turns it off, so the threshold lies
                // between them.
                Send(20777, DirtPacket(1.9f));
                WaitCues("lock on");
                var dash = WaitDashboard(d => d.Gear == "3");
                Send(20777, DirtPacket(2.1f));
                WaitCues("lock on", "lock off");

                // The same 650 in slot 37 shows as "6500" here, while Dirt Rally 1 shows "650".
                Assert.Equal(new[] { "6500", "90", "01:23:457", "22", "23" }, new[] { dash.RPM, dash.Speed, dash.LastLapTime, dash.LeftFontTirePressure, dash.RightFontTirePressure });
                Assert.Equal(10, dash.CurrentNumber);
                var shared = ShareMedelData.SharedMedel;
                Assert.Equal((1, 2, 5, 3), (shared.InPits, shared.TrackSector, shared.VehicleInfo.SlotId, shared.Gear));
            }
            finally
            {
                reader.CloseUdp();
            }
        }

        [Fact]
        public void DirtRally1LocksBelowTwoAndReadsTheExtraDataOffsets()
        {
            var reader = new DirtRallyGatDataPacket1(helper);
            reader.OpenUdp();
            try
            {
                Send(20777, DirtPacket(1.9f));
                WaitCues("lock on");
                var dash = WaitDashboard(d => d.Gear == "3");
                // The dashboard and the shared model are checked separately, so this also waits
                // for the shared model's gear before its values are read.
                HidFolder.WaitFor(() => ShareMedelData.SharedMedel.Gear == 3);
                Send(20777, DirtPacket(2.1f));
                WaitCues("lock on", "lock off");

                Assert.Equal(new[] { "650", "90", "22", "0", "2" }, new[] { dash.RPM, dash.Speed, dash.LeftFontTirePressure, dash.TireWearLeftFont, dash.TC1 });
                Assert.NotNull(dash.RightBackTyre);
                var shared = ShareMedelData.SharedMedel;
                Assert.Equal((2, 31.5f, 400f, 22f, 10), (shared.TrackSector, shared.SectorTimesBestSelf.Sector1, shared.BrakeTemp.RearLeft.CurrentTemp, shared.TirePressure.FrontLeft, shared.RaceSessionLaps.Race1));
                // Slot 22 holds 0.7, which this reader publishes as the rear right suspension
                // velocity.
                Assert.Equal(0.7f, (float)shared.Player.SuspensionVelocity.RearRight);
            }
            finally
            {
                reader.CloseUdp();
            }
        }

        /// <summary>A 324-byte Forza Horizon "Data Out" packet at 90 km/h in gear 3.</summary>
        private static byte[] ForzaPacket(float frontLeftRotation, float frontLeftSlipAngle)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The header fills bytes 0 to 19 (an int, a uint, then the three rpm floats); padding
            // moves the writer to 100.
            writer.Write(1);
            writer.Write(0u);
            foreach (var f in new[] { 8000f, 900f, 5000f }) writer.Write(f);
            writer.Write(new byte[80]);
            // Wheel rotations go at 100, puddle depths at 132, slip angles at 164 and the speed at
            // 256, each block placed by the zero padding before it.
            foreach (var f in new[] { frontLeftRotation, 20f, 20f, 20f }) writer.Write(f);
            writer.Write(new byte[16]);
            foreach (var f in new[] { 0.5f, 0f, 0f, 0f }) writer.Write(f);
            writer.Write(new byte[16]);
            foreach (var f in new[] { frontLeftSlipAngle, 0.5f, 0.5f, 0.5f }) writer.Write(f);
            writer.Write(new byte[256 - 180]);
            writer.Write(25f);
            writer.Write(new byte[300 - 260]);
            // The lap time is at 300, the ushort 4 at 312, and then 10 bytes reach 324: byte 319
            // is the gear 3 and byte 320 is the signed −50 asserted as SteerInputRaw.
            writer.Write(83.457f);
            writer.Write(new byte[8]);
            writer.Write((ushort)4);
            writer.Write(new byte[] { 1, 0, 0, 0, 0, 3, unchecked((byte)-50), 0, 0, 0 });
            return stream.ToArray();
        }

        [Fact]
        public void ForzaHorizon5SendsLockAndSlipAndPublishes()
        {
            var reader = new ForzaHorizon5Packet(helper);
            reader.OpenUdp();
            try
            {
                // A front left wheel that is not rotating turns lock on, and a slip angle of 2
                // turns WheelSlip on.
                Send(PublicStaticModel.PublicPortNumberiraForzaHorizon5, ForzaPacket(0f, 2f));
                WaitCues("lock on", "WheelSlip on");
                var dash = WaitDashboard(d => d.Gear == "3");
                // the front left tyre at the slip threshold keeps the cue on
                Send(PublicStaticModel.PublicPortNumberiraForzaHorizon5, ForzaPacket(0f, 1f));
                // Waits until this packet is processed, so the next packet is the one that turns
                // the cues off.
                HidFolder.WaitFor(() => ShareMedelData.SharedMedel.TireGrip.FrontLeft == 1f);
                // Rotation 20, like the other wheels, and a slip angle of 0.5 turn both cues off.
                Send(PublicStaticModel.PublicPortNumberiraForzaHorizon5, ForzaPacket(20f, 0.5f));
                WaitCues("lock on", "WheelSlip on", "lock off", "WheelSlip off");

                Assert.Equal(new[] { "5000", "90", "01:23:457" }, new[] { dash.RPM, dash.Speed, dash.LastLapTime });
                var shared = ShareMedelData.SharedMedel;
                Assert.Equal((0.5f, -50f, 4), (shared.WheelInPuddleDepthRear.FrontLeft, shared.SteerInputRaw, shared.NumberOfLaps));
            }
            finally
            {
                reader.CloseUdp();
            }
        }

        /// <summary>A Kartkraft frame built to the published Frame.fbs: dashboard values, and the front left wheel's slip angle.</summary>
        private static byte[] KartkraftFrame(string identifier, float speed, float frontLeftSlipAngle)
        {
            var builder = new FlatBufferBuilder(256);
            var wheels = new[] { frontLeftSlipAngle, 0f, 0f, 0f }.Select(slip =>
            {
                // Each wheel table stores its slip angle in field 1 and a byte of 1 in field 0.
                builder.StartTable(2);
                builder.AddFloat(1, slip, 0);
                builder.AddByte(0, 1, 0);
                return builder.EndTable();
            }).ToArray();
            builder.StartVector(4, 4, 4);
            // FlatBuffers builds vectors back to front, so adding the offsets in reverse leaves
            // the front left wheel as element 0.
            foreach (var wheel in wheels.Reverse()) builder.AddOffset(wheel);
            var wheelVector = builder.EndVector();
            builder.StartTable(20);
            // Motion fields 7 and 17 become LocalVelocity.X (8) and CarCgLocation.X (100), and
            // field 13 holds the wheels.
            builder.AddFloat(6, 0.5f, 0);
            builder.AddFloat(7, 8f, 0);
            builder.AddOffset(13, wheelVector.Value, 0);
            builder.AddFloat(17, 100f, 0);
            var motion = builder.EndTable();
            builder.StartTable(11);
            // From the dash fields, the asserts read speed 30, rpm 9000, gear 2, 50.5 as the best
            // lap, 12.25 as CurrentLapValid (12), 51.25 as the last lap and 3 laps.
            builder.AddFloat(0, speed, 0);
            builder.AddFloat(1, 9000f, 0);
            builder.AddSbyte(5, 2, 0);
            builder.AddFloat(7, 50.5f, 0);
            builder.AddFloat(8, 12.25f, 0);
            builder.AddFloat(9, 51.25f, 0);
            builder.AddUshort(10, 3, 0);
            var dash = builder.EndTable();
            builder.StartTable(3);
            builder.AddOffset(1, motion, 0);
            builder.AddOffset(2, dash, 0);
            // The root table links the motion and dash tables, and Finish writes the
            // four-character file identifier that the reader checks.
            builder.Finish(builder.EndTable(), identifier);
            return builder.SizedByteArray();
        }

        [Fact]
        public void KartkraftReadsOnlyIdentifiedFramesAndSendsLockAndSlip()
        {
            var reader = new KartkraftTelemetryPacket(helper);
            reader.OpenUdp();
            try
            {
                // A frame with any other identifier is ignored: after 300 ms nothing has reached
                // the dashboard.
                Send(PublicStaticModel.PublicPortNumberiraKartkraft, KartkraftFrame("XXXX", 30f, 5f));
                Thread.Sleep(300);
                Assert.Empty(dashboard);

                Send(PublicStaticModel.PublicPortNumberiraKartkraft, KartkraftFrame("KKFB", 30f, 5f));
                WaitCues("lock on", "WheelSlip on");
                var dash = WaitDashboard(d => d.Gear == "2");
                // A speed of 0 and no slip turn lock and WheelSlip off.
                Send(PublicStaticModel.PublicPortNumberiraKartkraft, KartkraftFrame("KKFB", 0f, 0f));
                WaitCues("lock on", "WheelSlip on", "lock off", "WheelSlip off");

                // The speed is shown as sent, with no unit conversion, and the frame carries no
                // driver name, so Surname is empty.
                Assert.Equal(new[] { "9000", "30", "51.25", "" }, new[] { dash.RPM, dash.Speed, dash.LastLapTime, dash.Surname });
                Assert.NotNull(dash.RightBackTyre);
                var shared = ShareMedelData.SharedMedel;
                Assert.Equal((50.5f, 12, 3, 4), (shared.LapTimeBestSelf, shared.CurrentLapValid, shared.NumberOfLaps, shared.WheelsLength));
                Assert.Equal((8.0, 100f), (shared.Player.LocalVelocity.X, shared.CarCgLocation.X));
            }
            finally
            {
                reader.CloseUdp();
            }
        }
    }
}
