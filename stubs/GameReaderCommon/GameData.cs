// Stand-in for the GameReaderCommon SDK (SimHub-style game reader pieces): the game data, unit settings and leaderboard types the opponents computation uses.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using GameTelemetering.Utils.ComputeOpponents;

namespace GameReaderCommon
{
    /// <summary>The raw data type of a generic game.</summary>
    public class GameData
    {
    }

    /// <summary>The current and the previous status of a game.</summary>
    public class GameData<T>
    {
        public StatusData<T> NewData { get; set; }
        public StatusData<T> OldData { get; set; }
        public StatusData<T> GameNewData => NewData;
        public StatusData<T> GameOldData => OldData;
    }

    public enum LocalPressureUnit { Bar, Psi, KPa }
    public enum LocalTemperatureUnit { Celsius, Fahrenheit }
    public enum LocalFuelUnit { Liters, Gallons }
    public enum LocalSpeedUnit { KMH, MPH }

    public class GameUnitSettings
    {
        public LocalPressureUnit LocalPressureUnit { get; set; }
        public LocalTemperatureUnit LocalTemperatureUnit { get; set; }
        public LocalFuelUnit LocalFuelUnit { get; set; }
        public LocalSpeedUnit LocalSpeedUnit { get; set; }
    }

    /// <summary>The best split of a sector and the car that drove it.</summary>
    public class BestOpponentSplit
    {
        public Opponent Opponent { get; set; }
        public TimeSpan SplitTime { get; set; }
        public int OpponentIndex { get; set; }
        public string OpponentId { get; set; }
        public int SectorIndex { get; set; }
    }

    public class LeaderboardCarClassDescription
    {
    }

    public class LapHistoryEntry
    {
    }

    public class CarManager
    {
    }

    public interface ITrackStatisticsProvider
    {
    }

    public enum LeaderBoardGapMode
    {
    }

    /// <summary>Annotations of exposed properties; nothing reads them.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ComputedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class HiddenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ExposeAliasAttribute : Attribute
    {
        public ExposeAliasAttribute(string alias)
        {
        }
    }

    public class UDPChecker
    {
        /// <summary>Whether a UDP listener of this machine already holds the port.</summary>
        public bool IsBusy(int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == port);
        }
    }
}

namespace GameReaderCommon.Feedback
{
    /// <summary>Values for motion and vibration feedback, per wheel in front-left, front-right, rear-left, rear-right order.</summary>
    public class FeedbackData
    {
        public double DefaultMaxSpeed { get; set; }
        public double GroundSpeed { get; set; }
        public double[] SuspensionVelocity { get; } = new double[4];
        public double[] WheelRPS { get; } = new double[4];

        /// <summary>The length of a velocity vector.</summary>
        public static double ToSpeed(float[] velocity)
        {
            return Math.Sqrt(velocity.Sum(v => (double)v * v));
        }
    }
}

namespace GameReaderCommon.GameSettings.Car
{
    public class CarSettings
    {
    }
}
