/*
 * Holds the latest copy of each F1 2023 packet type with the time it was received, plus tyre-set
 * and session-history maps keyed by car index and a running event list. IsComplete judges
 * freshness from those timestamps. F12023TelemetryContainerEx's constructor then reads the packets
 * and copies the maps and list while locking on these same objects.
 */
using GameTelemetering.GameLogic.F1.F12019.Packets;
using System;
using System.Collections.Generic;

namespace GameTelemetering.GameLogic.F1.F12023.Packets
{
    public class F12023TelemetryContainer : ICMF1XXXTelemetryContainer
    {
        public int StartLights;
        public bool RedFlagShown;
        public bool? RaceControlDRSEnabled;

        /// <summary>
        /// Read from the car telemetry packet header; until a telemetry packet is stored, 255 is
        /// returned.
        /// </summary>
        public int SecondaryPlayerCarIndex
        {
            get
            {
                return (PacketCarTelemetryData != null) ? PacketCarTelemetryData.Value.m_header.m_secondaryPlayerCarIndex : (byte)255;
            }
        }

        public PacketCarDamageData PacketCarDamageData;
        public PacketCarSetupData? PacketCarSetupData;
        public PacketMotionData? PacketMotionData;
        public PacketSessionData? PacketSessionData;
        public PacketLapData? PacketLapData;
        public PacketEventData? PacketEventData;
        public PacketParticipantsData? PacketParticipantsData;
        public PacketCarTelemetryData? PacketCarTelemetryData;
        public PacketCarStatusData? PacketCarStatusData;
        public PacketLobbyInfoData? PacketLobbyInfoData;
        public PacketMotionExData? PacketMotionExData;
        /// <summary>
        /// The Ex constructor copies this map under a lock on this instance, so code filling it
        /// should lock the same object.
        /// </summary>
        public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();
        public DateTime PacketTyreSetsDataReceived;
        public DateTime PacketMotionExDataReceived;
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
        public DateTime PacketCarSetupDataReceived;
        public DateTime PacketMotionDataReceived;
        public DateTime PacketSessionDataReceived;
        public DateTime PacketLapDataReceived;
        public DateTime PacketEventDataReceived;
        public DateTime PacketParticipantsDataReceived;
        public DateTime PacketCarTelemetryDataReceived;
        public DateTime PacketCarStatusDataReceived;
        public DateTime PacketCarDamageDataReceived;
        public DateTime PacketSessionHistoryDataReceived;

        public List<EventData> EventHistory { get; } = new List<EventData>();

        bool HasBeenValid;
        public DateTime PacketLobbyInfoDataReceived;
        public PacketFinalClassificationData? PacketFinalClassificationData;
        public DateTime PacketFinalClassificationReceived;
        /// <summary>
        /// True when eight packet types all arrived within the last 120 seconds. HasBeenValid
        /// latches once that happens, so afterwards a paused session keeps reporting complete even
        /// as timestamps go stale. Event, lobby, damage, tyre-set, history and classification
        /// timestamps play no part.
        /// </summary>
        public bool IsComplete()
        {
            var limitDate = DateTime.Now.AddSeconds(-120);
            var ret = PacketCarSetupDataReceived > limitDate
                && PacketMotionDataReceived > limitDate
                && PacketSessionDataReceived > limitDate
                && PacketLapDataReceived > limitDate
                && PacketParticipantsDataReceived > limitDate
                && PacketCarTelemetryDataReceived > limitDate
                && PacketCarStatusDataReceived > limitDate
                && PacketMotionExDataReceived > limitDate
                ;
            HasBeenValid = ret || HasBeenValid;
            // Short-circuiting means PacketSessionData.Value is read only after HasBeenValid has
            // latched true.
            return (HasBeenValid && PacketSessionData.Value.m_gamePaused > 0) || ret;
        }
    }
}
