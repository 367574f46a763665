/*
 * Carries one dashboard frame: readers fill the fields they support and publish the object through
 * MSGActionDel. Text fields hold values already formatted for display, while numeric fields hold
 * raw readings. Anything a reader does not set stays null or zero, so consumers must expect gaps.
 * The ETS2 reader below reuses one instance and fills only speed, RPM, max RPM and gear.
 */
namespace CyneMexTool
{
    /// <summary>
    /// 仪表盘数据，由各游戏读取器填写后通过 MSGActionDel.SetRegionMSG 发出
    /// </summary>
    public class PluginDateModel
    {
        public string Surname;
        /// <summary>
        /// Display text; the ETS2 reader writes whole km/h, so for example 25 m/s becomes "90".
        /// </summary>
        public string Speed;
        public string RPM;
        /// <summary>
        /// Text such as "R", "N" or a gear number, as the ETS2 reader formats it.
        /// </summary>
        public string Gear;
        public string EngineMode;
        public string TC1;
        public string TC2;
        public string ABS;
        public int flag;
        public int GamePaused;
        public int CurrentNumber;
        public int RemainingNumber;
        public string isEngineLimiterOn;
        /// <summary>
        /// Null until a reader assigns an array; its length is not fixed here.
        /// </summary>
        public float[] TyreTempM;
        public float fuelRemaining;
        public float LapTimeCurrentSelf;
        public string LastLapTime;
        public string CurrentLaptime;
        public string BestLapTime;
        public string LapSpeedDifference;
        public int LapNumber;
        public int Number;
        public int Ranking;
        public double SessionTimeDuration;
        public long CurrentCircleTimeComparison;
        public string MaxRPM;
        public float TCLevel;
        public float ABSLevel;
        public int PitLimiterOn;
        public int PitState;
        public float frontBrakeBias;
        public string fuelMix;
        public float fuelRemainingLaps;
        public float FuelPerLap;
        public int DRSAllow;
        public int DRSOpen;
        public float ersStoreEnergy;
        public float ERSStoreEnergyPercent;
        public float ersDeployedThisLap;
        public int ersDeployMode;

        public string LeftFontTirePressure;
        public string RightFontTirePressure;
        public string LeftBackTirePressure;
        public string RightBackTirePressure;
        public string LeftFontTireResidue;
        public string RightFontTireResidue;
        public string LeftBackTireResidue;
        public string RightBackTireResidue;
        public string TireWearLeftFont;
        public string TireWearRightFont;
        public string TireWearLeftBack;
        public string TireWearRightBack;
        /// <summary>
        /// The four tyre objects are null until a reader creates them.
        /// </summary>
        public TireTemperature LeftFontTyre;
        public TireTemperature RightFontTyre;
        public TireTemperature LeftBackTyre;
        public TireTemperature RightBackTyre;
    }

    /// <summary>
    /// 轮胎内、中、外温度
    /// </summary>
    public class TireTemperature
    {
        public float Left;
        public float Center;
        public float Right;
    }
}
