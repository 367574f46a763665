namespace GameTelemetering.ShareMedelInterface
{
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

    public struct TireData<T>
    {
        public T FrontLeft;
        public T FrontRight;
        public T RearLeft;
        public T RearRight;
    }

    public struct Sectors<T>
    {
        public T Sector1;
        public T Sector2;
    }

    public struct RaceDuration<T>
    {
        public T Race1;
    }

    public struct TireTemperature<T>
    {
        public T Left;
        public T Center;
        public T Right;
    }

    public struct TireTempInformation
    {
        public TireTemperature<float> CurrentTemp;
    }

    public struct BrakeTemp
    {
        public float CurrentTemp;
    }

    public struct DRS
    {
        public int Equipped;
        public int Available;
        public int Engaged;
    }

    public struct CarDamage
    {
        public float Engine;
        public float Transmission;
    }

    public struct AidSettings
    {
        public int Abs;
        public int Tc;
    }

    public struct PitMenuState
    {
        public int Fuel;
    }

    public struct Flags
    {
        public int Yellow;
        public int Blue;
        public int Black;
        public int Green;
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
    }

    public struct DriverData
    {
        public int CompletedLaps;
        public Sectors<float> SectorTimePreviousSelf;
        public int Place;
        public Vector3<float> Position;
        public Vector3<float> worldForwardDir;
        public Vector3<float> radianAngle;
        public DriverInfo DriverInfo;
    }

    public struct PlayerData
    {
        public Vector3<double> Position;
        public Vector3<double> Velocity;
        public Vector3<double> LocalVelocity;
        public Vector3<double> Acceleration;
        public Vector3<double> LocalAcceleration;
        public Vector3<double> Orientation;
        public Vector3<double> Rotation;
        public Vector3<double> AngularVelocity;
        public Vector3<double> AngularAcceleration;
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
