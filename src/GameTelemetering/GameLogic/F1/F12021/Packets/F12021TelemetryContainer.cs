/*
 * Holds the newest copy of each F1 2021 packet type with its arrival time, plus an event log and
 * per-car session history. IsComplete decides from those times whether the feed counts as live,
 * and that result latches once any check passes.
 */
using GameTelemetering.GameLogic.F1.F12019.Packets;
using System;
using System.Collections.Generic;


namespace GameTelemetering.GameLogic.F1.F12021.Packets
{
    public class F12021TelemetryContainer : ICMF1XXXTelemetryContainer
    {
        public List<EventData> EventHistory { get; } = new List<EventData>();

        /// <summary>
        /// Not nullable, so it holds a default struct with null arrays until a damage packet
        /// arrives.
        /// </summary>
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
        public PacketFinalClassificationData? PacketFinalClassificationData;


        /// <summary>
        /// Keyed by car index; each session-history packet replaces its car's entry.
        /// </summary>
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
        public DateTime PacketLobbyInfoDataReceived;
        public DateTime PacketFinalClassificationReceived;

        bool HasBeenValid;

        /// <summary>
        /// Returns 255 while no telemetry packet has been stored.
        /// </summary>
        public int SecondaryPlayerCarIndex
        {
            get
            {
                if (PacketCarTelemetryData.HasValue)
                {
                    return PacketCarTelemetryData.Value.m_header.m_secondaryPlayerCarIndex;
                }
                return 255;
            }
        }

        public bool IsComplete()
        {
            var limitDate = DateTime.Now.AddSeconds(-120);

            // Only these seven types must have arrived within the last 120 s; event, damage,
            // lobby, final-classification and history packets are not required.
            var hasBeenValid = PacketCarSetupDataReceived > limitDate
                && PacketMotionDataReceived > limitDate
                && PacketSessionDataReceived > limitDate
                && PacketLapDataReceived > limitDate
                && PacketParticipantsDataReceived > limitDate
                && PacketCarTelemetryDataReceived > limitDate
                && PacketCarStatusDataReceived > limitDate;

            // Latches: once all seven were fresh together, HasBeenValid stays true on this
            // instance.
            HasBeenValid |= hasBeenValid;

            // Reads as HasBeenValid && ((m_gamePaused > 0) | hasBeenValid). The result is true
            // when the data is fresh now, or was fresh before and the last session packet says
            // paused. For example, data that went stale while paused still returns true.
            return HasBeenValid && PacketSessionData.Value.m_gamePaused > 0 | hasBeenValid;
        }
    }
}
