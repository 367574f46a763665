namespace GameTelemetering.ShareMedelInterface
{
    /// <summary>
    /// 各游戏读取器共用的数据模型（结构体，公有字段）
    /// </summary>
    public struct SharedMedel
    {
        public byte[] PlayerName;
        public int GamePaused;
        public bool IsDriving;
        public double SessionTimeDuration;
        public float TotalTime;
        public int NumberOfLaps;
        public RaceDuration<int> RaceSessionLaps;

        public PlayerData Player;
        public DriverInfo VehicleInfo;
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
        public float LapTimeCurrentSelf;
        public Sectors<float> SectorTimesBestSelf;
        public int IncidentPoints;

        public int Gear;
        public float EngineRps;
        public float MaxEngineRps;
        public float UpshiftRps;
        public float CarSpeed;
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
        public AidSettings AidSettings;
        public PitMenuState PitMenuState;

        public int WheelsLength;
        public TireData<float> TireRps;
        public TireData<float> TireSpeed;
        public TireData<float> TireGrip;
        public TireData<float> TireWear;
        public TireData<float> TirePressure;
        public TireData<float> TireCombinedSlipRatio;
        public TireData<float> LateralForce;
        public TireData<float> LongitudinalForce;
        public TireData<float> WheelOnRumbleStripRear;
        public TireData<float> WheelInPuddleDepthRear;
        public TireData<float> SurfaceRumble;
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
        public TireData<float> TireTemperature;
        public TireData<double> SuspensionAcceleration;
        public CarDamage CarDamage;
        public string FrontLeftWingDamage;
        public string FrontRightWingDamage;
        public string RearWingDamage;
        public string IsNetworkPaused;
    }

    /// <summary>
    /// 最近一次发布的共享数据
    /// </summary>
    public static class ShareMedelData
    {
        public static SharedMedel SharedMedel;
    }
}
