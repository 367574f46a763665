/*
 * Drives the F1 23 UDP reader end to end, then checks its snapshot container and its packet
 * layouts. Packet23 and Event23 build zero-filled datagrams, and Put from F1Tests writes typed
 * fields into them at byte offsets. The first test sends these datagrams to the F1 port, then
 * waits on the dashboard records and the reader's LatestData. The snapshot test builds a telemetry
 * container by hand, wraps it, and round-trips the wrapped result through JSON. The size test pins
 * each packet struct's marshalled size.
 */
using GameReaderCommon;
using GameTelemetering.Config;
using GameTelemetering.GameLogic.F1;
using GameTelemetering.GameLogic.F12023;
using GameTelemetering.GameLogic.F1.F12023.Packets;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using static GameTelemetering.Tests.F1Tests;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class F123Tests : GameHarness
    {
        /// <summary>An F1 23 packet (29-byte header) with the player car at index 1.</summary>
        private static byte[] Packet23(int id, int size, int format = 2023)
        {
            // The format goes in the first two bytes and the packet id at byte 6; every other byte
            // stays zero unless a later Put overwrites it.
            var bytes = new byte[size];
            BitConverter.GetBytes((ushort)format).CopyTo(bytes, 0);
            bytes[6] = (byte)id;
            // Byte 27 names car 1 as the player, which is why car data is written one car block
            // past the 29-byte header: 60 bytes for telemetry, 55 for status, 50 for lap, 49 for
            // setup.
            bytes[27] = 1;
            return bytes;
        }

        /// <summary>
        /// Event packets are 45 bytes, with the four ASCII code letters at 29 and the details at
        /// 33; a lone zero byte is written when no details are given.
        /// </summary>
        private static byte[] Event23(string code, params object[] details) => Put(Put(Packet23(3, 45), 29, code.Select(c => (object)(byte)c).ToArray()), 33, details.Length == 0 ? new object[] { 0 } : details);

        [Fact]
        public void F123StoresPacketsHandlesEventsAndPublishes()
        {
            var reader = new F12023Packet(helper);
            // The reader is bound before anything is sent; CloseUdp in finally releases the port
            // even when an assertion fails, so later tests can listen on it.
            reader.OpenUdp();
            try
            {
                // F1 23 datagrams go to the same port constant that the 2022 reader uses.
                void Send23(byte[] packet) => Send(PublicStaticModel.PublicPortNumberF12022, packet);
                // A telemetry packet stamped with format 2022 must be dropped: after the pause,
                // LatestData still holds no telemetry.
                Send23(Put(Packet23(6, 1352, 2022), 29 + 60, (ushort)150));
                Thread.Sleep(200);
                Assert.Null(reader.LatestData.PacketCarTelemetryData);

                // Car 1's telemetry is 200 km/h, 0.8 throttle, gear 5 and 11000 rpm; from +30 come
                // two groups of four temperature bytes, a ushort and four pressures, all in RL,
                // RR, FL, FR order, so front left is 82 and 23.
                Send23(Put(Put(Packet23(6, 1352), 29 + 60, (ushort)200, 0.8f, 0f, 0f, 0, 5, (ushort)11000), 29 + 60 + 30, 80, 81, 82, 83, 90, 91, 92, 93, (ushort)100, 21f, 22f, 23f, 24f));
                // 2 MJ in the store, 3 MJ deployed this lap
                Send23(Put(Put(Put(Packet23(7, 1239), 29 + 55, 2, 1, 1, 56, 0, 30f, 110f, 15f, (ushort)12000), 29 + 55 + 37, 2000000f), 29 + 55 + 50, 3000000f));
                // The last lap is 83456 ms, shown as 01:23:456, and the current lap is 100000 ms;
                // the ushort 14 bytes after them surfaces as LapSpeedDifference "1234".
                Send23(Put(Put(Packet23(2, 1131), 29 + 50, 83456u, 100000u), 29 + 50 + 14, (ushort)1234));
                // Byte 27 of car 1's 49-byte setup block becomes frontBrakeBias 57.
                Send23(Put(Packet23(5, 1107), 29 + 49 + 27, 57));
                // Tyre sets and session history are stored per car, keyed by the index in the
                // first payload byte: 1 and 4 here, as the key assertions below check.
                Send23(Put(Packet23(12, 231), 29, 1));
                Send23(Put(Packet23(11, 1460), 29, 4));
                // Waits for a record carrying both the lap value and the setup value, then checks
                // the rest of that record.
                var dash = WaitDashboard(d => d.LapSpeedDifference == "1234" && d.frontBrakeBias == 57);
                Assert.Equal(new[] { "200", "5", "11000", "01:23:456", "1.58", "1", "12000" }, new[] { dash.Speed, dash.Gear, dash.RPM, dash.LastLapTime, dash.LeftFontTirePressure, dash.TC1, dash.MaxRPM });
                // The tyre centres are the FL and FR temperature bytes 82 and 83, and 15 is the
                // fuel-in-laps float from the status packet.
                Assert.Equal((82f, 83f, 15f, 0.5f), (dash.LeftFontTyre.Center, dash.RightFontTyre.Center, dash.fuelRemainingLaps, dash.ERSStoreEnergyPercent));
                Assert.Equal(new[] { 1 }, reader.LatestData.PacketTyreSetsData.Keys);
                Assert.Equal(new[] { 4 }, reader.LatestData.PacketSessionHistoryData.Keys);

                // Four events are sent, but only three history entries are expected, with the
                // overtake third.
                Send23(Event23("RDFL"));
                Send23(Event23("DRSE"));
                Send23(Event23("BUTN", 5u));
                Send23(Event23("OVTK", 3, 4));
                HidFolder.WaitFor(() => reader.LatestData.EventHistory.Count == 3);
                // The red-flag and DRS events also set flags on LatestData, besides adding history
                // entries.
                Assert.True(reader.LatestData.RedFlagShown && reader.LatestData.RaceControlDRSEnabled == true);
                Assert.Equal(4, ((EventData<EventOvertake, PacketHeader>)reader.LatestData.EventHistory[2]).Data.beingOvertakenVehicleIdx);
                // Start lights carry a light count of 3, and the assertion after them shows they
                // also clear the red flag.
                Send23(Event23("STLG", 3));
                HidFolder.WaitFor(() => reader.LatestData.StartLights == 3);
                Assert.False(reader.LatestData.RedFlagShown);

                // A session start empties the event history and drops the stored telemetry.
                Send23(Event23("SSTA"));
                HidFolder.WaitFor(() => reader.LatestData.EventHistory.Count == 0 && reader.LatestData.PacketCarTelemetryData == null);
            }
            finally
            {
                reader.CloseUdp();
            }
        }

        [Fact]
        public void F123SnapshotFollowsTheSpectatedCarAndEventsRestoreTheirType()
        {
            // Only car 4 gets speed 310, and the session bytes 1 and 4 at 29 + 15 make the
            // snapshot follow car 4 instead of player car 1.
            var container = new F12023TelemetryContainer
            {
                PacketCarTelemetryData = PacketUtilities.ConvertToPacket<PacketCarTelemetryData>(Put(Packet23(6, 1352), 29 + 4 * 60, (ushort)310)),
                PacketCarStatusData = PacketUtilities.ConvertToPacket<PacketCarStatusData>(Packet23(7, 1239)),
                PacketLapData = PacketUtilities.ConvertToPacket<PacketLapData>(Packet23(2, 1131)),
                PacketMotionData = PacketUtilities.ConvertToPacket<PacketMotionData>(Packet23(0, 1349)),
                PacketMotionExData = PacketUtilities.ConvertToPacket<PacketMotionExData>(Packet23(13, 217)),
                PacketCarSetupData = PacketUtilities.ConvertToPacket<PacketCarSetupData>(Packet23(5, 1107)),
                PacketParticipantsData = PacketUtilities.ConvertToPacket<PacketParticipantsData>(Packet23(4, 1306)),
                PacketSessionData = PacketUtilities.ConvertToPacket<PacketSessionData>(Put(Packet23(1, 644), 29 + 15, 1, 4)),
            };
            // These are car 4's tyre sets. The last byte, 1, picks the second set as fitted; that
            // set's 10-byte entry starts at 30 + 10, and its third byte, 55, is read back as
            // m_wear.
            container.PacketTyreSetsData[4] = PacketUtilities.ConvertToPacket<PacketTyreSetsData>(Put(Put(Put(Packet23(12, 231), 29, 4), 30 + 10, 16, 16, 55), 230, 1));
            container.EventHistory.Add(new EventData<EventFastestLap, PacketHeader> { m_eventStringCode = "FTLP", Data = new EventFastestLap { vehicleIdx = 7, lapTime = 81.5f } });
            // A plain event with no details checks that its exact type survives the round trip.
            container.EventHistory.Add(new EventData<PacketHeader> { m_eventStringCode = "CHQF" });

            var snapshot = new F12023TelemetryContainerEx(container);
            Assert.Equal((310, 55), (snapshot.PlayerCarTelemetryData.m_speed, snapshot.PlayerFittedTyreSetData.m_wear));
            // No session history was stored, so the lap history array stays null.
            Assert.Null(snapshot.PlayerLapHistoryData.m_lapHistoryData);

            // The JSON round trip must rebuild each event as its concrete generic type, or the
            // casts below would fail.
            var restored = JsonConvert.DeserializeObject<F12023TelemetryContainerEx>(JsonConvert.SerializeObject(snapshot));
            Assert.Equal(81.5f, ((EventData<EventFastestLap, PacketHeader>)restored.EventHistory[0]).Data.lapTime);
            Assert.Equal(typeof(EventData<PacketHeader>), restored.EventHistory[1].GetType());
        }

        [Fact]
        public void F123PacketsHaveThePublishedSizes()
        {
            // Marshal.SizeOf of each struct must equal the size of the packet the game sends;
            // PacketHeader is the 29-byte header used above.
            Assert.Equal(new[] { 29, 1349, 644, 1131, 45, 1306, 1107, 1352, 1239, 1020, 1218, 953, 1460, 231, 217 }, new[]
            {
                typeof(PacketHeader), typeof(PacketMotionData), typeof(PacketSessionData), typeof(PacketLapData), typeof(PacketEventData),
                typeof(PacketParticipantsData), typeof(PacketCarSetupData), typeof(PacketCarTelemetryData), typeof(PacketCarStatusData),
                typeof(PacketFinalClassificationData), typeof(PacketLobbyInfoData), typeof(PacketCarDamageData), typeof(PacketSessionHistoryData),
                typeof(PacketTyreSetsData), typeof(PacketMotionExData),
            }.Select(Marshal.SizeOf));
        }
    }
}
