/*
 * Defines the common record that each game reader fills, plus the static slot holding the latest
 * one. SharedMedel is a struct of public fields, so each assignment copies every value field.
 * Array and string fields such as PlayerName, DriverData and Acc still point at the same objects
 * after a copy. A new instance starts with numbers at zero and arrays and strings at null. A
 * reader sets only the fields its game supplies, so for rF2 most fields stay at those defaults.
 */
namespace GameTelemetering.ShareMedelInterface
{
    /// <summary>
    /// 各游戏读取器共用的数据模型（结构体，公有字段）
    /// </summary>
    public struct SharedMedel
    {
        /// <summary>
        /// The rF2 reader stores the player name bytes exactly as read from scoring, with no
        /// decoding or trimming.
        /// </summary>
        public byte[] PlayerName;
        public int GamePaused;
        /// <summary>
        /// For rF2, true whenever EngineRps is above 0.
        /// </summary>
        public bool IsDriving;
        public double SessionTimeDuration;
        public float TotalTime;
        public int NumberOfLaps;
        public RaceDuration<int> RaceSessionLaps;

        /// <summary>
        /// Nested struct held by value; rF2 sets its Flag and LocalVelocity.
        /// </summary>
        public PlayerData Player;
        public DriverInfo VehicleInfo;
        /// <summary>
        /// Null unless a reader allocates it, so check it before indexing.
        /// </summary>
        public DriverData[] DriverData;

        public int Position;
        public int InPits;
        public int TrackSector;
        public int CurrentSector;
        public int CompletedLaps;
        public int CurrentLapValid;
        public float LapDistance;
        public double TotalDistance;
        public float LapTimeBestSelf;
        public float LapTimePreviousSelf;
        /// <summary>
        /// In milliseconds for rF2, as is LapTimePreviousSelf; 0 stands for no time.
        /// </summary>
        public float LapTimeCurrentSelf;
        public Sectors<float> SectorTimesBestSelf;
        public int IncidentPoints;

        public int Gear;
        /// <summary>
        /// For rF2 this holds the telemetry mEngineRPM value cast to float with no unit conversion.
        /// MaxEngineRps likewise holds mEngineMaxRPM.
        /// </summary>
        public float EngineRps;
        public float MaxEngineRps;
        public float UpshiftRps;
        public float CarSpeed;
        /// <summary>
        /// The rF2 reader leaves this at 0 and writes the fuel amount to fuelRemaining instead.
        /// </summary>
        public float FuelLeft;
        public float FuelCapacity;
        public int EngineMapSetting;
        public int GearDashboard;
        public float kersLevel;
        public float kersLevelMax;
        public int VersionMajor;

        public float Throttle;
        public float ThrottleRaw;
        public float Brake;
        public float BrakeRaw;
        public float Clutch;
        public float ClutchRaw;
        public float HandBrake;
        public float SteerInputRaw;

        public Vector3<float> LocalAcceleration;
        public Vector3<float> CarCgLocation;
        public Orientation<float> CarOrientation;

        public DRS Drs;
        /// <summary>
        /// For rF2, Abs and Tc hold the game's ABS and traction control byte values as floats.
        /// </summary>
        public AidSettings AidSettings;
        public PitMenuState PitMenuState;

        public int WheelsLength;
        public TireData<float> TireRps;
        public TireData<float> TireSpeed;
        public TireData<float> TireGrip;
        public TireData<float> TireWear;
        /// <summary>
        /// For rF2, TirePressure and TireWear hold the raw per-wheel telemetry values narrowed to
        /// float.
        /// </summary>
        public TireData<float> TirePressure;
        public TireData<float> TireCombinedSlipRatio;
        public TireData<float> LateralForce;
        public TireData<float> LongitudinalForce;
        public TireData<float> WheelOnRumbleStripRear;
        public TireData<float> WheelInPuddleDepthRear;
        public TireData<float> SurfaceRumble;
        /// <summary>
        /// Not filled by the rF2 reader, whose tyre temperatures go to TireTemperature.
        /// </summary>
        public TireData<TireTempInformation> TireTemp;
        public TireData<BrakeTemp> BrakeTemp;

        public int VersionMinor;
        public int PacketId;
        public string packetFormat;
        public string SessionID;
        public int frameIdentifier;
        public int playerCarIndex;
        public int secondaryPlayerCarIndex;
        public DriverData driverDataSinglePerson;
        public float LapTimeBestLeader;
        public long CurrentCircleTimeComparison;
        public int PitState;
        public int PitLimiter;
        public int PitWindowStatus;
        public float TotalMass;
        public float EngineWaterTemp;
        public int IdleRPM;
        public int MaxGears;
        public float frontBrakeBias;
        public string fuelMix;
        public float fuelRemaining;
        public float fuelRemainingLaps;
        public float FuelPerLap;
        public float ersStoreEnergy;
        public float ERSStoreEnergyPercent;
        public float ersDeployedThisLap;
        public int ErsDeployMode;
        public float ChargedAmount;
        public int FrontTireCompoundIndex;
        public int RearTireCompoundIndex;
        public string tyresAgeLaps;
        public TireData<int> TireFlatspot;
        /// <summary>
        /// Celsius for rF2, one value per wheel, taken from the second of each tyre's three
        /// readings.
        /// </summary>
        public TireData<float> TireTemperature;
        public TireData<double> SuspensionAcceleration;
        public CarDamage CarDamage;
        public string FrontLeftWingDamage;
        public string FrontRightWingDamage;
        public string RearWingDamage;
        public string IsNetworkPaused;

        public int AllDriversOffset;
        public int DriverDataSize;
        public int GameInMenus;
        public int GameInReplay;
        public int GameUsingVr;
        public int GameUnused1;
        public byte[] TrackName;
        public string MapName;
        public byte[] LayoutName;
        public int TrackId;
        public int LayoutId;
        public float LayoutLength;
        public Sectors<float> SectorStartFactors;
        public RaceDuration<int> RaceSessionMinutes;
        public int EventIndex;
        public int SessionType;
        public int SessionIteration;
        public int SessionLengthFormat;
        public float SessionPitSpeedLimit;
        public int SessionPhase;
        public int StartLights;
        public int TireWearActive;
        public int FuelUseActive;
        public float SessionTimeRemaining;
        public int MaxIncidentPoints;
        public float EventUnused2;
        public int PitWindowStart;
        public int PitWindowEnd;
        public int InPitlane;
        public int PitMenuSelection;
        public float PitTotalDuration;
        public float PitElapsedTime;
        public int PitAction;
        public int NumPitstopsPerformed;
        public float PitMinDurationTotal;
        public float PitMinDurationLeft;
        /// <summary>
        /// For rF2 only SectorYellow is set, from the three sector flags of the scoring info; the
        /// other flag fields stay 0.
        /// </summary>
        public Flags Flags;
        public int PositionClass;
        /// <summary>
        /// For rF2, the player's finish status, widened from a signed byte.
        /// </summary>
        public int FinishStatus;
        public int CutTrackWarnings;
        public CutTrackPenalties Penalties;
        public int NumPenalties;
        public float LapDistanceFraction;
        public float LapTimeBestLeaderClass;
        public float WorldFastestLapTime;
        public Sectors<float> SectorTimesSessionBestLap;
        public Sectors<float> SectorTimesPreviousSelf;
        public Sectors<float> SectorTimesCurrentSelf;
        public float LapTimeDeltaLeader;
        public float LapTimeDeltaLeaderClass;
        public float TimeDeltaFront;
        public float TimeDeltaBehind;
        public float TimeDeltaBestSelf;
        public Sectors<float> BestIndividualSectorTimeSelf;
        public Sectors<float> BestIndividualSectorTimeLeader;
        public Sectors<float> BestIndividualSectorTimeLeaderClass;
        public int LapValidState;
        public int ScoreUnused1;
        public float ScoreUnused2;
        public int ControlType;
        public int NumGears;
        public float OdometerKM;
        public float EngineOilTemp;
        public float EngineOilPressure;
        public float WaterPressureKPa;
        public float FuelPressure;
        public float TurboPressure;
        public float SteerInput;
        public int SteerLockDegrees;
        public int SteerWheelRangeDegrees;
        public PushToPass PushToPass;
        public float BrakeBias;
        public int DrsNumActivationsTotal;
        public int PtpNumActivationsTotal;
        public int VehicleUnused1;
        public float VehicleUnused2;
        public int LastOpponentCollisionIndex;
        public float LastOpponentCollisionMagnitude;
        public int TireType;
        public int TireTypeFront;
        public int TireTypeRear;
        public int TireSubtypeFront;
        public int TireSubtypeRear;
        public TireData<float> TireDirt;
        public TireData<float> TireLoad;
        public TireData<int> TireOnMtrl;
        public TireData<float> BrakePressure;
        public TireData<float> BrakeDamage;
        public TireData<double> SuspensionDamage;
        public TireData<double> WheelYLocation;
        public TireData<float> TyreHeightAboveGround;
        public TireData<double> TireCarcassTemperature;
        public TireData<float> TyreCarcassTemp;
        public TireData<float> TyreRimTemp;
        public TireData<float> TyreInternalAirTemp;
        public int TractionControlSetting;
        public int EngineBrakeSetting;
        public float TractionControlPercent;
        public int NumCars;
        /// <summary>
        /// Seconds, not milliseconds: the player's last lap minus the best lap, so a positive value
        /// means the last lap was slower. It is 0 when either lap time is missing.
        /// </summary>
        public float LapSpeedDifference;
        /// <summary>
        /// For rF2, the speed limiter byte from telemetry.
        /// </summary>
        public int SpeedLimiter;
        public int BestTime;
        public int CurrentNumBer;
        public float Gas;
        public float SteerAngle;
        /// <summary>
        /// Null by default, like the other array fields.
        /// </summary>
        public float[] Acc;
        public float accG_vertical;
        public float accG_horizontal;
        public float accG_frontal;
        public TireData<float> Camber;
    }

    /// <summary>
    /// 最近一次发布的共享数据
    /// </summary>
    public static class ShareMedelData
    {
        /// <summary>
        /// Because this field is a struct, reading it into a local takes a copy, and changes to
        /// that copy do not reach the stored value. Replace the whole field to publish new data.
        /// </summary>
        public static SharedMedel SharedMedel;
    }
}
