/*
 * Mirrors the RaceRoom shared-memory block as sequential, byte-packed structs, so the whole block
 * can be marshalled into Shared in one step. Small generic groups (three races, three sectors,
 * four corners, three tyre zones, three angles) are nested by value inside PlayerData, DriverData
 * and Shared. Every field's byte offset is therefore the sum of the sizes of everything declared
 * before it. The fixed name buffers and the 128-entry driver table are inline arrays, so no
 * pointers are read. Adding, removing, reordering or retyping any field, including the Unused
 * ones, moves every later offset.
 */
using System;
using System.Runtime.InteropServices;
using GameTelemetering.ShareMedelInterface;

namespace GameTelemetering.GameLogic.RRRE64.R3E.Data
{
    /// <summary>
    /// RaceRoom 共享内存 "$R3E" 的结构（官方发布布局，Pack 1）。向量使用 ShareMedelInterface.Vector3。
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RaceDuration<T>
    {
        /// <summary>
        /// Holds one value per race of a three-race event; RaceSessionLaps and RaceSessionMinutes
        /// use the Int32 form, 12 bytes each.
        /// </summary>
        public T Race1;
        public T Race2;
        public T Race3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Orientation<T>
    {
        /// <summary>
        /// Used as Orientation&lt;Single&gt; for CarOrientation, so the three angles take 12 bytes
        /// in pitch, yaw, roll order; swapping fields would swap the angles read.
        /// </summary>
        public T Pitch;
        public T Yaw;
        public T Roll;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Sectors<T>
    {
        /// <summary>
        /// Three consecutive values of T with no padding under Pack 1, so Sectors&lt;Single&gt; and
        /// Sectors&lt;Int32&gt; each take 12 bytes.
        /// </summary>
        public T Sector1;
        public T Sector2;
        public T Sector3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireData<T>
    {
        /// <summary>
        /// Corner order is fixed. TireData&lt;Double&gt; is 32 bytes and TireData&lt;Single&gt; is
        /// 16, and a TireData of a nested struct is four copies of that struct back to back.
        /// </summary>
        public T FrontLeft;
        public T FrontRight;
        public T RearLeft;
        public T RearRight;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PlayerData
    {
        /// <summary>
        /// The Int32 tick count is followed by a Double with no alignment gap because of Pack 1, so
        /// the Double starts 4 bytes into the block.
        /// </summary>
        public Int32 GameSimulationTicks;
        public Double GameSimulationTime;
        public Vector3<Double> Position;
        public Vector3<Double> Velocity;
        public Vector3<Double> LocalVelocity;
        public Vector3<Double> Acceleration;
        public Vector3<Double> LocalAcceleration;
        public Vector3<Double> Orientation;
        public Vector3<Double> Rotation;
        public Vector3<Double> AngularAcceleration;
        public Vector3<Double> AngularVelocity;
        public Vector3<Double> LocalAngularVelocity;
        public Vector3<Double> LocalGforce;
        public Double SteeringForce;
        public Double SteeringForcePercentage;
        public Double EngineTorque;
        public Double CurrentDownforce;
        public Double Voltage;
        public Double ErsLevel;
        public Double PowerMguH;
        public Double PowerMguK;
        public Double TorqueMguK;
        /// <summary>
        /// Each of these four corner sets is 32 bytes of Double.
        /// </summary>
        public TireData<Double> SuspensionDeflection;
        public TireData<Double> SuspensionVelocity;
        public TireData<Double> Camber;
        public TireData<Double> RideHeight;
        public Double FrontWingHeight;
        public Double FrontRollAngle;
        public Double RearRollAngle;
        public Double ThirdSpringSuspensionDeflectionFront;
        public Double ThirdSpringSuspensionVelocityFront;
        public Double ThirdSpringSuspensionDeflectionRear;
        public Double ThirdSpringSuspensionVelocityRear;
        /// <summary>
        /// This trailing slot keeps the size of PlayerData, and with it the offset of TrackName in
        /// Shared, as laid out.
        /// </summary>
        public Double Unused1;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Flags
    {
        /// <summary>
        /// Flags totals 56 bytes: four Int32, a 12-byte sector triple, one Single, then six Int32.
        /// </summary>
        public Int32 Yellow;
        public Int32 YellowCausedIt;
        public Int32 YellowOvertake;
        public Int32 YellowPositionsGained;
        /// <summary>
        /// Per-sector values stored as Int32, in sector 1, 2, 3 order.
        /// </summary>
        public Sectors<Int32> SectorYellow;
        public Single ClosestYellowDistanceIntoTrack;
        public Int32 Blue;
        public Int32 Black;
        public Int32 Green;
        public Int32 Checkered;
        public Int32 White;
        public Int32 BlackAndWhite;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamage
    {
        /// <summary>
        /// Six Singles, 24 bytes; the two unused ones only keep the struct size.
        /// </summary>
        public Single Engine;
        public Single Transmission;
        public Single Aerodynamics;
        public Single Suspension;
        public Single Unused1;
        public Single Unused2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PitMenuState
    {
        /// <summary>
        /// Eleven Int32 fields, 44 bytes, embedded in Shared between PitMenuSelection and PitState.
        /// </summary>
        public Int32 Preset;
        public Int32 Penalty;
        public Int32 Driverchange;
        public Int32 Fuel;
        public Int32 FrontTires;
        public Int32 RearTires;
        public Int32 FrontWing;
        public Int32 RearWing;
        public Int32 Suspension;
        public Int32 ButtonTop;
        public Int32 ButtonBottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CutTrackPenalties
    {
        /// <summary>
        /// Five Int32, 20 bytes. The same struct is used per driver in DriverData.Penalties and for
        /// the player in Shared.Penalties.
        /// </summary>
        public Int32 DriveThrough;
        public Int32 StopAndGo;
        public Int32 PitStop;
        public Int32 TimeDeduction;
        public Int32 SlowDown;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DRS
    {
        /// <summary>
        /// Four Int32, 16 bytes, embedded as Shared.Drs.
        /// </summary>
        public Int32 Equipped;
        public Int32 Available;
        public Int32 NumActivationsLeft;
        public Int32 Engaged;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PushToPass
    {
        /// <summary>
        /// Three Int32 followed by two Single, 20 bytes in all.
        /// </summary>
        public Int32 Available;
        public Int32 Engaged;
        public Int32 AmountLeft;
        public Single EngagedTimeLeft;
        public Single WaitTimeLeft;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTemperature<T>
    {
        /// <summary>
        /// Left, centre and right readings of one tyre, 12 bytes as TireTemperature&lt;Single&gt;.
        /// </summary>
        public T Left;
        public T Center;
        public T Right;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TireTempInformation
    {
        /// <summary>
        /// 24 bytes: the three-zone current reading plus three Single thresholds. Four of these
        /// make the 96-byte Shared.TireTemp.
        /// </summary>
        public TireTemperature<Single> CurrentTemp;
        public Single OptimalTemp;
        public Single ColdTemp;
        public Single HotTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BrakeTemp
    {
        /// <summary>
        /// Four Singles, 16 bytes, so TireData&lt;BrakeTemp&gt; in Shared is 64 bytes.
        /// </summary>
        public Single CurrentTemp;
        public Single OptimalTemp;
        public Single ColdTemp;
        public Single HotTemp;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AidSettings
    {
        /// <summary>
        /// Five Int32, 20 bytes, embedded as Shared.AidSettings.
        /// </summary>
        public Int32 Abs;
        public Int32 Tc;
        public Int32 Esp;
        public Int32 Countersteer;
        public Int32 Cornering;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverInfo
    {
        /// <summary>
        /// Raw 64 bytes copied inline, with decoding the text left to the reader. When the struct
        /// is written back, the marshaller rejects an array of any other length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Name;
        /// <summary>
        /// DriverInfo is 112 bytes: the 64-byte name plus twelve Int32.
        /// </summary>
        public Int32 CarNumber;
        public Int32 ClassId;
        public Int32 ModelId;
        public Int32 TeamId;
        public Int32 LiveryId;
        public Int32 ManufacturerId;
        public Int32 UserId;
        public Int32 SlotId;
        public Int32 ClassPerformanceIndex;
        public Int32 EngineType;
        // Where r3e.h 2.13+ has car_width and car_length.
        public Int32 Unused1;
        /// <summary>
        /// Keeps DriverInfo at 112 bytes so that the fields after it in DriverData and Shared stay
        /// at their offsets.
        /// </summary>
        public Int32 Unused2;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DriverData
    {
        /// <summary>
        /// One entry of the 128-slot Shared.DriverData table. It begins with the same 112-byte
        /// DriverInfo used for Shared.VehicleInfo.
        /// </summary>
        public DriverInfo DriverInfo;
        public Int32 FinishStatus;
        public Int32 Place;
        public Int32 PlaceClass;
        public Single LapDistance;
        public Vector3<Single> Position;
        public Int32 TrackSector;
        public Int32 CompletedLaps;
        public Int32 CurrentLapValid;
        public Single LapTimeCurrentSelf;
        public Sectors<Single> SectorTimeCurrentSelf;
        public Sectors<Single> SectorTimePreviousSelf;
        public Sectors<Single> SectorTimeBestSelf;
        public Single TimeDeltaFront;
        public Single TimeDeltaBehind;
        public Int32 PitStopStatus;
        public Int32 InPitlane;
        public Int32 NumPitstops;
        /// <summary>
        /// The same 20-byte penalty struct as the player's Shared.Penalties.
        /// </summary>
        public CutTrackPenalties Penalties;
        public Single CarSpeed;
        public Int32 TireTypeFront;
        public Int32 TireTypeRear;
        public Int32 TireSubtypeFront;
        public Int32 TireSubtypeRear;
        public Single BasePenaltyWeight;
        public Single AidPenaltyWeight;
        public Int32 DrsState;
        public Int32 PtpState;
        public Int32 PenaltyType;
        public Int32 PenaltyReason;
        public Int32 EngineState;
        // Where r3e.h 2.13+ has orientation.
        public Int32 Unused1;
        /// <summary>
        /// These trailing slots count toward each entry's size, so dropping them would shift every
        /// later entry in the 128-slot table.
        /// </summary>
        public Single Unused2;
        public Single Unused3;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Shared
    {
        // Version
        public Int32 VersionMajor;
        /// <summary>
        /// Each Int32 here is 4 bytes, so the game-state group starts 16 bytes into the block.
        /// </summary>
        public Int32 VersionMinor;
        public Int32 AllDriversOffset;
        public Int32 DriverDataSize;

        // Game state
        public Int32 GamePaused;
        /// <summary>
        /// GamePaused through GameUnused1 are five Int32 ending 36 bytes in, which is where Player
        /// begins.
        /// </summary>
        public Int32 GameInMenus;
        public Int32 GameInReplay;
        public Int32 GameUsingVr;
        public Int32 GameUnused1;

        // High detail
        public PlayerData Player;

        // Event and session
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] TrackName;
        /// <summary>
        /// Like TrackName, a fixed 64-byte inline buffer; the marshaller allocates exactly 64 bytes
        /// for it on read.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] LayoutName;
        public Int32 TrackId;
        public Int32 LayoutId;
        public Single LayoutLength;
        /// <summary>
        /// Three Singles, one per sector, 12 bytes.
        /// </summary>
        public Sectors<Single> SectorStartFactors;
        /// <summary>
        /// Both race-duration triples are 12 bytes of Int32, laps first, then minutes.
        /// </summary>
        public RaceDuration<Int32> RaceSessionLaps;
        public RaceDuration<Int32> RaceSessionMinutes;
        public Int32 EventIndex;
        public Int32 SessionType;
        public Int32 SessionIteration;
        public Int32 SessionLengthFormat;
        public Single SessionPitSpeedLimit;
        public Int32 SessionPhase;
        public Int32 StartLights;
        public Int32 TireWearActive;
        public Int32 FuelUseActive;
        public Int32 NumberOfLaps;
        public Single SessionTimeDuration;
        public Single SessionTimeRemaining;
        public Int32 MaxIncidentPoints;
        /// <summary>
        /// Closes the event block so the pit fields that follow stay at their offsets.
        /// </summary>
        public Single EventUnused2;

        // Pit
        public Int32 PitWindowStatus;
        public Int32 PitWindowStart;
        public Int32 PitWindowEnd;
        public Int32 InPitlane;
        public Int32 PitMenuSelection;
        /// <summary>
        /// The 44-byte pit menu struct is embedded by value, so PitState follows it directly.
        /// </summary>
        public PitMenuState PitMenuState;
        public Int32 PitState;
        public Single PitTotalDuration;
        public Single PitElapsedTime;
        public Int32 PitAction;
        public Int32 NumPitstopsPerformed;
        public Single PitMinDurationTotal;
        public Single PitMinDurationLeft;

        // Scoring and timings
        public Flags Flags;
        /// <summary>
        /// Flags above is 56 bytes inline, so Position sits right after it.
        /// </summary>
        public Int32 Position;
        public Int32 PositionClass;
        public Int32 FinishStatus;
        public Int32 CutTrackWarnings;
        /// <summary>
        /// Player penalties reuse the 20-byte CutTrackPenalties.
        /// </summary>
        public CutTrackPenalties Penalties;
        public Int32 NumPenalties;
        public Int32 CompletedLaps;
        public Int32 CurrentLapValid;
        public Int32 TrackSector;
        public Single LapDistance;
        public Single LapDistanceFraction;
        public Single LapTimeBestLeader;
        public Single LapTimeBestLeaderClass;
        /// <summary>
        /// Each Sectors&lt;Single&gt; in this group adds 12 bytes between the single lap-time
        /// values.
        /// </summary>
        public Sectors<Single> SectorTimesSessionBestLap;
        public Single LapTimeBestSelf;
        public Sectors<Single> SectorTimesBestSelf;
        public Single LapTimePreviousSelf;
        public Sectors<Single> SectorTimesPreviousSelf;
        public Single LapTimeCurrentSelf;
        public Sectors<Single> SectorTimesCurrentSelf;
        public Single LapTimeDeltaLeader;
        public Single LapTimeDeltaLeaderClass;
        public Single TimeDeltaFront;
        public Single TimeDeltaBehind;
        public Single TimeDeltaBestSelf;
        public Sectors<Single> BestIndividualSectorTimeSelf;
        public Sectors<Single> BestIndividualSectorTimeLeader;
        public Sectors<Single> BestIndividualSectorTimeLeaderClass;
        public Int32 IncidentPoints;
        public Int32 LapValidState;
        /// <summary>
        /// The two unused scoring slots close this group; removing them would move VehicleInfo.
        /// </summary>
        public Int32 ScoreUnused1;
        public Single ScoreUnused2;

        // Vehicle information
        public DriverInfo VehicleInfo;
        /// <summary>
        /// The player's name is another inline 64-byte buffer, placed right after the 112-byte
        /// VehicleInfo.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] PlayerName;

        // Vehicle state
        public Int32 ControlType;
        public Single CarSpeed;
        public Single EngineRps;
        public Single MaxEngineRps;
        public Single UpshiftRps;
        public Int32 Gear;
        public Int32 NumGears;
        /// <summary>
        /// Vector and orientation groups here use Single components, unlike the Double vectors in
        /// PlayerData.
        /// </summary>
        public Vector3<Single> CarCgLocation;
        public Orientation<Single> CarOrientation;
        public Vector3<Single> LocalAcceleration;
        public Single TotalMass;
        public Single FuelLeft;
        public Single FuelCapacity;
        public Single FuelPerLap;
        public Single EngineWaterTemp;
        public Single EngineOilTemp;
        public Single FuelPressure;
        public Single EngineOilPressure;
        public Single TurboPressure;
        public Single Throttle;
        public Single ThrottleRaw;
        public Single Brake;
        public Single BrakeRaw;
        public Single Clutch;
        public Single ClutchRaw;
        public Single SteerInputRaw;
        public Int32 SteerLockDegrees;
        public Int32 SteerWheelRangeDegrees;
        /// <summary>
        /// AidSettings, Drs and PushToPass are embedded by value at 20, 16 and 20 bytes, with
        /// PitLimiter between the last two.
        /// </summary>
        public AidSettings AidSettings;
        public DRS Drs;
        public Int32 PitLimiter;
        public PushToPass PushToPass;
        public Single BrakeBias;
        public Int32 DrsNumActivationsTotal;
        public Int32 PtpNumActivationsTotal;
        public Single BatterySoC;
        public Single WaterLeft;
        /// <summary>
        /// The three trailing unused slots of the vehicle block keep the tyre block at its offset.
        /// </summary>
        public Int32 VehicleUnused1;
        public Single VehicleUnused2;
        public Single VehicleUnused3;

        // Tires
        public Int32 TireType;
        public TireData<Single> TireRps;
        public TireData<Single> TireSpeed;
        public TireData<Single> TireGrip;
        public TireData<Single> TireWear;
        /// <summary>
        /// Flat-spot values use Int32 per corner while their neighbours use Single. Both are 4
        /// bytes, so offsets match either way, but the bits are interpreted differently.
        /// </summary>
        public TireData<Int32> TireFlatspot;
        public TireData<Single> TirePressure;
        public TireData<Single> TireDirt;
        /// <summary>
        /// 96 bytes: four 24-byte TireTempInformation entries.
        /// </summary>
        public TireData<TireTempInformation> TireTemp;
        public Int32 TireTypeFront;
        public Int32 TireTypeRear;
        public Int32 TireSubtypeFront;
        public Int32 TireSubtypeRear;
        /// <summary>
        /// 64 bytes: four 16-byte BrakeTemp entries.
        /// </summary>
        public TireData<BrakeTemp> BrakeTemp;
        public TireData<Single> BrakePressure;

        // Electronics
        public Int32 TractionControlSetting;
        public Int32 EngineMapSetting;
        public Int32 EngineBrakeSetting;
        public Single TractionControlPercent;
        /// <summary>
        /// Another Int32 corner set of 16 bytes, followed by Single loads.
        /// </summary>
        public TireData<Int32> TireOnMtrl;
        public TireData<Single> TireLoad;

        // Damage
        public CarDamage CarDamage;

        // Driver info
        public Int32 NumCars;
        /// <summary>
        /// All 128 DriverData entries are marshalled inline on every read, whatever NumCars holds.
        /// The array always comes back with 128 elements and must have that length to be written
        /// back.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public DriverData[] DriverData;
    }
}
