// Stand-in for the Assetto Corsa Competizione variant of the shared-memory reader library: ACC's graphics layout; physics and static info share AC's layout as far as the fields used.
using System;
using System.Runtime.InteropServices;
using AssettoCorsaSharedMemory;

namespace ACCorsaSharedMemory
{
    public enum AC_STATUS
    {
        AC_OFF = 0,
        AC_REPLAY = 1,
        AC_LIVE = 2,
        AC_PAUSE = 3,
    }

    public enum ACC_FLAG
    {
        ACC_NO_FLAG = 0,
        ACC_BLUE_FLAG = 1,
        ACC_YELLOW_FLAG = 2,
        ACC_BLACK_FLAG = 3,
        ACC_WHITE_FLAG = 4,
        ACC_CHECKERED_FLAG = 5,
        ACC_PENALTY_FLAG = 6,
        ACC_GREEN_FLAG = 7,
        ACC_ORANGE_FLAG = 8,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Graphics
    {
        public int PacketId;
        public AC_STATUS Status;
        public int Session;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string CurrentTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string LastTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string BestTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string Split;
        public int CompletedLaps;
        public int Position;
        public int iCurrentTime;
        public int iLastTime;
        public int iBestTime;
        public float SessionTimeLeft;
        public float DistanceTraveled;
        public int IsInPit;
        public int CurrentSectorIndex;
        public int LastSectorTime;
        public int NumberOfLaps;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string TyreCompound;
        public float ReplayTimeMultiplier;
        public float NormalizedCarPosition;
        public int ActiveCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60 * 3)] public float[] CarCoordinates;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)] public int[] CarID;
        public int PlayerCarID;
        public float PenaltyTime;
        public ACC_FLAG Flag;
        public int Penalty;
        public int IdealLineOn;
        public int IsInPitLane;
        public float SurfaceGrip;
        public int MandatoryPitDone;
        public float WindSpeed;
        public float WindDirection;
        public int IsSetupMenuVisible;
        public int MainDisplayIndex;
        public int SecondaryDisplayIndex;
        public int TC;
        public int TCCut;
        public int EngineMap;
        public int ABS;
        public float FuelXLap;
        public int RainLights;
        public int FlashingLights;
        public int LightsStage;
        public float ExhaustTemperature;
        public int WiperLV;
        public int DriverStintTotalTimeLeft;
        public int DriverStintTimeLeft;
        public int RainTyres;
        public int SessionIndex;
        public float UsedFuel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)] public string DeltaLapTime;
        /// <summary>
        /// ACC's published graphics page continues past iDeltaLapTime with EstimatedLapTime,
        /// isValidLap and more fields. This stub's struct stops here, so Marshal.SizeOf covers only
        /// these fields and the later ones are never read.
        /// </summary>
        public int IDeltaLapTime;
    }

    public class PhysicsEventArgs : EventArgs
    {
        public PhysicsEventArgs(Physics physics) => Physics = physics;
        public Physics Physics { get; }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public GraphicsEventArgs(Graphics graphics) => Graphics = graphics;
        public Graphics Graphics { get; }
    }

    public class StaticInfoEventArgs : EventArgs
    {
        public StaticInfoEventArgs(StaticInfo staticInfo) => StaticInfo = staticInfo;
        public StaticInfo StaticInfo { get; }
    }

    public class AssettoCorsa : SharedMemoryReader<Graphics, PhysicsEventArgs, GraphicsEventArgs, StaticInfoEventArgs>
    {
        public AssettoCorsa() : base(p => new PhysicsEventArgs(p), g => new GraphicsEventArgs(g), s => new StaticInfoEventArgs(s))
        {
        }
    }
}
