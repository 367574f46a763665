/*
 * Exercises the F1 2021 and 2022 UDP readers and the F1 2021 snapshot container with hand-built
 * datagrams. Packet lays out the 24-byte header, Put writes typed values at byte offsets, and
 * Telemetry, Status and Lap fill car 1's block with known values. The reader tests send these
 * datagrams to the F1 port and wait on pedal cues, dashboard records and the shared model. The
 * snapshot test builds a container directly, and the size test pins marshalled struct sizes. The
 * helpers are public and static because the F1 23 tests import them.
 */
using GameReaderCommon;
using GameTelemetering.Config;
using GameTelemetering.GameLogic.F1;
using GameTelemetering.GameLogic.F1.F12021;
using GameTelemetering.GameLogic.F1.F12021.Packets;
using GameTelemetering.GameLogic.F1.F12022;
using GameTelemetering.ShareMedelInterface;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class F1Tests : GameHarness
    {
        /// <summary>A UDP packet of the given format, id and size with the player car at index 1.</summary>
        public static byte[] Packet(int format, int id, int size, int player = 1)
        {
            // The format goes at 0, the packet id at byte 5 and the player index at byte 22; all
            // other bytes stay zero.
            var bytes = new byte[size];
            BitConverter.GetBytes((ushort)format).CopyTo(bytes, 0);
            bytes[5] = (byte)id;
            // The uint 777 at byte 18 is read back by the 2022 test as the shared frameIdentifier.
            BitConverter.GetBytes(777u).CopyTo(bytes, 18);
            bytes[22] = (byte)player;
            return bytes;
        }

        public static byte[] Put(byte[] bytes, int offset, params object[] values)
        {
            foreach (var value in values)
            {
                // Floats, ushorts and uints keep their width of 4, 2 and 4 bytes in the machine's
                // byte order; any other value becomes one byte through Convert.ToByte, which
                // throws outside 0 to 255, so a flag of -1 is written as 255.
                var raw = value is float f ? BitConverter.GetBytes(f) : value is ushort u ? BitConverter.GetBytes(u) : value is uint i ? BitConverter.GetBytes(i) : new[] { Convert.ToByte(value) };
                raw.CopyTo(bytes, offset);
                // The offset advances by each value's width, so consecutive values pack with no
                // gaps.
                offset += raw.Length;
            }
            return bytes;
        }

        /// <summary>Car 1's telemetry: 200 km/h, gear 5, 11000 rpm, tyre temperatures and pressures in RL, RR, FL, FR order.</summary>
        public static byte[] Telemetry(int format) => Put(Put(Packet(format, 6, 1347), 84, (ushort)200, 0.8f, 0f, 0f, 0, 5, (ushort)11000),
            84 + 22, (ushort)500, (ushort)510, (ushort)520, (ushort)530, 80, 81, 82, 83, 90, 91, 92, 93, (ushort)100, 21f, 22f, 23f, 24f);

        /// <summary>Car 1's status: TC 2, ABS 1, 30 kg of fuel for 15 laps, 12000 rpm max, FIA flag -1.</summary>
        public static byte[] Status(int format) => Put(Packet(format, 7, 1058), 24 + 47, 2, 1, 1, 56, 0, 30f, 110f, 15f, (ushort)12000, (ushort)4000, 8, 1, (ushort)0, 16, 16, 3, 255);

        /// <summary>Car 1's lap: last 83456 ms, current 100000 ms, position 3, lap 2.</summary>
        public static byte[] Lap(int format) => Put(Put(Packet(format, 2, 970), 24 + 43, 83456u, 100000u), 24 + 43 + 24, 3, 2);

        [Fact]
        public void F12022SendsSlipAndPublishesThePlayersCar()
        {
            var reader = new F12022Packet(helper);
            reader.OpenUdp();
            try
            {
                // Car 1's motion at 24 + 60 is position 10, 20, 30, velocity 0, 0, 5, then 65535,
                // expected back as orientation X -1. The player arrays follow at 1360 (suspension
                // velocity, FL = 7) and 1392 (wheel speeds, slip, then local velocity X = 4), in
                // RL, RR, FL, FR order.
                byte[] Motion(float frontLeftSlip, float frontLeftSpeed = 30f) => Put(Put(Put(Put(Packet(2022, 0, 1464), 24 + 60, 10f, 20f, 30f, 0f, 0f, 5f), 24 + 60 + 24, (ushort)65535), 1360, 0f, 0f, 7f),
                    1392, 30f, 30f, frontLeftSpeed, 30f, 0f, 0f, frontLeftSlip, 0f, 4f);
                // car 1's session history: its best lap is lap 3
                var history = Put(Put(Put(Packet(2022, 11, 1155), 24, 1, 3, 0, 3), 31 + 11, 99999u), 31 + 22, 84000u);
                Send(PublicStaticModel.PublicPortNumberF12022, Motion(0.5f));
                // The first motion packet is a probe: local velocity X reaching 4 shows the reader
                // is receiving before the real sequence goes out.
                HidFolder.WaitFor(() => ShareMedelData.SharedMedel.Player.LocalVelocity.X == 4.0);
                foreach (var packet in new[] { Telemetry(2022), Status(2022), Lap(2022), history, Motion(0.5f) })
                {
                    Send(PublicStaticModel.PublicPortNumberF12022, packet);
                }
                // A front-left slip of 0.5 switches the WheelSlip cue on; 0.2 switches it off.
                WaitCues("WheelSlip on");
                Send(PublicStaticModel.PublicPortNumberF12022, Motion(0.2f));
                WaitCues("WheelSlip on", "WheelSlip off");
                // A front-left wheel speed of 2 against 30 for the other wheels, with slip still
                // 0.2, adds the lock cue.
                Send(PublicStaticModel.PublicPortNumberF12022, Motion(0.2f, 2f));
                WaitCues("WheelSlip on", "WheelSlip off", "lock on");

                // Waits for a record with car 1's lap number 2 and the status packet's max rpm of
                // 12000.
                var dash = WaitDashboard(d => d.CurrentNumber == 2 && d.MaxRPM == "12000");
                Assert.Equal(new[] { "5", "11000", "200", "1.58" }, new[] { dash.Gear, dash.RPM, dash.Speed, dash.LeftFontTirePressure });
                // -16544 is the last lap minus the current lap, 83456 - 100000; the status
                // packet's flag byte 255 reaches the dashboard as flag 0.
                Assert.Equal((82f, -16544L, 0), (dash.LeftFontTyre.Center, dash.CurrentCircleTimeComparison, dash.flag));
                // TireGrip front-left mirrors the last front-left slip value sent.
                HidFolder.WaitFor(() => ShareMedelData.SharedMedel.TireGrip.FrontLeft == 0.2f);
                var shared = ShareMedelData.SharedMedel;
                // 520 is the third of the four brake temperatures, the front left.
                Assert.Equal((10f, 20f, 777, 520f), (shared.CarCgLocation.X, shared.CarCgLocation.Y, shared.frameIdentifier, shared.BrakeTemp.FrontLeft.CurrentTemp));
                Assert.Equal((-1.0, 7.0, "0"), (shared.Player.Orientation.X, shared.Player.SuspensionVelocity.FrontLeft, dash.TireWearLeftFont));
                // Velocity Z of 5 comes from the motion packet, and 84000 from lap 3 of the
                // session history.
                Assert.Equal((5.0, 84000f), (shared.Player.Velocity.Z, shared.LapTimeBestLeader));
            }
            finally
            {
                reader.CloseUdp();
            }
        }

        [Fact]
        public void F12021StoresEachPacketHandlesEventsAndPublishes()
        {
            var reader = new F12021Packet(helper);
            reader.OpenUdp();
            try
            {
                // A 2022-format packet must be dropped by the 2021 reader.
                Send(PublicStaticModel.PublicPortNumberF12022, Telemetry(2022));
                Thread.Sleep(200);
                Assert.Null(reader.LatestData.PacketCarTelemetryData);

                foreach (var packet in new[] { Telemetry(2021), Status(2021), Lap(2021) })
                {
                    Send(PublicStaticModel.PublicPortNumberF12022, packet);
                }
                // 01:23:456 is 83456 ms formatted as minutes, seconds and milliseconds.
                var dash = WaitDashboard(d => d.LastLapTime == "01:23:456" && d.MaxRPM == "12000");
                Assert.Equal(new[] { "200", "5", "11000", "1.58", "1" }, new[] { dash.Speed, dash.Gear, dash.RPM, dash.LeftFontTirePressure, dash.TC1 });
                Assert.Equal((82f, 15f), (dash.LeftFontTyre.Center, dash.fuelRemainingLaps));

                // 2021 event packets are 36 bytes with the code at 24. The button event is not
                // expected in the history, while the fastest lap (vehicle 7, 81.5) is expected as
                // its only entry.
                Send(PublicStaticModel.PublicPortNumberF12022, Put(Packet(2021, 3, 36), 24, (byte)'B', (byte)'U', (byte)'T', (byte)'N', 5u));
                Send(PublicStaticModel.PublicPortNumberF12022, Put(Packet(2021, 3, 36), 24, (byte)'F', (byte)'T', (byte)'L', (byte)'P', 7, 81.5f));
                HidFolder.WaitFor(() => reader.LatestData.EventHistory.Count == 1);
                var fastestLap = (EventData<EventFastestLap, PacketHeader>)reader.LatestData.EventHistory[0];
                Assert.Equal(("FTLP", 7, 81.5f), (fastestLap.m_eventStringCode, (int)fastestLap.Data.vehicleIdx, fastestLap.Data.lapTime));

                // A session start clears the history and the stored telemetry.
                Send(PublicStaticModel.PublicPortNumberF12022, Put(Packet(2021, 3, 36), 24, (byte)'S', (byte)'S', (byte)'T', (byte)'A'));
                HidFolder.WaitFor(() => reader.LatestData.EventHistory.Count == 0 && reader.LatestData.PacketCarTelemetryData == null);
            }
            finally
            {
                reader.CloseUdp();
            }
        }

        [Fact]
        public void F12021ContainerSnapshotFollowsTheSpectatedCar()
        {
            var container = new F12021TelemetryContainer
            {
                PacketCarTelemetryData = PacketUtilities.ConvertToPacket<PacketCarTelemetryData>(Put(Telemetry(2021), 24 + 4 * 60, (ushort)310)),
                PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(Status(2021)),
                PacketLapData = PacketUtilities.ConvertToPacket<PacketLapData>(Lap(2021)),
                PacketMotionData = PacketUtilities.ConvertToPacket<PacketMotionData>(Packet(2021, 0, 1464)),
                PacketCarSetupData = PacketUtilities.ConvertToPacket<PacketCarSetupData>(Packet(2021, 5, 1102)),
                PacketParticipantsData = PacketUtilities.ConvertToPacket<PacketParticipantsData>(Packet(2021, 4, 1257)),
                PacketSessionData = PacketUtilities.ConvertToPacket<PacketSessionData>(Put(Packet(2021, 1, 625), 24 + 15, 1, 4)),
            };
            var snapshot = new F12021TelemetryContainerEx(container);
            Assert.Equal(310, snapshot.PlayerCarTelemetryData.m_speed);
            // With no damage packet stored, the snapshot still yields a zeroed four-entry tyre
            // damage array rather than null.
            Assert.Equal(new byte[4], snapshot.PlayerCarDamageData.m_tyresDamage);
            Assert.Null(snapshot.PlayerLapHistoryData.m_lapHistoryData);

            // With those session bytes at zero, the snapshot falls back to player car 1, whose
            // telemetry speed is 200.
            container.PacketSessionData = PacketUtilities.ConvertToPacket<PacketSessionData>(Packet(2021, 1, 625));
            Assert.Equal(200, new F12021TelemetryContainerEx(container).PlayerCarTelemetryData.m_speed);
        }

        [Fact]
        public void F12021PacketsHaveThePublishedSizes()
        {
            // Each marshalled struct size must match the 2021 packet size; the header is the 24
            // bytes that Packet builds.
            Assert.Equal(new[] { 24, 1464, 625, 970, 36, 1257, 1102, 1347, 1058, 839, 1191, 882, 1155 }, new[]
            {
                typeof(PacketHeader), typeof(PacketMotionData), typeof(PacketSessionData), typeof(PacketLapData), typeof(PacketEventData),
                typeof(PacketParticipantsData), typeof(PacketCarSetupData), typeof(PacketCarTelemetryData), typeof(PacketCarStatusData),
                typeof(PacketFinalClassificationData), typeof(PacketLobbyInfoData), typeof(PacketCarDamageData), typeof(PacketSessionHistoryData),
            }.Select(Marshal.SizeOf));
        }
    }
}
