/*
 * Declares plain, unmarshalled F1 records whose arrays are ordinary references with no fixed
 * length, unlike the packet structs with ByValArray sizes. Some records carry fields the packet
 * structs lack. Because these are structs holding arrays, copying one copies only the array
 * reference, so both copies share and change the same array.
 */
namespace GameTelemetering.GameLogic.F1.F12021
{
    /// <summary>
    /// 按字节解析的 F1 数据结构（F12022Telemetry 通过 using static 使用）
    /// </summary>
    public class F12021Telemetry
    {
        /// <summary>
        /// Carries ersFault, engineBlown and engineSeized, which the packed CarDamageData in the
        /// Packets namespace does not declare.
        /// </summary>
        public struct CarDamageData
        {
            /// <summary>
            /// Null until assigned; nothing here fixes the count at four.
            /// </summary>
            public float[] tyresWear;
            public byte[] tyresDamage;
            public byte[] brakesDamage;
            public byte frontLeftWingDamage;
            public byte frontRightWingDamage;
            public byte rearWingDamage;
            public byte floorDamage;
            public byte diffuserDamage;
            public byte sidepodDamage;
            public byte drsFault;
            public byte ersFault;
            public byte gearBoxDamage;
            public byte engineDamage;
            public byte engineMGUHWear;
            public byte engineESWear;
            public byte engineCEWear;
            public byte engineICEWear;
            public byte engineMGUKWear;
            public byte engineTCWear;
            public byte engineBlown;
            public byte engineSeized;
        }

        /// <summary>
        /// Has the same two fields as the packed MarshalZone, but with default packing it marshals
        /// as 8 bytes, not 5, so it cannot stand in for that struct.
        /// </summary>
        public struct MarshalZone
        {
            public float zoneStart;
            public sbyte zoneFlag;
        }

        /// <summary>
        /// Eight one-byte fields, so even default packing adds no padding.
        /// </summary>
        public struct WeatherForecastSample
        {
            public byte sessionType;
            public byte timeOffset;
            public byte weather;
            /// <summary>
            /// Signed byte temperatures cover -128 to 127, and the change fields are signed as
            /// well.
            /// </summary>
            public sbyte trackTemperature;
            public sbyte trackTemperatureChange;
            public sbyte airTemperature;
            public sbyte airTemperatureChange;
            public byte rainPercentage;
        }

        /// <summary>
        /// Holds every field of PacketSessionData except the header, plus gameMode, ruleSet,
        /// timeOfDay and sessionLength at the end, which the packet struct does not declare.
        /// </summary>
        public struct SessionData
        {
            public byte weather;
            public sbyte trackTemperature;
            public sbyte airTemperature;
            public byte totalLaps;
            public ushort trackLength;
            public byte sessionType;
            public sbyte trackId;
            public byte formula;
            public ushort sessionTimeLeft;
            public ushort sessionDuration;
            public byte pitSpeedLimit;
            public byte gamePaused;
            public byte isSpectating;
            public byte spectatorCarIndex;
            public byte sliProNativeSupport;
            /// <summary>
            /// Nothing binds this count to marshalZones.Length, or numWeatherForecastSamples to its
            /// array, so code reading the arrays must check both.
            /// </summary>
            public byte numMarshalZones;
            public MarshalZone[] marshalZones;
            public byte safetyCarStatus;
            public byte networkGame;
            public byte numWeatherForecastSamples;
            public WeatherForecastSample[] weatherForecastSamples;
            public byte forecastAccuracy;
            public byte aiDifficulty;
            public uint seasonLinkIdentifier;
            public uint weekendLinkIdentifier;
            public uint sessionLinkIdentifier;
            public byte pitStopWindowIdealLap;
            public byte pitStopWindowLatestLap;
            public byte pitStopRejoinPosition;
            public byte steeringAssist;
            public byte brakingAssist;
            public byte gearboxAssist;
            public byte pitAssist;
            public byte pitReleaseAssist;
            public byte ERSAssist;
            public byte DRSAssist;
            public byte dynamicRacingLine;
            public byte dynamicRacingLineType;
            public byte gameMode;
            public byte ruleSet;
            public uint timeOfDay;
            public byte sessionLength;
        }

        /// <summary>
        /// Same fields as the packed LapData; lapDistanceInMeters and totalDistanceInMeters sit
        /// where m_lapDistance and m_totalDistance do.
        /// </summary>
        public struct LapData
        {
            /// <summary>
            /// Lap times use uint milliseconds but sector times use ushort, so a sector value tops
            /// out at 65535 ms, about 65.5 s.
            /// </summary>
            public uint lastLapTimeInMS;
            public uint currentLapTimeInMS;
            public ushort sector1TimeInMS;
            public ushort sector2TimeInMS;
            public float lapDistanceInMeters;
            public float totalDistanceInMeters;
            public float safetyCarDelta;
            public byte carPosition;
            public byte currentLapNum;
            public byte pitStatus;
            public byte numPitStops;
            public byte sector;
            public byte currentLapInvalid;
            public byte penalties;
            public byte warnings;
            public byte numUnservedDriveThroughPens;
            public byte numUnservedStopGoPens;
            public byte gridPosition;
            public byte driverStatus;
            public byte resultStatus;
            public byte pitLaneTimerActive;
            /// <summary>
            /// The pit timers are ushort milliseconds too, capped at 65535.
            /// </summary>
            public ushort pitLaneTimeInLaneInMS;
            public ushort pitStopTimerInMS;
            public byte pitStopShouldServePen;
        }

        public struct LobbyInfoData
        {
            public byte aiControlled;
            public byte teamId;
            public byte nationality;
            /// <summary>
            /// A char array, while the packed version holds 48 raw bytes, so converting between
            /// them needs an explicit decoding step.
            /// </summary>
            public char[] name;
            public byte carNumber;
            public byte readyStatus;
        }

        /// <summary>
        /// Adds tyreStintsEndLaps, which the packed FinalClassificationData lacks, and names
        /// several counts differently, such as numberOFPitStops.
        /// </summary>
        public struct FinalClassificationData
        {
            public byte finishingPosition;
            public byte numberOfLapsCompleted;
            public byte gridPosition;
            public byte pointsScored;
            public byte numberOFPitStops;
            public byte resultStatus;
            public uint bestLapTimeInMS;
            /// <summary>
            /// A double, matching the packet's 8-byte m_totalRaceTime.
            /// </summary>
            public double totalRaceTime;
            public byte penaltiesTime;
            public byte numberOfPenalties;
            public byte numberOfTyreStints;
            public byte[] tyreStintsActual;
            public byte[] tyreStintsVisual;
            public byte[] tyreStintsEndLaps;
        }

        public struct LapHistoryData
        {
            public uint lapTimeInMS;
            public ushort sector1TimeInMS;
            public ushort sector2TimeInMS;
            public ushort sector3TimeInMS;
            /// <summary>
            /// A bit field in one byte; no constants for its bits are declared here.
            /// </summary>
            public byte lapValidBitFlags;
        }

        public struct TyreStintHistoryData
        {
            public byte endLap;
            public byte tyreActualCompound;
            public byte tyreVisualCompound;
        }

        /// <summary>
        /// The arrays are sized by whoever fills them; the packed form fixes them at 100 laps and 8
        /// stints.
        /// </summary>
        public struct SessionHistoryData
        {
            public byte carIdxl;
            public byte numLapsl;
            public byte numTyreStintsl;
            public byte bestLapTimeLapNuml;
            public byte bestSector1LapNuml;
            public byte bestSector2LapNuml;
            public byte bestSector3LapNuml;
            public LapHistoryData[] lapHistoryData;
            public TyreStintHistoryData[] tyreStintsHistoryData;
        }

        /// <summary>
        /// Like LobbyInfoData, name is a char array rather than the packet's 48-byte buffer.
        /// </summary>
        public struct ParticipantData
        {
            public byte aiControlled;
            public byte driverId;
            public byte networkId;
            public byte teamId;
            public byte myTeam;
            public byte raceNumber;
            public byte nationality;
            public char[] name;
            public byte yourTelemetry;
        }
    }
}
