// Stand-in for the GameReaderCommon SDK (SimHub-style game reader pieces): the simple game manager, shared-memory reader and geometry helpers the WRC readers use.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using GameReaderCommon.Feedback;
using GameTelemetering.Utils.ComputeOpponents;

namespace GameReaderCommon
{
    /// <summary>A game manager over one data reader: the current and previous sample, and what the game reports.</summary>
    public abstract class SimpleGameManagerBase<TRaw, TReader>
    {
        protected TReader datareader;
        protected GameData<TRaw> data = new GameData<TRaw>();

        protected StatusData<TRaw> NewData => data.NewData;
        protected StatusData<TRaw> OldData => data.OldData;

        public abstract void Exit();
        public abstract bool? GD_PushToPassActive();
        protected abstract double? GD_AccelerationSway();
        protected abstract double? GD_AccelerationHeave();
        protected abstract double? GD_AccelerationSurge();
        protected abstract double GD_OrientationPitch();
        protected abstract double GD_OrientationRoll();
        protected abstract double GD_OrientationYaw();
        protected abstract double GD_MaxRpm();
        protected abstract double GD_Rpms();
        protected abstract double GD_SpeedKmh();
        protected abstract FeedbackCapabilities GD_GetFeedbackCapabilities();
        protected abstract FeedbackData GD_FeedbackData();
        protected abstract string GD_Gear();
        public abstract TRaw GetDataSample();
        public abstract bool IsGameInRace();
        protected abstract TRaw GetNewRawData();
        protected abstract bool IsGameInMenus();
        protected abstract bool IsGamePaused();
        protected abstract bool IsGameRunning();
        protected abstract void PreParseData();
    }

    /// <summary>Reads a struct from a named map; Start keeps trying to open the map until the game has made it.</summary>
    public class SharedMemoryReader<T> : IDisposable where T : struct
    {
        private readonly string mapName;
        private MemoryMappedFile map;
        private bool disposed;
        private bool read;

        public SharedMemoryReader(string mapName)
        {
            this.mapName = mapName;
        }

        /// <summary>Whether the last sample that Data() handed out was read from the map.</summary>
        public bool IsRunning => read;

        public void Start()
        {
            new Thread(() =>
            {
                while (!disposed && map == null)
                {
                    try
                    {
                        map = MemoryMappedFile.OpenExisting(mapName);
                    }
                    catch (FileNotFoundException)
                    {
                        Thread.Sleep(500);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The map's current content, or an empty struct while the map is not open.</summary>
        public T Data()
        {
            var current = map;
            read = current != null;
            if (!read) return default;
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            using (var stream = current.CreateViewStream(0, bytes.Length)) stream.Read(bytes, 0, bytes.Length);
            return PacketUtilities.ConvertToPacket<T>(bytes);
        }

        public void Dispose()
        {
            disposed = true;
            map?.Dispose();
            map = null;
        }
    }

    public static class SharedMemoryHelper
    {
        /// <summary>Gives every fixed-size array field of the boxed struct an array of its size, so that a sample can be read.</summary>
        public static void FillSharedMemory(ref object data)
        {
            foreach (var field in data.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var marshal = field.GetCustomAttribute<MarshalAsAttribute>();
                if (field.FieldType.IsArray && marshal != null && field.GetValue(data) == null)
                {
                    field.SetValue(data, Array.CreateInstance(field.FieldType.GetElementType(), marshal.SizeConst));
                }
            }
        }
    }

    /// <summary>A mutable three-component vector.</summary>
    public class Vector3
    {
        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>Scales the vector to length 1; a zero vector stays as it is.</summary>
        public void Normalize()
        {
            var length = Math.Sqrt(X * X + Y * Y + Z * Z);
            if (length == 0) return;
            X /= length;
            Y /= length;
            Z /= length;
        }

        public static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    public static class GeometryUtilities
    {
        public static double RadianToDegree(double radians) => radians * 180.0 / Math.PI;
    }

    /// <summary>Annotations of raw data and game values; nothing reads them.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RawIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class NotAvailableAttribute : Attribute
    {
    }
}

namespace GameReaderCommon.Feedback
{
    /// <summary>Which feedback values a game gives.</summary>
    public class FeedbackCapabilities
    {
        public bool Gear { get; set; }
        public bool RPM { get; set; }
        public bool Speed { get; set; }
        public bool SuspensionVelocity { get; set; }
        public bool WheelsRPS { get; set; }
        public bool Sway { get; set; }
        public bool GroundSpeed { get; set; }
    }
}
