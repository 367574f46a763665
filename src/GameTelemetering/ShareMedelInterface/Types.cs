/*
 * Small value types that group the fields of SharedMedel. They include generic containers for
 * three-axis vectors, per-wheel values, three sectors and three races. They also include records
 * for temperatures, aids, flags, damage, the pit menu, driver data and player data. All are
 * structs, so nesting them in SharedMedel copies their fields by value; only the byte array fields
 * in DriverInfo are references and stay shared between copies. The generic ones take the element
 * type as a parameter, so one shape serves float, double or int fields.
 */
namespace GameTelemetering.ShareMedelInterface
{
    /// <summary>
    /// rF2 fills a Vector3&lt;double&gt; from rF2Vec3 component by component: x to X, y to Y and z
    /// to Z.
    /// </summary>
    public struct Vector3<T>
    {
        public T X;
        public T Y;
        public T Z;
    }

    public struct Orientation<T>
    {
        public T Pitch;
        public T Yaw;
        public T Roll;
    }

    /// <summary>
    /// T varies by field: float for most per-wheel values, int for TireFlatspot and TireOnMtrl, and
    /// double for suspension values and the camber in PlayerData.
    /// </summary>
    public struct TireData<T>
    {
        public T FrontLeft;
        public T FrontRight;
        public T RearLeft;
        public T RearRight;
    }

    /// <summary>
    /// rF2 writes its three sector flag entries into Sector1 to Sector3 in index order 0, 1, 2.
    /// </summary>
    public struct Sectors<T>
    {
        public T Sector1;
        public T Sector2;
        public T Sector3;
    }

    /// <summary>
    /// Three per-race slots; T is int in both SharedMedel uses, laps and minutes.
    /// </summary>
    public struct RaceDuration<T>
    {
        public T Race1;
        public T Race2;
        public T Race3;
    }

    /// <summary>
    /// Three readings across one tyre, nested inside TireTempInformation as CurrentTemp.
    /// </summary>
    public struct TireTemperature<T>
    {
        public T Left;
        public T Center;
        public T Right;
    }

    public struct TireTempInformation
    {
        /// <summary>
        /// The current readings sit beside single optimal, cold and hot reference values for
        /// comparison.
        /// </summary>
        public TireTemperature<float> CurrentTemp;
        public float OptimalTemp;
        public float ColdTemp;
        public float HotTemp;
    }

    public struct BrakeTemp
    {
        public float CurrentTemp;
        public float OptimalTemp;
        public float ColdTemp;
        public float HotTemp;
    }

    public struct DRS
    {
        public int Equipped;
        public int Available;
        public int NumActivationsLeft;
        public int Engaged;
    }

    public struct PushToPass
    {
        public int Available;
        public int Engaged;
        public int AmountLeft;
        public float EngagedTimeLeft;
        public float WaitTimeLeft;
    }

    public struct CutTrackPenalties
    {
        public int DriveThrough;
        public int StopAndGo;
        public int PitStop;
        public int TimeDeduction;
        public int SlowDown;
    }

    public struct CarDamage
    {
        public float Engine;
        public float Transmission;
        public float Aerodynamics;
        public float Suspension;
        public float Unused1;
        public float Unused2;
        public float LastImpactET;
    }

    /// <summary>
    /// Abs and Tc are floats while the rest are ints; rF2 stores whole byte values in the floats.
    /// </summary>
    public struct AidSettings
    {
        public float Abs;
        public float Tc;
        public int Esp;
        public int Countersteer;
        public int Cornering;
    }

    public struct PitMenuState
    {
        public int Preset;
        public int Penalty;
        public int Driverchange;
        public int Fuel;
        public int FrontTires;
        public int RearTires;
        public int FrontWing;
        public int RearWing;
        public int Suspension;
        public int ButtonTop;
        public int ButtonBottom;
    }

    public struct Flags
    {
        public int Yellow;
        public int Blue;
        public int Black;
        public int Green;
        public int White;
        public int BlackAndWhite;
        public int Checkered;
        /// <summary>
        /// Nested Sectors&lt;int&gt;; rF2 widens each signed-byte sector flag to int here.
        /// </summary>
        public Sectors<int> SectorYellow;
    }

    public struct DriverInfo
    {
        public int SlotId;
        public int CarClassRaw;
        public int ClassPerformanceIndex;
        public int DrivetrainTypeRaw;
        public int NumCylinders;
        public int CarTypeRaw;
        public int Unused1;
        public int Unused2;
        public int CarNumber;
        /// <summary>
        /// Reference fields: copying a DriverInfo, or any struct holding one, shares these arrays.
        /// </summary>
        public byte[] Name;
        public byte[] CarClassName;
        public int ClassId;
        public int ModelId;
        public int TeamId;
        public int LiveryId;
        public int ManufacturerId;
        public int UserId;
        public int EngineType;
    }

    public struct DriverData
    {
        public int CompletedLaps;
        public Sectors<float> SectorTimePreviousSelf;
        public int Place;
        public Vector3<float> Position;
        public Vector3<float> worldForwardDir;
        public Vector3<float> radianAngle;
        /// <summary>
        /// Held by value, so each DriverData carries its own copy of the numeric DriverInfo fields.
        /// </summary>
        public DriverInfo DriverInfo;
        public int PlaceClass;
        public int CurrentLap;
        public int CurrentLapValid;
        public int TrackSector;
        public float LapDistance;
        public float LapTimeCurrentSelf;
        public Sectors<float> SectorTimeCurrentSelf;
        public Sectors<float> SectorTimeBestSelf;
        public float TimeDeltaFront;
        public float TimeDeltaBehind;
        public int PitStopStatus;
        public int InPitlane;
        public int NumPitstops;
        public CutTrackPenalties Penalties;
        public float CarSpeed;
        public int TireTypeFront;
        public int TireTypeRear;
        public int TireSubtypeFront;
        public int TireSubtypeRear;
        public float BasePenaltyWeight;
        public float AidPenaltyWeight;
        public int DrsState;
        public int PtpState;
        public int PenaltyType;
        public int PenaltyReason;
        public int EngineState;
        public int Unused1;
        public float Unused2;
        public float Unused3;
    }

    public struct PlayerData
    {
        public int GameSimulationTicks;
        public double GameSimulationTime;
        /// <summary>
        /// A single byte, copied as-is from the rF2 player scoring entry.
        /// </summary>
        public byte Flag;
        public Vector3<double> Position;
        public Vector3<double> Velocity;
        /// <summary>
        /// The only vector here that the rF2 reader fills, from telemetry mLocalVel.
        /// </summary>
        public Vector3<double> LocalVelocity;
        public Vector3<double> Acceleration;
        public Vector3<double> LocalAcceleration;
        public Vector3<double> Orientation;
        public Vector3<double> Rotation;
        public Vector3<double> AngularVelocity;
        public Vector3<double> AngularAcceleration;
        public Vector3<double> LocalAngularVelocity;
        public Vector3<double> LocalGforce;
        public double SteeringForce;
        public double SteeringForcePercentage;
        public double EngineTorque;
        public double CurrentDownforce;
        public double Voltage;
        public double ErsLevel;
        public TireData<double> Camber;
        public TireData<double> RideHeight;
        public double FrontWingHeight;
        public double FrontRollAngle;
        public double RearRollAngle;
        public double FrontRideHeight;
        public double Unused1;
        public TireData<double> SuspensionDeflection;
        public TireData<double> SuspensionVelocity;
        public double ThirdSpringSuspensionDeflectionFront;
        public double ThirdSpringSuspensionVelocityFront;
        public double ThirdSpringSuspensionDeflectionRear;
        public double ThirdSpringSuspensionVelocityRear;
        public double SuspensionTravelMetersFrontLeft;
        public double SuspensionTravelMetersFrontRight;
        public double SuspensionTravelMetersRearLeft;
        public double SuspensionTravelMetersRearRight;
        public double PowerMguK;
        public double TorqueMguK;
        public double PowerMguH;
        public double Accel;
    }
}
