/*
 * Describes the F1 23 UDP telemetry format as C# types. PacketType lists packet ids 0 to 13,
 * Consts names the four wheel slots, and one sequential, Pack = 1 struct per packet type mirrors
 * the byte layout so a received buffer can be marshalled straight into it. Every packet struct
 * opens with the 29-byte PacketHeader and then holds its payload, usually a fixed 22-entry per-car
 * array. Each struct's size comes only from field order, field types and the SizeConst of its
 * ByValArray fields, so any change to these shifts every later field.
 */
using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.F1.F12023.Packets
{
    /// <summary>
    /// F1 23 UDP 数据包（官方 2023 格式，Pack 1，小端）
    /// </summary>
    public enum PacketType
    {
        /// <summary>
        /// Each value must equal the m_packetId byte in PacketHeader, so renumbering breaks
        /// matching. m_packetId is a byte, so comparing it with these int-backed members needs a
        /// cast, e.g. (PacketType)header.m_packetId == PacketType.LapData for id 2.
        /// </summary>
        Motion = 0,
        Session = 1,
        LapData = 2,
        Event = 3,
        Participants = 4,
        CarSetups = 5,
        CarTelemetry = 6,
        CarStatus = 7,
        FinalClassification = 8,
        LobbyInfo = 9,
        CarDamage = 10,
        SessionHistory = 11,
        TyreSets = 12,
        MotionEx = 13,
    }

    /// <summary>
    /// 四轮数组的下标：后左、后右、前左、前右
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Rear wheels take the lower indices, so m_tyresPressure[WHEEL_FRONT_LEFT] reads slot 2,
        /// and slot 0 of any four-element per-wheel array is the rear-left wheel.
        /// </summary>
        public const int WHEEL_REAR_LEFT = 0;
        public const int WHEEL_REAR_RIGHT = 1;
        public const int WHEEL_FRONT_LEFT = 2;
        public const int WHEEL_FRONT_RIGHT = 3;
    }

    /// <summary>
    /// Fields total 29 bytes: 2 + five single bytes + 8 + 4 + 4 + 4 + two single bytes. Against the
    /// 24-byte 2022 header, m_gameYear and m_overallFrameIdentifier add 1 + 4 bytes, which moves
    /// m_packetId from offset 5 to 6 and m_playerCarIndex from 22 to 27.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        public ushort m_packetFormat;
        public byte m_gameYear;
        public byte m_gameMajorVersion;
        public byte m_gameMinorVersion;
        public byte m_packetVersion;
        public byte m_packetId;
        public ulong m_sessionUID;
        public float m_sessionTime;
        public uint m_frameIdentifier;
        public uint m_overallFrameIdentifier;
        public byte m_playerCarIndex;
        public byte m_secondaryPlayerCarIndex;
    }

    /// <summary>
    /// Each entry is 60 bytes: six floats (24), six shorts (12) and six more floats (24). The
    /// forward and right direction components are signed 16-bit integers, not floats.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionData
    {
        public float m_worldPositionX;
        public float m_worldPositionY;
        public float m_worldPositionZ;
        public float m_worldVelocityX;
        public float m_worldVelocityY;
        public float m_worldVelocityZ;
        public short m_worldForwardDirX;
        public short m_worldForwardDirY;
        public short m_worldForwardDirZ;
        public short m_worldRightDirX;
        public short m_worldRightDirY;
        public short m_worldRightDirZ;
        public float m_gForceLateral;
        public float m_gForceLongitudinal;
        public float m_gForceVertical;
        public float m_yaw;
        public float m_pitch;
        public float m_roll;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketMotionData
    {
        public PacketHeader m_header;
        /// <summary>
        /// Always 22 slots, whatever the number of cars. With 60-byte entries the packet is 29 + 22
        /// × 60 = 1,349 bytes. Marshalling fills a ByValArray with exactly SizeConst elements,
        /// while a struct made with new or default leaves it null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public CarMotionData[] m_carMotionData;
    }

    /// <summary>
    /// 5 bytes per zone (float + sbyte); m_zoneFlag is signed, so negative values are
    /// representable.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarshalZone
    {
        public float m_zoneStart;
        public sbyte m_zoneFlag;
    }

    /// <summary>
    /// Eight single-byte fields, 8 bytes per sample. The temperatures and their changes are sbyte
    /// and can go negative, while m_rainPercentage is unsigned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WeatherForecastSample
    {
        public byte m_sessionType;
        public byte m_timeOffset;
        public byte m_weather;
        public sbyte m_trackTemperature;
        public sbyte m_trackTemperatureChange;
        public sbyte m_airTemperature;
        public sbyte m_airTemperatureChange;
        public byte m_rainPercentage;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionData
    {
        public PacketHeader m_header;
        public byte m_weather;
        public sbyte m_trackTemperature;
        public sbyte m_airTemperature;
        public byte m_totalLaps;
        public ushort m_trackLength;
        public byte m_sessionType;
        /// <summary>
        /// Signed, unlike most id fields here, so a negative track id can be represented.
        /// </summary>
        public sbyte m_trackId;
        public byte m_formula;
        public ushort m_sessionTimeLeft;
        public ushort m_sessionDuration;
        public byte m_pitSpeedLimit;
        public byte m_gamePaused;
        public byte m_isSpectating;
        public byte m_spectatorCarIndex;
        public byte m_sliProNativeSupport;
        public byte m_numMarshalZones;
        /// <summary>
        /// Always 21 entries (21 × 5 = 105 bytes), however large m_numMarshalZones is; the array
        /// length does not follow the count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)] public MarshalZone[] m_marshalZones;
        public byte m_safetyCarStatus;
        public byte m_networkGame;
        public byte m_numWeatherForecastSamples;
        /// <summary>
        /// Fixed at 56 samples (56 × 8 = 448 bytes), independent of m_numWeatherForecastSamples, so
        /// iterating to Length also visits slots beyond that count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)] public WeatherForecastSample[] m_weatherForecastSamples;
        public byte m_forecastAccuracy;
        public byte m_aiDifficulty;
        public uint m_seasonLinkIdentifier;
        public uint m_weekendLinkIdentifier;
        public uint m_sessionLinkIdentifier;
        public byte m_pitStopWindowIdealLap;
        public byte m_pitStopWindowLatestLap;
        public byte m_pitStopRejoinPosition;
        public byte m_steeringAssist;
        public byte m_brakingAssist;
        public byte m_gearboxAssist;
        public byte m_pitAssist;
        public byte m_pitReleaseAssist;
        public byte m_ERSAssist;
        public byte m_DRSAssist;
        public byte m_dynamicRacingLine;
        public byte m_dynamicRacingLineType;
        public byte m_gameMode;
        public byte m_ruleSet;
        public uint m_timeOfDay;
        public byte m_sessionLength;
        public byte m_speedUnitsLeadPlayer;
        public byte m_temperatureUnitsLeadPlayer;
        public byte m_speedUnitsSecondaryPlayer;
        public byte m_temperatureUnitsSecondaryPlayer;
        public byte m_numSafetyCarPeriods;
        public byte m_numVirtualSafetyCarPeriods;
        public byte m_numRedFlagPeriods;
    }

    /// <summary>
    /// 50 bytes per car: eleven leading fields take 30 bytes, fifteen single bytes follow, then two
    /// ushort pit timers and one byte. Each sector time uses a ushort millisecond field, capped at
    /// 65,535, plus a separate minutes byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData
    {
        public uint m_lastLapTimeInMS;
        public uint m_currentLapTimeInMS;
        public ushort m_sector1TimeInMS;
        public byte m_sector1TimeMinutes;
        public ushort m_sector2TimeInMS;
        public byte m_sector2TimeMinutes;
        public ushort m_deltaToCarInFrontInMS;
        public ushort m_deltaToRaceLeaderInMS;
        public float m_lapDistance;
        public float m_totalDistance;
        public float m_safetyCarDelta;
        public byte m_carPosition;
        public byte m_currentLapNum;
        public byte m_pitStatus;
        public byte m_numPitStops;
        public byte m_sector;
        public byte m_currentLapInvalid;
        public byte m_penalties;
        public byte m_totalWarnings;
        public byte m_cornerCuttingWarnings;
        public byte m_numUnservedDriveThroughPens;
        public byte m_numUnservedStopGoPens;
        public byte m_gridPosition;
        public byte m_driverStatus;
        public byte m_resultStatus;
        public byte m_pitLaneTimerActive;
        public ushort m_pitLaneTimeInLaneInMS;
        public ushort m_pitStopTimerInMS;
        public byte m_pitStopShouldServePen;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLapData
    {
        public PacketHeader m_header;
        /// <summary>
        /// 22 entries × 50 bytes plus the two trailing index bytes give 29 + 1,100 + 2 = 1,131
        /// bytes for the packet.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public LapData[] m_lapData;
        public byte m_timeTrialPBCarIdx;
        public byte m_timeTrialRivalCarIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketEventData
    {
        public PacketHeader m_header;
        /// <summary>
        /// Four raw bytes, not a string, so matching an event code means comparing or decoding
        /// these bytes in the caller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_eventStringCode;
        /// <summary>
        /// 事件详情（联合体，按事件代码解析为下面的 Event 结构）
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public byte[] m_eventDetails;
    }

    /// <summary>
    /// Pack = 1 keeps lapTime right after vehicleIdx at offset 1, making the struct 5 bytes. With
    /// default alignment the float would move to offset 4 and the size to 8, misreading the detail
    /// bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventFastestLap
    {
        public byte vehicleIdx;
        public float lapTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventRetirement
    {
        public byte vehicleIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventTeamMateInPits
    {
        public byte vehicleIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventRaceWinner
    {
        public byte vehicleIdx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventPenalty
    {
        public byte penaltyType;
        public byte infringementType;
        public byte vehicleIdx;
        public byte otherVehicleIdx;
        public byte time;
        public byte lapNum;
        public byte placesGained;
    }

    /// <summary>
    /// With Pack = 1, speed sits at offset 1 and fastestSpeedInSession at offset 8, filling all 12
    /// detail bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventSpeedTrap
    {
        public byte vehicleIdx;
        public float speed;
        public byte isOverallFastestInSession;
        public byte isDriverFastestInSession;
        public byte fastestVehicleIdxInSession;
        public float fastestSpeedInSession;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventStartLIghts
    {
        public byte numLights;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventOvertake
    {
        public byte overtakingVehicleIdx;
        public byte beingOvertakenVehicleIdx;
    }

    /// <summary>
    /// buttonStatus spans the first 4 detail bytes as one uint. Marshalling reads it in machine
    /// byte order, which matches the little-endian wire order only on a little-endian machine.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventButtons
    {
        public uint buttonStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantData
    {
        public byte m_aiControlled;
        public byte m_driverId;
        public byte m_networkId;
        public byte m_teamId;
        public byte m_myTeam;
        public byte m_raceNumber;
        public byte m_nationality;
        /// <summary>
        /// 48 raw bytes rather than a string, so turning them into a name is left to whoever reads
        /// the struct. The fixed length makes each ParticipantData 58 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public byte[] m_name;
        public byte m_yourTelemetry;
        public byte m_showOnlineNames;
        public byte m_platform;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketParticipantsData
    {
        public PacketHeader m_header;
        public byte m_numActiveCars;
        /// <summary>
        /// Fixed at 22 entries even when m_numActiveCars is smaller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public ParticipantData[] m_participants;
    }

    /// <summary>
    /// 49 bytes, with byte and float groups alternating. Pack = 1 keeps m_fuelLoad directly after
    /// the one-byte m_ballast instead of aligning it to 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetupData
    {
        public byte m_frontWing;
        public byte m_rearWing;
        public byte m_onThrottle;
        public byte m_offThrottle;
        public float m_frontCamber;
        public float m_rearCamber;
        public float m_frontToe;
        public float m_rearToe;
        public byte m_frontSuspension;
        public byte m_rearSuspension;
        public byte m_frontAntiRollBar;
        public byte m_rearAntiRollBar;
        public byte m_frontSuspensionHeight;
        public byte m_rearSuspensionHeight;
        public byte m_brakePressure;
        public byte m_brakeBias;
        public float m_rearLeftTyrePressure;
        public float m_rearRightTyrePressure;
        public float m_frontLeftTyrePressure;
        public float m_frontRightTyrePressure;
        public byte m_ballast;
        public float m_fuelLoad;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarSetupData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public CarSetupData[] m_carSetups;
    }

    /// <summary>
    /// 60 bytes per car. m_gear is sbyte, so unlike the other single-byte fields it can hold values
    /// below zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryData
    {
        public ushort m_speed;
        public float m_throttle;
        public float m_steer;
        public float m_brake;
        public byte m_clutch;
        public sbyte m_gear;
        public ushort m_engineRPM;
        public byte m_drs;
        public byte m_revLightsPercent;
        public ushort m_revLightsBitValue;
        /// <summary>
        /// Brake temperatures are four ushorts (8 bytes), while the two tyre temperature arrays use
        /// single bytes and cap at 255.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public ushort[] m_brakesTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresSurfaceTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresInnerTemperature;
        public ushort m_engineTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_tyresPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_surfaceType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarTelemetryData
    {
        public PacketHeader m_header;
        /// <summary>
        /// 22 × 60 bytes, followed by three single-byte fields, for 1,352 bytes in all.
        /// m_suggestedGear is signed like m_gear.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public CarTelemetryData[] m_carTelemetryData;
        public byte m_mfdPanelIndex;
        public byte m_mfdPanelIndexSecondaryPlayer;
        public sbyte m_suggestedGear;
    }

    /// <summary>
    /// 55 bytes per car; m_vehicleFiaFlags is the one signed byte, and floats follow single bytes
    /// unaligned because of Pack = 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusData
    {
        public byte m_tractionControl;
        public byte m_antiLockBrakes;
        public byte m_fuelMix;
        public byte m_frontBrakeBias;
        public byte m_pitLimiterStatus;
        public float m_fuelInTank;
        public float m_fuelCapacity;
        public float m_fuelRemainingLaps;
        public ushort m_maxRPM;
        public ushort m_idleRPM;
        public byte m_maxGears;
        public byte m_drsAllowed;
        public ushort m_drsActivationDistance;
        public byte m_actualTyreCompound;
        public byte m_visualTyreCompound;
        public byte m_tyresAgeLaps;
        public sbyte m_vehicleFiaFlags;
        public float m_enginePowerICE;
        public float m_enginePowerMGUK;
        public float m_ersStoreEnergy;
        public byte m_ersDeployMode;
        public float m_ersHarvestedThisLapMGUK;
        public float m_ersHarvestedThisLapMGUH;
        public float m_ersDeployedThisLap;
        public byte m_networkPaused;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarStatusData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public CarStatusData[] m_carStatusData;
    }

    /// <summary>
    /// 45 bytes per car, and m_totalRaceTime is the only double in these structs. The three 8-byte
    /// stint arrays sit back to back at the end, whatever m_numTyreStints is.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FinalClassificationData
    {
        public byte m_position;
        public byte m_numLaps;
        public byte m_gridPosition;
        public byte m_points;
        public byte m_numPitStops;
        public byte m_resultStatus;
        public uint m_bestLapTimeInMS;
        public double m_totalRaceTime;
        public byte m_penaltiesTime;
        public byte m_numPenalties;
        public byte m_numTyreStints;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsActual;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsVisual;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] m_tyreStintsEndLaps;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketFinalClassificationData
    {
        public PacketHeader m_header;
        public byte m_numCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public FinalClassificationData[] m_classificationData;
    }

    /// <summary>
    /// 54 bytes. The 48-byte raw name comes after m_platform here but after m_nationality in
    /// ParticipantData, so the two layouts cannot share offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LobbyInfoData
    {
        public byte m_aiControlled;
        public byte m_teamId;
        public byte m_nationality;
        public byte m_platform;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)] public byte[] m_name;
        public byte m_carNumber;
        public byte m_readyStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketLobbyInfoData
    {
        public PacketHeader m_header;
        public byte m_numPlayers;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public LobbyInfoData[] m_lobbyPlayers;
    }

    /// <summary>
    /// 42 bytes: tyre wear as four floats (16), tyre and brake damage as four bytes each (8), then
    /// 18 single-byte fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamageData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_tyresWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_tyresDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] m_brakesDamage;
        public byte m_frontLeftWingDamage;
        public byte m_frontRightWingDamage;
        public byte m_rearWingDamage;
        public byte m_floorDamage;
        public byte m_diffuserDamage;
        public byte m_sidepodDamage;
        public byte m_drsFault;
        public byte m_ersFault;
        public byte m_gearBoxDamage;
        public byte m_engineDamage;
        public byte m_engineMGUHWear;
        public byte m_engineESWear;
        public byte m_engineCEWear;
        public byte m_engineICEWear;
        public byte m_engineMGUKWear;
        public byte m_engineTCWear;
        public byte m_engineBlown;
        public byte m_engineSeized;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketCarDamageData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)] public CarDamageData[] m_carDamageData;
    }

    /// <summary>
    /// 14 bytes per lap: one uint, three ushort-plus-minutes-byte sector pairs and one flags byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapHistoryData
    {
        public uint m_lapTimeInMS;
        public ushort m_sector1TimeInMS;
        public byte m_sector1TimeMinutes;
        public ushort m_sector2TimeInMS;
        public byte m_sector2TimeMinutes;
        public ushort m_sector3TimeInMS;
        public byte m_sector3TimeMinutes;
        public byte m_lapValidBitFlags;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TyreStintHistoryData
    {
        public byte m_endLap;
        public byte m_tyreActualCompound;
        public byte m_tyreVisualCompound;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketSessionHistoryData
    {
        public PacketHeader m_header;
        public byte m_carIdx;
        public byte m_numLaps;
        public byte m_numTyreStints;
        public byte m_bestLapTimeLapNum;
        public byte m_bestSector1LapNum;
        public byte m_bestSector2LapNum;
        public byte m_bestSector3LapNum;
        /// <summary>
        /// 100 fixed laps × 14 bytes = 1,400 bytes regardless of m_numLaps, then 8 stints × 3
        /// bytes. The packet totals 29 + 7 + 1,400 + 24 = 1,460 bytes and carries a single m_carIdx
        /// rather than a 22-car array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)] public LapHistoryData[] m_lapHistoryData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public TyreStintHistoryData[] m_tyreStintsHistoryData;
    }

    /// <summary>
    /// 10 bytes per set; m_lapDeltaTime is a signed short at offset 7, so it can be negative.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TyreSetData
    {
        public byte m_actualTyreCompound;
        public byte m_visualTyreCompound;
        public byte m_wear;
        public byte m_available;
        public byte m_recommendedSession;
        public byte m_lifeSpan;
        public byte m_usableLife;
        public short m_lapDeltaTime;
        public byte m_fitted;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketTyreSetsData
    {
        public PacketHeader m_header;
        public byte m_carIdx;
        /// <summary>
        /// 20 sets × 10 bytes, giving 29 + 1 + 200 + 1 = 231 bytes for the packet.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] public TyreSetData[] m_tyreSetData;
        public byte m_fittedIdx;
    }

    /// <summary>
    /// Unlike the other packet structs it has no 22-car array, just one set of values. Eight
    /// four-float arrays (128 bytes), eleven floats (44) and a last four-float array (16) make 217
    /// bytes with the header. m_wheelVertForce follows the scalars, so inserting a field before it
    /// shifts it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketMotionExData
    {
        public PacketHeader m_header;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_suspensionPosition;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_suspensionVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_suspensionAcceleration;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelSlipRatio;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelSlipAngle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelLatForce;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelLongForce;
        public float m_heightOfCOGAboveGround;
        public float m_localVelocityX;
        public float m_localVelocityY;
        public float m_localVelocityZ;
        public float m_angularVelocityX;
        public float m_angularVelocityY;
        public float m_angularVelocityZ;
        public float m_angularAccelerationX;
        public float m_angularAccelerationY;
        public float m_angularAccelerationZ;
        public float m_frontWheelsAngle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public float[] m_wheelVertForce;
    }
}
