/*
 * Builds a flat snapshot of one car from an F12021TelemetryContainer. The car is the player, or
 * the spectated car when spectating. Whole packets are copied into fields, and that car's row is
 * picked out of each per-car array. The constructor reads .Value on the seven required packets, so
 * it throws unless the source has received each of them. The extra properties read the motion
 * packet's per-wheel arrays.
 */
using GameReaderCommon;
using GameTelemetering.GameLogic.F1.DicExtensions;
using GameTelemetering.GameLogic.F1.Model;
using System.Collections.Generic;

namespace GameTelemetering.GameLogic.F1.F12021.Packets
{
    public class F12021TelemetryContainerEx : CMPacket, CMPacketBase
    {
        public F12021TelemetryContainerEx() { }

        public F12021TelemetryContainerEx(F12021TelemetryContainer source)
        {
            PacketCarSetupData = source.PacketCarSetupData.Value;
            PacketMotionData = source.PacketMotionData.Value;
            PacketSessionData = source.PacketSessionData.Value;
            PacketParticipantsData = source.PacketParticipantsData.Value;
            PacketCarTelemetryData = source.PacketCarTelemetryData.Value;
            PacketCarStatusData = source.PacketCarStatusData.Value;
            PacketLapData = source.PacketLapData.Value;
            // The dictionary reference is shared with the source, so later history updates in the
            // container show up here too.
            PacketSessionHistoryData = source.PacketSessionHistoryData;

            byte carIdx = PacketCarSetupData.m_header.m_playerCarIndex;
            // When spectating, every Player* field below is filled for the spectated car instead
            // of the local player.
            if (PacketSessionData.m_isSpectating > 0)
            {
                carIdx = PacketSessionData.m_spectatorCarIndex;
            }

            // Lobby data is optional; without it, PacketLobbyInfoData and PlayerLobbyInfoData stay
            // default.
            if (source.PacketLobbyInfoData.HasValue)
            {
                PacketLobbyInfoData = source.PacketLobbyInfoData.Value;
                PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[carIdx];
            }

            if (source.PacketFinalClassificationData.HasValue)
            {
                PacketFinalClassificationData = source.PacketFinalClassificationData.Value;
            }

            PlayerCarSetup = PacketCarSetupData.m_carSetups[carIdx];
            PlayerLapData = PacketLapData.m_lapData[carIdx];
            PlayerParticipantData = PacketParticipantsData.m_participants[carIdx];
            PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[carIdx];
            PlayerCarStatusData = PacketCarStatusData.m_carStatusData[carIdx];
            PlayerMotionData = PacketMotionData.m_carMotionData[carIdx];

            // Damage is read without a HasValue check because the source field is not nullable.
            PacketCarDamageData = source.PacketCarDamageData;

            // Before any damage packet arrives, the array is null, so a CarDamageData is built
            // from a one-byte buffer instead of indexing.
            PlayerCarDamageData = PacketCarDamageData.m_carDamageData == null ?
                PacketUtilities.ConvertToPacket<CarDamageData>(new byte[1]) :
                PacketCarDamageData.m_carDamageData[carIdx];

            // Cars with no history entry get a default struct rather than an exception.
            PlayerLapHistoryData = PacketSessionHistoryData.GetValueOrDefault(carIdx, default(PacketSessionHistoryData));

        }


        public PacketSessionData PacketSessionData;

        [ExposeName("PlayerMotionData")]
        public PacketMotionData PacketMotionData;
        public CarDamageData PlayerCarDamageData;
        public PacketCarDamageData PacketCarDamageData;
        public PacketSessionHistoryData PlayerLapHistoryData;
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
        public CarMotionData PlayerMotionData;


        /// <summary>
        /// Get-only, so only this constructor sets it, and it stays default when no final
        /// classification was received.
        /// </summary>
        public PacketFinalClassificationData PacketFinalClassificationData { get; }




        /// <summary>
        /// Wheel arrays use the order rear-left, rear-right, front-left, front-right; these four
        /// read suspension velocity by that index.
        /// </summary>
        [DoNotExpose]
        public float sSuspensionVelocityRearLeft => PacketMotionData.m_suspensionVelocity[0];
        [DoNotExpose]
        public float sSuspensionVelocityRearRight => PacketMotionData.m_suspensionVelocity[1];
        [DoNotExpose]
        public float sSuspensionVelocityFrontLeft => PacketMotionData.m_suspensionVelocity[2];
        [DoNotExpose]
        public float sSuspensionVelocityFrontRight => PacketMotionData.m_suspensionVelocity[3];

        /// <summary>
        /// The same wheel order applies to wheel speed.
        /// </summary>
        [DoNotExpose]
        public float sWheelSpeedRearLeft => PacketMotionData.m_wheelSpeed[0];
        [DoNotExpose]
        public float sWheelSpeedRearRight => PacketMotionData.m_wheelSpeed[1];
        [DoNotExpose]
        public float sWheelSpeedFrontLeft => PacketMotionData.m_wheelSpeed[2];
        [DoNotExpose]
        public float sWheelSpeedFrontRight => PacketMotionData.m_wheelSpeed[3];


        [DoNotExpose]
        public PacketLapData PacketLapData;

        [DoNotExpose]
        public PacketLobbyInfoData PacketLobbyInfoData;

        public LapData PlayerLapData;

        [DoNotExpose]
        public PacketParticipantsData PacketParticipantsData;

        public ParticipantData PlayerParticipantData;



        public PacketCarTelemetryData PacketCarTelemetryData;

        public CarTelemetryData PlayerCarTelemetryData;


        [DoNotExpose]
        public PacketCarStatusData PacketCarStatusData;

        public CarStatusData PlayerCarStatusData;

        public LobbyInfoData PlayerLobbyInfoData;

        [DoNotExpose]
        public PacketCarSetupData PacketCarSetupData;

        public CarSetupData PlayerCarSetup;


        [DoNotExpose]
        public bool IsF1Gearing { get; set;  }

        /// <summary>
        /// These read the motion packet's local velocity components X, Y and Z.
        /// </summary>
        [DoNotExpose]
        public float cmWorldSpeedX => PacketMotionData.m_localVelocityX;
        [DoNotExpose]
        public float cmWorldSpeedY => PacketMotionData.m_localVelocityY;
        [DoNotExpose]
        public float cmWorldSpeedZ => PacketMotionData.m_localVelocityZ;

    }
}
