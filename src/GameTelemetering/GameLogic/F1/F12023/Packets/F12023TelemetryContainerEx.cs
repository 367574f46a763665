/*
 * Builds a serializable snapshot of an F1 2023 telemetry container centred on one car: the
 * player's, or the spectated car when spectating. The constructor copies whole packets, copies the
 * shared tyre-set, session-history and event collections under locks, then pulls that car's
 * entries from each per-car array into Player* fields. Read-only properties expose wheel and
 * velocity values from the extended motion packet. F23AbstractEventDataConverter restores event
 * history on JSON load by choosing each event's concrete type from its four-letter code.
 */
using GameReaderCommon;
using GameTelemetering.GameLogic.F1.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using WoteverCommon.Extensions;

namespace GameTelemetering.GameLogic.F1.F12023.Packets
{
    public class F12023TelemetryContainerEx : CMPacket, CMPacketBase
    {
        public PacketCarDamageData PacketCarDamageData;
        public PacketMotionExData PacketMotionExData;
        public PacketTyreSetsData PlayerTyreSetData;
        public TyreSetData PlayerFittedTyreSetData;
        public Dictionary<int, PacketTyreSetsData> PacketTyreSetsData = new Dictionary<int, PacketTyreSetsData>();
        public PacketSessionData PacketSessionData;
        [DoNotExpose]
        public PacketMotionData PacketMotionData;
        public CarDamageData PlayerCarDamageData;
        public Dictionary<int, PacketSessionHistoryData> PacketSessionHistoryData = new Dictionary<int, PacketSessionHistoryData>();
        public PacketSessionHistoryData PlayerLapHistoryData;
        public CarMotionData PlayerMotionData;
        [DoNotExpose]
        public PacketLapData PacketLapData;
        [DoNotExpose]
        public PacketLobbyInfoData PacketLobbyInfoData;
        public PacketFinalClassificationData PacketFinalClassificationData;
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
        /// <summary>
        /// Json.NET passes each list item through F23AbstractEventDataConverter, so items come back
        /// as their concrete EventData types.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(F23AbstractEventDataConverter))]
        [DoNotExpose]
        public List<EventData> EventHistory;
        public F12023TelemetryContainerEx() { }

        public bool? RaceControlDRSEnabled;
        public bool RedFlagShown;
        public int StartLights;

        /// <summary>
        /// Precondition: the car setup, motion, session, participants, car telemetry, car status,
        /// lap and extended motion packets must be present, since .Value on an empty nullable
        /// throws InvalidOperationException. Lobby and final-classification packets are optional.
        /// </summary>
        public F12023TelemetryContainerEx(F12023TelemetryContainer source)
        {
            PacketCarSetupData = source.PacketCarSetupData.Value;
            PacketMotionData = source.PacketMotionData.Value;
            PacketSessionData = source.PacketSessionData.Value;
            PacketParticipantsData = source.PacketParticipantsData.Value;
            PacketCarTelemetryData = source.PacketCarTelemetryData.Value;
            PacketCarStatusData = source.PacketCarStatusData.Value;
            PacketLapData = source.PacketLapData.Value;
            // Copying into a new dictionary while holding the source's lock means the snapshot
            // never shares a collection that is still being filled.
            lock (source.PacketSessionHistoryData)
            {
                PacketSessionHistoryData = source.PacketSessionHistoryData.ToDictionary(i => i.Key, i => i.Value);
            }
            PacketMotionExData = source.PacketMotionExData.Value;
            // Starts at the player index from the car setup header and switches to the spectator
            // index when m_isSpectating is non-zero; every Player* lookup below uses this one
            // index.
            var idx = PacketCarSetupData.m_header.m_playerCarIndex;
            if (PacketSessionData.m_isSpectating > 0)
            {
                idx = PacketSessionData.m_spectatorCarIndex;
            }
            if (source.PacketLobbyInfoData != null)
            {
                PacketLobbyInfoData = source.PacketLobbyInfoData.Value;
                PlayerLobbyInfoData = PacketLobbyInfoData.m_lobbyPlayers[idx];
            }
            if (source.PacketFinalClassificationData != null)
            {
                PacketFinalClassificationData = source.PacketFinalClassificationData.Value;
            }
            PlayerCarSetup = PacketCarSetupData.m_carSetups[idx];
            PlayerLapData = PacketLapData.m_lapData[idx];
            PlayerParticipantData = PacketParticipantsData.m_participants[idx];
            PlayerCarTelemetryData = PacketCarTelemetryData.m_carTelemetryData[idx];
            PlayerCarStatusData = PacketCarStatusData.m_carStatusData[idx];
            PlayerMotionData = PacketMotionData.m_carMotionData[idx];

            PacketCarDamageData = source.PacketCarDamageData;
            // With no damage array, a substitute is built by PacketUtilities.ConvertToPacket from
            // a one-byte array, so the field is still filled.
            PlayerCarDamageData = PacketCarDamageData.m_carDamageData == null ? PacketUtilities.ConvertToPacket<CarDamageData>(new byte[1]) : PacketCarDamageData.m_carDamageData[idx];

            lock (source.PacketTyreSetsData)
            {
                PacketTyreSetsData = source.PacketTyreSetsData.ToDictionary(i => i.Key, i => i.Value);
            }
            lock (source.EventHistory)
            {
                EventHistory = source.EventHistory.ToList();
            }
            // When idx has no entry, GetValueOrDefault returns the type's default instead of
            // throwing.
            PlayerTyreSetData = PacketTyreSetsData.GetValueOrDefault((int)idx);
            // m_fittedIdx picks the fitted set, looked up only when the tyre-set array exists.
            if (PlayerTyreSetData.m_tyreSetData != null)
            {
                PlayerFittedTyreSetData = PlayerTyreSetData.m_tyreSetData[PlayerTyreSetData.m_fittedIdx];
            }
            PlayerLapHistoryData = PacketSessionHistoryData.GetValueOrDefault((int)idx);
            RaceControlDRSEnabled = source.RaceControlDRSEnabled;
            RedFlagShown = source.RedFlagShown;
            StartLights = source.StartLights;
        }


        /// <summary>
        /// Wheel arrays are read as rear-left, rear-right, front-left, front-right (indices 0 to
        /// 3); each property reads the packet on every access.
        /// </summary>
        [DoNotExpose]
        public float sSuspensionVelocityRearLeft { get { return PacketMotionExData.m_suspensionVelocity[0]; } }
        [DoNotExpose]
        public float sSuspensionVelocityRearRight { get { return PacketMotionExData.m_suspensionVelocity[1]; } }
        [DoNotExpose]
        public float sSuspensionVelocityFrontLeft { get { return PacketMotionExData.m_suspensionVelocity[2]; } }
        [DoNotExpose]
        public float sSuspensionVelocityFrontRight { get { return PacketMotionExData.m_suspensionVelocity[3]; } }
        [DoNotExpose]
        public float sWheelSpeedRearLeft { get { return PacketMotionExData.m_wheelSpeed[0]; } }
        [DoNotExpose]
        public float sWheelSpeedRearRight { get { return PacketMotionExData.m_wheelSpeed[1]; } }
        [DoNotExpose]
        public float sWheelSpeedFrontLeft { get { return PacketMotionExData.m_wheelSpeed[2]; } }
        [DoNotExpose]
        public float sWheelSpeedFrontRight { get { return PacketMotionExData.m_wheelSpeed[3]; } }
        /// <summary>
        /// The cmWorldSpeed properties return the packet's local velocity X, Y and Z one for one.
        /// </summary>
        [DoNotExpose]
        public float cmWorldSpeedX { get { return PacketMotionExData.m_localVelocityX; } }
        [DoNotExpose]
        public float cmWorldSpeedY { get { return PacketMotionExData.m_localVelocityY; } }
        [DoNotExpose]
        public float cmWorldSpeedZ { get { return PacketMotionExData.m_localVelocityZ; } }
        [DoNotExpose]
        public bool IsF1Gearing { get; set; } = false;
    }
    public class F23AbstractEventDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(EventData);
        }

        /// <summary>
        /// Loads a JObject so m_eventStringCode can be read before the type is chosen. Missing,
        /// non-four-character or unlisted codes keep the header-only EventData&lt;PacketHeader&gt;.
        /// Example: "SPTP" has 'P' at index 1, matches, and becomes EventData&lt;EventSpeedTrap,
        /// PacketHeader&gt;; "SPTX" reaches the same case, matches nothing and stays header-only.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);
            var stringCode = jsonObject["m_eventStringCode"]?.Value<string>();
            var packetType = typeof(EventData<PacketHeader>);
            if (stringCode != null && stringCode.Length == 4)
            {
                // Switching on the second character narrows each code to one case before the full
                // compare; the three codes with 'T' second share a case.
                switch (stringCode[1])
                {
                    case 'C':
                        if(stringCode== "RCWN")
                        {
                            packetType = typeof(EventData<EventRaceWinner, PacketHeader>);
                        }
                        break;
                    case 'E':
                        if (stringCode == "PENA")
                        {
                            packetType = typeof(EventData<EventPenalty, PacketHeader>);
                        }
                        break;
                    case 'M':
                        if (stringCode == "TMPT")
                        {
                            packetType = typeof(EventData<EventTeamMateInPits, PacketHeader>);
                        }
                        break;
                    case 'P':
                        if (stringCode == "SPTP")
                        {
                            packetType = typeof(EventData<EventSpeedTrap, PacketHeader>);
                        }
                        break;
                    case 'T':
                        if (stringCode == "FTLP")
                        {
                            packetType = typeof(EventData<EventFastestLap, PacketHeader>);
                        }
                        else if (stringCode == "RTMT")
                        {
                            packetType = typeof(EventData<EventRetirement, PacketHeader>);
                        }
                        else if (stringCode == "STLG")
                        {
                            packetType = typeof(EventData<EventStartLIghts, PacketHeader>);
                        }
                        break;
                    case 'U':
                        if (stringCode == "BUTN")
                        {
                            packetType = typeof(EventData<EventButtons, PacketHeader>);
                        }
                        break;
                    case 'V':
                        if (stringCode == "OVTK")
                        {
                            packetType = typeof(EventData<EventOvertake, PacketHeader>);
                        }
                        break;
                }
            }
            // Activator.CreateInstance needs a parameterless constructor; Populate reads from a
            // new reader over the loaded JObject, since the original reader has already moved past
            // it.
            var item = Activator.CreateInstance(packetType);
            serializer.Populate(jsonObject.CreateReader(), item);
            return item;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Json.NET skips this converter for writing because CanWrite is false; a direct call
        /// throws NotSupportedException.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
