/*
 * Holds one snapshot of telemetry for the player's car and session as flat, mostly numeric
 * properties, along with related opponent lists, lap and sector history, and car settings. Derived
 * types fill it in and return their own raw game data through GetRawDataObject. Setters are
 * internal, so only code in the same assembly assigns values, with TrackPositionMeters as the one
 * public exception. The class computes only TrackCode, TrackIdWithConfig and IsPitlimiterOrPitLane
 * itself; every other value, including those tagged Computed, stays at its default until something
 * assigns it. The unit strings come from the second constructor, which can also pre-create
 * placeholder objects and arrays.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GameReaderCommon.GameSettings.Car;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameTelemetering.Utils.ComputeOpponents
{
    /// <summary>
    /// Marked Serializable and abstract, so only derived types are instantiated. Properties tagged
    /// JsonIgnore are left out when Newtonsoft.Json serializes it.
    /// </summary>
    [Serializable]
    public abstract class StatusDataBase
    {
        /// <summary>
        /// Each derived type decides what to return. The return type is object, so callers must
        /// cast it to the game-specific type they expect.
        /// </summary>
        public abstract object GetRawDataObject();


        // ------------------- SIMPLE ATTRIBUTES -------------------

        public int ABSActive { get; internal set; }
        public int ABSLevel { get; internal set; }
        public double AirTemperature { get; internal set; }
        public TimeSpan AllTimeBest { get; internal set; }
        public TimeSpan BestLapTime { get; internal set; }
        public double Brake { get; internal set; }
        public double Handbrake { get; internal set; }
        public double BrakeBias { get; internal set; }


        /// <summary>
        /// These Avg, Max and Min values are plain stored properties. Nothing in this class derives
        /// them from the four corner temperatures below, so they stay 0 until assigned.
        /// </summary>
        [Computed, ExposeAlias("BrakeTemperatureAvg")]
        public double BrakesTemperatureAvg { get; internal set; }
        [Computed, ExposeAlias("BrakeTemperatureMax")]
        public double BrakesTemperatureMax { get; internal set; }
        [Computed, ExposeAlias("BrakeTemperatureMin")]
        public double BrakesTemperatureMin { get; internal set; }
        /// <summary>
        /// The numbered aliases map corners as 1 front left, 2 front right, 3 rear left, 4 rear
        /// right. The tyre dirt, tyre core temperature and tyre wear aliases below use the same
        /// order.
        /// </summary>
        [ExposeAlias("BrakeTemperature1")]
        public double BrakeTemperatureFrontLeft { get; internal set; }
        [ExposeAlias("BrakeTemperature2")]
        public double BrakeTemperatureFrontRight { get; internal set; }
        [ExposeAlias("BrakeTemperature3")]
        public double BrakeTemperatureRearLeft { get; internal set; }
        [ExposeAlias("BrakeTemperature4")]
        public double BrakeTemperatureRearRight { get; internal set; }

        /// <summary>
        /// Null after the parameterless constructor, or when InitializeArrays is false. Otherwise
        /// it starts as a length-3 array of zeros.
        /// </summary>
        public double[] CarCoordinates { get; internal set; }
        [DoNotExpose]
        public double[] RelativeCarCoordinates { get; internal set; }
        public double CarDamage1 { get; internal set; }
        public double CarDamage2 { get; internal set; }
        public double CarDamage3 { get; internal set; }
        public double CarDamage4 { get; internal set; }
        public double CarDamage5 { get; internal set; }

        /// <summary>
        /// As with the brake summaries, these three damage figures are not derived here from
        /// CarDamage1 to CarDamage5.
        /// </summary>
        [Computed, ExposeAlias("CarDamageAvg")]
        public double CarDamagesAvg { get; internal set; }
        [Computed, ExposeAlias("CarDamageMax")]
        public double CarDamagesMax { get; internal set; }
        [Computed, ExposeAlias("CarDamageMin")]
        public double CarDamagesMin { get; internal set; }

        public string CarModel { get; internal set; }
        public string CarId { get; internal set; }
        public double Clutch { get; internal set; }
        public int CompletedLaps { get; internal set; }
        public int CurrentLap { get; internal set; }
        public TimeSpan CurrentLapTime { get; internal set; }
        public int CurrentSectorIndex { get; internal set; }
        /// <summary>
        /// Nullable, so null means no delta is available. This is distinct from 0, which means
        /// level with the reference lap.
        /// </summary>
        public double? DeltaToAllTimeBest { get; internal set; }
        public double? DeltaToSessionBest { get; internal set; }
        public int DRSAvailable { get; internal set; }
        public int DRSEnabled { get; internal set; }
        public double EngineTorque { get; internal set; }

        /// <summary>
        /// Obsolete makes the compiler warn at any use of these four filtered values. They also
        /// carry Hidden.
        /// </summary>
        [Hidden, Obsolete]
        public double FilteredRpms { get; internal set; }
        [Hidden, Obsolete]
        public double FilteredSpeedKmh { get; internal set; }
        [Hidden, Obsolete]
        public double FilteredSpeedLocal { get; internal set; }
        [Hidden, Obsolete]
        public double FilteredSpeedMph { get; internal set; }

        /// <summary>
        /// Flags are stored as int rather than bool and default to 0.
        /// </summary>
        public int Flag_Black { get; internal set; }
        public int Flag_Orange { get; internal set; }
        public int Flag_Blue { get; internal set; }
        public int Flag_Checkered { get; internal set; }
        public int Flag_Green { get; internal set; }
        public int Flag_White { get; internal set; }
        public int Flag_Yellow { get; internal set; }

        public double Fuel { get; internal set; }
        public double FuelPercent { get; internal set; }

        [DoNotExpose]
        public double FuelRaw { get; internal set; }

        /// <summary>
        /// Exposed under the alias Gas rather than its own name.
        /// </summary>
        [ExposeAlias("Gas")]
        public double Throttle { get; internal set; }
        /// <summary>
        /// Stays null unless the constructor runs with InitializeArrays true, which sets it to "N".
        /// </summary>
        public string Gear { get; internal set; }
        public int IsInPit { get; internal set; }
        public double IsInPitSince { get; internal set; }
        public double LastPitStopDuration { get; internal set; }
        /// <summary>
        /// Created as an empty FeedbackData only when InitializeArrays is true. Otherwise it is
        /// null.
        /// </summary>
        [DoNotExpose]
        public FeedbackData FeedbackData { get; internal set; }
        public int IsInPitLane { get; internal set; }
        public TimeSpan LastLapTime { get; internal set; }
        [Computed]
        public TimeSpan LastSectorTime { get; internal set; }
        public bool MapAllowed { get; internal set; }
        [Computed]
        public double MaxEngineTorque { get; internal set; }
        public double MaxFuel { get; internal set; }
        [Computed]
        public double MaxRpm { get; internal set; }
        [Computed]
        public double MaxTurbo { get; internal set; }
        public double OilPressure { get; internal set; }
        public string OilPressureUnit { get; internal set; }
        public double OilTemperature { get; internal set; }
        /// <summary>
        /// No initializer, so this list and the track-ordered subsets below start null under both
        /// constructors. JsonIgnore keeps all of them out of JSON output.
        /// </summary>
        [JsonIgnore]
        public List<Opponent> Opponents { get; internal set; }

        [JsonIgnore]
        public List<Opponent> OpponentsAheadOnTrack { get; internal set; }
        [JsonIgnore]
        public List<Opponent> OpponentsBehindOnTrack { get; internal set; }
        [JsonIgnore]
        public List<Opponent> OpponentsAheadOnTrackPlayerClass { get; internal set; }
        [JsonIgnore]
        public List<Opponent> OpponentsBehindOnTrackPlayerClass { get; internal set; }

        /// <summary>
        /// Starts as an empty string instead of null, so reads need no null check before any
        /// assignment.
        /// </summary>
        [Computed]
        public string Flag_Name { get; internal set; } = "";

        /// <summary>
        /// The property initializer runs before either constructor body, so this list is never null
        /// on a new instance. The same holds for BestSessionSplits, BestSessionSplitsPlayerClass
        /// and CarClass.
        /// </summary>
        public List<LeaderboardCarClassDescription> OpponentsClassses { get; internal set; } = new List<LeaderboardCarClassDescription>();

        [JsonIgnore]
        public List<Opponent> OpponentsPlayerClass { get; internal set; }

        public int PitLimiterOn { get; internal set; }
        public int Position { get; internal set; }
        public int RemainingLaps { get; internal set; }
        public string ReplayMode { get; internal set; }
        public double RoadTemperature { get; internal set; }
        public double Rpms { get; internal set; }
        public TimeSpan SessionTimeLeft { get; internal set; }
        public string SessionTypeName { get; internal set; }
        public double SpeedKmh { get; internal set; }
        public double SpeedLocal { get; internal set; }
        public string SpeedLocalUnit { get; internal set; }
        public string TemperatureUnit { get; internal set; }
        public double SpeedMph { get; internal set; }
        public int TCActive { get; internal set; }
        public int TCLevel { get; internal set; }
        public int TotalLaps { get; internal set; }
        /// <summary>
        /// Get-only and rebuilt on every read, so it is never stored or set directly. With
        /// TrackName "Spa" and TrackConfig "GP" it returns "Spa-GP". A null or empty config returns
        /// TrackName alone, and a null TrackName with config "GP" returns "-GP".
        /// </summary>
        public string TrackCode
        {
            get
            {
                if(String.IsNullOrEmpty(TrackConfig))
                {
                    return TrackName;
                }

                return TrackName + "-" + TrackConfig;
            }
        }
        public string TrackConfig { get; internal set; }
        public string TrackName { get; internal set; }
        public string TrackId { get; internal set; }

        /// <summary>
        /// Same joining rule as TrackCode, but built from TrackId. TrackId "spa" with TrackConfig
        /// "gp" gives "spa-gp", and with no config it gives "spa".
        /// </summary>
        [Hidden]
        public string TrackIdWithConfig
        {
            get
            {
                if (String.IsNullOrEmpty(TrackConfig))
                {
                    return TrackId;
                }

                return TrackId + "-" + TrackConfig;
            }
        }

        /// <summary>
        /// Turbo, TurboPercent and the hidden bar values are independent stored numbers. This class
        /// does not convert between them.
        /// </summary>
        public double Turbo { get; internal set; }
        public double TurboPercent { get; internal set; }

        [DoNotExpose]
        public double TurboBar { get; internal set; }

        [DoNotExpose]
        public double MaxTurboBar { get; internal set; }

        public double TyrePressureFrontLeft { get; internal set; }
        public double TyrePressureFrontRight { get; internal set; }
        public double TyrePressureRearLeft { get; internal set; }
        public double TyrePressureRearRight { get; internal set; }


        [ExposeAlias("TyreDirtyLevel1")]
        public double TyreDirtFrontLeft { get; internal set; }
        [ExposeAlias("TyreDirtyLevel2")]
        public double TyreDirtFrontRight { get; internal set; }
        [ExposeAlias("TyreDirtyLevel3")]
        public double TyreDirtRearLeft { get; internal set; }
        [ExposeAlias("TyreDirtyLevel4")]
        public double TyreDirtRearRight { get; internal set; }
        [Computed, ExposeAlias("TyreDirtyLevelAvg")]
        public double TyresDirtyLevelAvg { get; internal set; }
        [Computed, ExposeAlias("TyreDirtyLevelMax")]
        public double TyresDirtyLevelMax { get; internal set; }
        [Computed, ExposeAlias("TyreDirtyLevelMin")]
        public double TyresDirtyLevelMin { get; internal set; }


        [Computed, ExposeAlias("TyreCoreTemperatureAvg")]
        public double TyresTemperatureAvg { get; internal set; }
        [Computed, ExposeAlias("TyreCoreTemperatureMax")]
        public double TyresTemperatureMax { get; internal set; }
        [Computed, ExposeAlias("TyreCoreTemperatureMin")]
        public double TyresTemperatureMin { get; internal set; }

        [Computed, ExposeAlias("TyreWearAvg")]
        public double TyresWearAvg { get; internal set; }
        [Computed, ExposeAlias("TyreWearMax")]
        public double TyresWearMax { get; internal set; }
        [Computed, ExposeAlias("TyreWearMin")]
        public double TyresWearMin { get; internal set; }

        [ExposeAlias("TyreCoreTemperature1")]
        public double TyreTemperatureFrontLeft { get; internal set; }
        [ExposeAlias("TyreCoreTemperature2")]
        public double TyreTemperatureFrontRight { get; internal set; }
        [ExposeAlias("TyreCoreTemperature3")]
        public double TyreTemperatureRearLeft { get; internal set; }
        [ExposeAlias("TyreCoreTemperature4")]
        public double TyreTemperatureRearRight { get; internal set; }
        public double TyreTemperatureFrontLeftInner { get; internal set; }
        public double TyreTemperatureFrontLeftMiddle { get; internal set; }
        public double TyreTemperatureFrontLeftOuter { get; internal set; }
        public double TyreTemperatureFrontRightInner { get; internal set; }
        public double TyreTemperatureFrontRightMiddle { get; internal set; }
        public double TyreTemperatureFrontRightOuter { get; internal set; }
        public double TyreTemperatureRearLeftInner { get; internal set; }
        public double TyreTemperatureRearLeftMiddle { get; internal set; }
        public double TyreTemperatureRearLeftOuter { get; internal set; }
        public double TyreTemperatureRearRightInner { get; internal set; }
        public double TyreTemperatureRearRightMiddle { get; internal set; }
        public double TyreTemperatureRearRightOuter { get; internal set; }

        [ExposeAlias("TyreWear1")]
        public double TyreWearFrontLeft { get; internal set; }
        [ExposeAlias("TyreWear2")]
        public double TyreWearFrontRight { get; internal set; }
        [ExposeAlias("TyreWear3")]
        public double TyreWearRearLeft { get; internal set; }
        [ExposeAlias("TyreWear4")]
        public double TyreWearRearRight { get; internal set; }

        public double LastLapTyreWearFrontLeft { get; internal set; }
        public double LastLapTyreWearFrontRight { get; internal set; }
        public double LastLapTyreWearRearLeft { get; internal set; }
        public double LastLapTyreWearRearRight { get; internal set; }


        public double WaterTemperature { get; internal set; }
        public string TyrePressureUnit { get; internal set; }
        /// <summary>
        /// Only the first two current sector times are kept. Null means no time is recorded yet
        /// rather than a zero-length sector.
        /// </summary>
        public TimeSpan? Sector1Time { get; internal set; }
        public TimeSpan? Sector2Time { get; internal set; }
        [Computed]
        public TimeSpan? Sector1LastLapTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector2LastLapTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector3LastLapTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector1BestLapTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector2BestLapTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector3BestLapTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector1BestTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector2BestTime { get; internal set; }
        [Computed]
        public TimeSpan? Sector3BestTime { get; internal set; }
        /// <summary>
        /// Stored separately from Opponents and OpponentsPlayerClass. Nothing here keeps these
        /// counts equal to the list sizes.
        /// </summary>
        [Computed]
        public int OpponentsCount { get; internal set; }
        [Computed]
        public int PlayerClassOpponentsCount { get; internal set; }

        /// <summary>
        /// These CarSettings_ values are individual copies. They are stored separately from the
        /// CarSettings object further down.
        /// </summary>
        public double CarSettings_MaxRPM { get; internal set; }
        public double CarSettings_MaxFUEL { get; internal set; }
        public double CarSettings_RedLineRPM { get; internal set; }

        [Hidden, Obsolete]
        public double CarSettings_MinimumShownRPM { get; internal set; }
        public double CarSettings_CurrentDisplayedRPMPercent { get; internal set; }
        public double CarSettings_RPMRedLineReached { get; internal set; }
        public double CarSettings_RedLineDisplayedPercent { get; internal set; }
        public double CarSettings_RPMShiftLight1 { get; internal set; }
        public double CarSettings_RPMShiftLight2 { get; internal set; }
        public double CarSettings_RPMRedLineSetting { get; internal set; }
        public int CarSettings_RPMRedLinePerGearOverride { get; internal set; }
        public int CarSettings_MaxGears { get; internal set; }
        /// <summary>
        /// Under the parameterless constructor this stays at DateTime's default, the minimum value.
        /// </summary>
        public DateTime PacketTime { get; internal set; }

        [Computed]
        public double MaxSpeedKmh { get; internal set; }
        [Computed]
        public double MaxSpeedMph { get; internal set; }
        [Computed]
        public double MaxSpeedLocal { get; internal set; }

        public double? SelfsplitDelta { get; internal set; }
        public double? BestSplitDelta { get; internal set; }


        /// <summary>
        /// Created as an empty Opponent only when InitializeArrays is true.
        /// BestLapSameClassOpponent is never created by a constructor.
        /// </summary>
        [Hidden]
        public Opponent BestLapOpponent { get; internal set; }

        [Hidden]
        public Opponent BestLapSameClassOpponent { get; internal set; }

        /// <summary>
        /// Both positions start at -1 rather than 0, so a new instance reads as having no best-lap
        /// opponent position.
        /// </summary>
        public int BestLapOpponentPosition { get; internal set; } = -1;
        public int BestLapOpponentSameClassPosition { get; internal set; } = -1;
        public double TrackLength { get; internal set; }

        [Hidden]
        public double ReportedTrackLength { get; internal set; }

        /// <summary>
        /// The only property with a public setter, so code outside the assembly can assign it.
        /// </summary>
        [Computed]
        public double TrackPositionMeters { get; set; }
        public string FuelUnit { get; internal set; }
        public double OrientationPitch { get; internal set; }
        public double OrientationYaw { get; internal set; }
        public double OrientationRoll { get; internal set; }
        public double OrientationRollAcceleration { get; internal set; }
        public double OrientationPitchAcceleration { get; internal set; }
        public double OrientationYawAcceleration { get; internal set; }
        public double OrientationYawVelocity { get; internal set; }
        /// <summary>
        /// The three acceleration axes are nullable, so null means no reading, while the
        /// orientation values above default to 0.
        /// </summary>
        public double? AccelerationSway { get; internal set; }
        public double? AccelerationSurge { get; internal set; }
        public double? AccelerationHeave { get; internal set; }
        public double GlobalAccelerationG { get; internal set; }
        public double ERSMax { get; internal set; }
        public double ERSStored { get; internal set; }
        public double ERSPercent { get; internal set; }
        /// <summary>
        /// Lap validity is held both as IsLapValid, not exposed, and LapInvalidated. Nothing here
        /// keeps the two consistent.
        /// </summary>
        [DoNotExpose]
        public bool IsLapValid { get; internal set; }
        public bool LapInvalidated { get; internal set; }

        [DoNotExpose]
        public double? EstimatedFuelRemaingLaps { get; internal set; }
        public double SessionOdo { get; internal set; }
        public double SessionOdoLocalUnit { get; internal set; }
        public double StintOdo { get; internal set; }
        public double StintOdoLocalUnit { get; internal set; }

        public double InstantConsumption_L100KM { get; internal set; }
        public double InstantConsumption_MPG_UK { get; internal set; }
        public double InstantConsumption_MPG_US { get; internal set; }
        public int TurnIndicatorLeft { get; internal set; }
        public int TurnIndicatorRight { get; internal set; }
        public string PlayerName { get; internal set; }
        public bool Spectating { get; internal set; }
        public int CarSettings_FuelAlertActive { get; internal set; }
        public int CarSettings_FuelAlertEnabled { get; internal set; }
        public double CarSettings_FuelAlertLaps { get; internal set; }
        [DoNotExpose]
        public double CarSettings_FuelAlertFuelRemainingLaps { get; internal set; }
        [DoNotExpose]
        public double Redline { get; internal set; }
        public int EngineMap { get; internal set; }

        public int SpotterCarLeft { get; internal set; }
        public double SpotterCarLeftDistance { get; internal set; }
        public int SpotterCarRight { get; internal set; }
        public double SpotterCarRightDistance { get; internal set; }
        public double SpotterCarLeftAngle { get; internal set; }
        public double SpotterCarRightAngle { get; internal set; }
        [DoNotExpose]
        public double OrientationYawWorld { get; internal set; }
        public double TrackPositionPercent { get; internal set; }
        public int EngineIgnitionOn { get; internal set; }
        public int EngineStarted { get; internal set; }
        [DoNotExpose]
        public List<LapHistoryEntry> SessionLapHistory { get; internal set; }
        [DoNotExpose]
        public ReadOnlyCollection<SectorHistoryEntry> SectorDetails { get; internal set; }
        /// <summary>
        /// Starts empty for every instance, so callers can enumerate these split lists before any
        /// data arrives.
        /// </summary>
        public List<BestOpponentSplit> BestSessionSplits { get; internal set; } = new List<BestOpponentSplit>();
        public List<BestOpponentSplit> BestSessionSplitsPlayerClass { get; internal set; } = new List<BestOpponentSplit>();
        public double CarSettings_CurrentGearRedLineRPM { get; internal set; }

        [Hidden, Computed]
        public double DraftEstimate { get; internal set; }
        [Hidden, Computed]
        public TimeSpan GuessedElaspedGameTime { get; internal set; }

        /// <summary>
        /// Not created by either constructor, so it is null until assigned.
        /// </summary>
        [DoNotExpose]
        public CarSettings CarSettings { get; internal set; }
        /// <summary>
        /// Null means the sector count is unknown, as opposed to 0.
        /// </summary>
        public int? SectorsCount { get; internal set; }
        public int PlayerLeaderboardPosition { get; internal set; }
        public bool HasMultipleClassOpponents { get; internal set; }
        public bool IsSessionRestart { get; internal set; }
        public bool? PushToPassActive { get; internal set; }
        /// <summary>
        /// The pit limiter speed is nullable in both forms, so null marks it as not available.
        /// </summary>
        [DoNotExpose]
        public double? PitLimiterSpeedMs { get; internal set; }
        public double? PitLimiterSpeed { get; internal set; }

        public string CarClass { get; internal set; } = "";
        /// <summary>
        /// Leaves every property at its type default apart from those with initializers. This also
        /// lets a serializer create an instance without unit settings.
        /// </summary>
        public StatusDataBase()
        {

        }

        /// <summary>
        /// CurrentGameUnitSettings is dereferenced right away, so it must be non-null. The unit
        /// strings are set whatever InitializeArrays is.
        /// </summary>
        public StatusDataBase(bool InitializeArrays, GameUnitSettings CurrentGameUnitSettings)
        {
            // Tyre and oil pressure share one source, so both report the same LocalPressureUnit
            // name.
            TyrePressureUnit = CurrentGameUnitSettings.LocalPressureUnit.ToString();
            OilPressureUnit = CurrentGameUnitSettings.LocalPressureUnit.ToString();
            TemperatureUnit = CurrentGameUnitSettings.LocalTemperatureUnit.ToString();

            FuelUnit = CurrentGameUnitSettings.LocalFuelUnit.ToString();
            // Only LocalSpeedUnit.KMH gives "KMH". Any other value of the setting gives "MPH".
            SpeedLocalUnit = CurrentGameUnitSettings.LocalSpeedUnit == LocalSpeedUnit.KMH ? "KMH" : "MPH";

            // When false, reference properties such as CarCoordinates, FeedbackData and
            // SectorDetails stay null, and callers must allow for that.
            if (InitializeArrays)
            {
                CarCoordinates = new double[3];
                BestLapOpponent = new Opponent();
                FeedbackData = new FeedbackData();
                // Wraps a new list that no other code holds, so this read-only view stays empty
                // until the property is replaced.
                SectorDetails = new List<SectorHistoryEntry>().AsReadOnly();
                SessionLapHistory = new List<LapHistoryEntry>();
                CarCoordinates = new double[3];
                RelativeCarCoordinates = new double[3];
                // With InitializeArrays true, MaxRpm starts at 8000 rather than 0 and PlayerName
                // starts as "ME".
                MaxRpm = 8000;
                Gear = "N";
                PlayerName = "ME";
            }
        }



        /// <summary>
        /// True when IsInPit, IsInPitLane or PitLimiterOn is above zero. Zero or negative values in
        /// all three give false.
        /// </summary>
        public bool IsPitlimiterOrPitLane()
        {
            return IsInPit > 0 || IsInPitLane > 0 || PitLimiterOn > 0;
        }
    }
}
