/*
 * Reads racing-game telemetry through the ACCorsaSharedMemory reader and turns it into hardware
 * signals and display data. Static info sets track, maximum RPM and car model; graphics updates
 * store lap times, aid levels, the flag and session status. Each physics update drives the ABS, TC
 * and wheel-lock signals sent through USBConnectHelper, then DataParser fills sharedMedel and
 * pluginDateModel. A background loop adds a per-car offset from a JSON lookup table to the brake
 * bias the physics handler records. StopGet uses the reader created in StartGet, so StartGet must
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using NLog;
using WoteverCommon;
using WoteverCommon.Extensions;
using ACCorsaSharedMemory;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.ShareMedelInterface;
using CyneMexTool;

namespace GameTelemetering.GameLogic.ACC
{
    /// <summary>
    /// ACC游戏数据获取
    /// </summary>
	public class AssettoCorsaCompetizionePacket
	{
		private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

		private AssettoCorsa ac;
		private SharedMedel sharedMedel;
		private USBConnectHelper _helper;
		private Thread thread = null;
		private bool bl_ABSTCThread = false;
		private AC_STATUS aC_STATUS;
		/// <summary>
		/// Stop flag for the brake bias loop, set by StopGet.
		/// </summary>
		private bool bl_isStopBrakeBias = false;
		/// <summary>
		/// Brake bias times 100, written on each physics update; while it is zero the brake bias
		/// loop skips the lookup.
		/// </summary>
		private float db_brake;
		/// <summary>
		/// Last flag from a graphics update; DataParser turns it into a number for the display.
		/// </summary>
		private ACC_FLAG flags;
        #region 变量赋值
        /// <summary>
        /// Set from static info; while empty the brake bias loop writes nothing.
        /// </summary>
        private string CarName = "";
		/// <summary>
		/// Per-car brake bias offsets from the lookup table; lookups lower-case the car model, so
		/// only lower-case keys can match.
		/// </summary>
		Dictionary<string, double> entries = new Dictionary<string, double>();
		/// <summary>
		/// Wheel angular speed below which a wheel counts as locked, parsed with en-US decimals; a
		/// missing app setting gives null and so 0.
		/// </summary>
		float MyLockDiffACC = Convert.ToSingle(GetAppConfig("MyLockDiffACC"), new CultureInfo("en-US"));
		/// <summary>
		/// The physics Abs value must exceed this before the ABS signal turns on.
		/// </summary>
		float MyAbsDiffACC = Convert.ToSingle(GetAppConfig("MyAbsDiffACC"), new CultureInfo("en-US"));
		/// <summary>
		/// Session status from graphics updates; ABS and TC only turn on while it is AC_LIVE.
		/// </summary>
		private AC_STATUS Status;
		private int ActionCar;
		/// <summary>
		/// Last ABS state sent, so an off message follows an on message once rather than on every
		/// frame.
		/// </summary>
		private bool bl_ABS;

		/// <summary>
		/// Display model reused across updates; written by the update handlers and the brake bias
		/// loop and handed to SetRegionMSG.
		/// </summary>
		private PluginDateModel pluginDateModel = new PluginDateModel();
		#endregion

		public AssettoCorsaCompetizionePacket(USBConnectHelper helper)
		{
			this._helper = helper;
		}

		public void StartGet()
		{
			_logger.Trace("启动AssettoCorsa");
			ac = new AssettoCorsa();
			ac.PhysicsInterval = 55;

			// Handlers are attached before Start so updates from the first read reach them.
			ac.PhysicsUpdated += ac_PhysicsUpdated;
			ac.GraphicsUpdated += ac_GraphicsUpdated;
			ac.StaticInfoUpdated += ac_StaticInfoUpdated;
			ac.Start();

			// Cleared so the brake bias loop runs again when StartGet follows a StopGet.
			bl_isStopBrakeBias = false;
			// A background thread does not keep the process alive after the main thread ends.
			thread = new Thread(OnACCBrakeBias);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// ACC刹车偏差
		/// </summary>
		private void OnACCBrakeBias()
		{
			// The table is loaded each time the loop starts, from a path under the current
			// directory rather than the executable's folder.
			LoadFile(Directory.GetCurrentDirectory() + @"\LookupTables\" + @"AssettoCorsaCompetizione.BrakeBiasCorrection.json");
			while (!bl_isStopBrakeBias)
			{
				if (CarName.Length > 0 && db_brake !=0)
				{
					double value = GetValueOrDefault(CarName, db_brake);
					pluginDateModel.frontBrakeBias = Convert.ToSingle(value, new CultureInfo("en-US")); 
				}
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Adds the car's table offset to the given bias; e.g. a bias of 58 with an entry of -5
		/// gives 53, and an unknown car adds 0.
		/// </summary>
		public double GetValueOrDefault(string carModel, double value)
		{
			return value + entries.GetValueOrDefault(carModel.ToLower(), 0);
		}

		protected void LoadFile(string filename)
		{
			// Cleared first so a missing or unreadable file leaves no offsets from an earlier
			// load.
			entries.Clear();

			if (File.Exists(filename))
			{
				try
				{
					entries = filename.FromJsonFile<Dictionary<string, double>>();
				}
				catch
				{
					// Ignore this exception and just keep the list empty.
				}
			}
			else
			{
				// A missing table is created as an empty file, and entries stays empty for this
				// run.
				File.Create(filename).Dispose();
			}
		}

		private void OnABSandTC()
		{
			while (!bl_ABSTCThread)
			{
				Thread.Sleep(500);
			}
		}

		public void StopGet()
		{
			// Setting the flag first lets the loop see it even if it is between sleeps.
			bl_isStopBrakeBias = true;
			_logger.Trace("停止AssettoCorsa");
			ac.PhysicsUpdated -= ac_PhysicsUpdated;
			ac.GraphicsUpdated -= ac_GraphicsUpdated;
			ac.StaticInfoUpdated -= ac_StaticInfoUpdated;
			ac.Stop();
			if (thread != null)
			{
				thread.Abort();
			}
			GC.Collect(); GC.WaitForPendingFinalizers(); GC.Collect();
		}
        #region ACC数据解析

        #region 静态数据
        public void ac_StaticInfoUpdated(object sender, ACCorsaSharedMemory.StaticInfoEventArgs e)
        {
            sharedMedel.MapName = e.StaticInfo.Track;
            sharedMedel.MaxEngineRps = e.StaticInfo.MaxRpm;
            CarName = e.StaticInfo.CarModel;
			// Above 1000 RPM the shared percentage-display flag is turned on; this handler does
			// not turn it off.
			if (sharedMedel.MaxEngineRps > 1000)
			{
				CyneMexTool.Model.SystemParameter.blIsShowPercentage = true;
			}
        }
        #endregion

        #region 图表数据
        public void ac_GraphicsUpdated(object sender, ACCorsaSharedMemory.GraphicsEventArgs e)
        {
			flags = e.Graphics.Flag;
			// Times at or above this cutoff show as zero; e.g. 83456 ms becomes 01:23:456.
			TimeSpan time = TimeSpanFromMilliseconds(e.Graphics.iCurrentTime >= 214748300 ? 0 : e.Graphics.iCurrentTime);
			// Only the minutes, seconds and milliseconds parts are shown, so hours do not appear.
			pluginDateModel.CurrentLaptime = time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0') + ":" + time.Milliseconds.ToString().PadLeft(3, '0');
			// Milliseconds to seconds with two decimals; e.g. -1234 gives -1.23.
			pluginDateModel.LapSpeedDifference = (e.Graphics.IDeltaLapTime / 1000.0f).ToString("0.00", new CultureInfo("en-US"));
			aC_STATUS = e.Graphics.Status;
			// TC and ABS pass through their string form and en-US parsing, so decimals are read
			// the same under any locale.
			pluginDateModel.TCLevel = float.Parse(e.Graphics.TC.ToString(),new CultureInfo("en-US"));
            pluginDateModel.ABSLevel = float.Parse(e.Graphics.ABS.ToString(), new CultureInfo("en-US"));
			// Before any lap is completed the last lap shows zeros instead of the game's value.
			if (e.Graphics.CompletedLaps > 0)
			{
				pluginDateModel.LastLapTime = e.Graphics.LastTime;

			}
			else
			{
				pluginDateModel.LastLapTime = "00:00:000";
			}
			_logger.Debug("当前acc的TC值："+ e.Graphics.TC.ToString() + ",ABS等级："+ e.Graphics.ABS.ToString()+ ",Delta:"+ pluginDateModel.LapSpeedDifference + ",Delta换成前："+ e.Graphics.IDeltaLapTime.ToString());
			ActionCar =  e.Graphics.ActiveCars;
            Status = e.Graphics.Status;
		}
		protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
		{
			if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
			{
				return TimeSpan.MaxValue;
			}
			else
			{
				return TimeSpan.FromMilliseconds(milliseconds);
			}
		}
		#endregion

		#region 实时数据
		public void ac_PhysicsUpdated(object sender, ACCorsaSharedMemory.PhysicsEventArgs e)
		{
			#region ABS灯控制
			// While live with Abs above MyAbsDiffACC, on is resent every frame; otherwise off is
			// sent only if the last state was on. E.g. with a threshold of 0.5, 0.7 sends on and a
			// later 0.3 sends off once.
			if (Status == ACCorsaSharedMemory.AC_STATUS.AC_LIVE && e.Physics.Abs != 0 && e.Physics.Abs > MyAbsDiffACC)
			{
				bl_ABS = true;
				_helper.SendDataByType("ABS", bl_ABS);
			}
			else
			{
				if (bl_ABS)
				{
					bl_ABS = false;
					_helper.SendDataByType("ABS", bl_ABS);
					_logger.Debug("当前ABS序号1");
				}
			}
			#endregion

			#region TC灯控
			// TC is sent every frame; the checks below can send false again in the same frame, so
			// the last message wins.
			if (Status == ACCorsaSharedMemory.AC_STATUS.AC_LIVE && e.Physics.TC != 0)
			{
				_helper.SendDataByType("TC", true);
			}
			else
			{
				_helper.SendDataByType("TC", false);
			}
			// Below 30 km/h TC and ABS are forced off, with a 20 ms wait in this handler before
			// the ABS off message.
			if(e.Physics.SpeedKmh < 30)
            {
                _helper.SendDataByType("TC", false);
                if (bl_ABS)
                {
					Thread.Sleep(20);
					bl_ABS = false;
					_helper.SendDataByType("ABS", bl_ABS);
					_logger.Debug("当前ABS序号2");
				}
				
			}
			if (e.Physics.Abs == 0 && bl_ABS)
            {
				bl_ABS = false;
				_helper.SendDataByType("ABS", bl_ABS);
				_logger.Debug("当前ABS序号3");
			}
			if (e.Physics.TC == 0)
			{
				_helper.SendDataByType("TC", false);
			}
            #endregion

            #region lockG控制
            // Lock turns on above 20 km/h when any wheel spins slower than MyLockDiffACC and off
            // when all four are faster; e.g. with a threshold of 5, wheel speeds 40, 40, 3, 40 at
            // 60 km/h send on. At exactly 20 km/h, or with a wheel exactly at the threshold and
            // none below it, nothing is sent and the last state stays.
            if (e.Physics.SpeedKmh > 20f && (Math.Abs(e.Physics.WheelAngularSpeed[0]) < this.MyLockDiffACC || Math.Abs(e.Physics.WheelAngularSpeed[1]) < this.MyLockDiffACC || Math.Abs(e.Physics.WheelAngularSpeed[2]) < this.MyLockDiffACC || Math.Abs(e.Physics.WheelAngularSpeed[3]) < this.MyLockDiffACC))
			{
				_helper.SendDataByType("lock", true);
			}
			else if (e.Physics.SpeedKmh > 20f && Math.Abs(e.Physics.WheelAngularSpeed[0]) > this.MyLockDiffACC && Math.Abs(e.Physics.WheelAngularSpeed[1]) > this.MyLockDiffACC && Math.Abs(e.Physics.WheelAngularSpeed[2]) > this.MyLockDiffACC && Math.Abs(e.Physics.WheelAngularSpeed[3]) > this.MyLockDiffACC)
			{
				_helper.SendDataByType("lock", false);
			}
			else if (e.Physics.SpeedKmh < 20f)
			{
				_helper.SendDataByType("lock", false);
			}
            #endregion
            #region 

            // Display and shared data are filled only after this frame's signals are sent.
            DataParser(e);

            #endregion
        }
        /// <summary>
        /// 读取程序配置文件
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAppConfig(string key)
        {
            // AppSettings gives null for an absent key; the empty string is returned only when
            // reading the configuration throws.
            string value = "";
            try
            {
                value = ConfigurationManager.AppSettings[key];
            }
            catch (Exception ex)
            {
                Console.WriteLine("读取配置文件失败：" + ex);
            }

            return value;
        }
        #endregion

        #region 数据转换
        /// <summary>
        /// ACC数据转换
        /// </summary>
        /// <param name="e"></param>
        private void DataParser(PhysicsEventArgs e)
		{
			// Any exception in copying physics into sharedMedel is logged, and the display fields
			// after the catch are still filled from whatever sharedMedel holds.
			try
			{

				sharedMedel.PacketId = e.Physics.PacketId;
				sharedMedel.Gas = e.Physics.Gas;
				sharedMedel.Brake = e.Physics.Brake;
				sharedMedel.EngineRps = float.Parse(e.Physics.Rpms.ToString(), new CultureInfo("en-US"));
				sharedMedel.FuelCapacity = e.Physics.Fuel;
				sharedMedel.Gear = e.Physics.Gear;
				sharedMedel.SteerAngle = e.Physics.SteerAngle;
				sharedMedel.CarSpeed = e.Physics.SpeedKmh;

				// player is filled across several steps and stored in sharedMedel only near the
				// end of the try block.
				ShareMedelInterface.PlayerData player = new ShareMedelInterface.PlayerData();
				player.Velocity.X = e.Physics.Velocity[0];
				player.Velocity.Y = e.Physics.Velocity[1];
				player.Velocity.Z = e.Physics.Velocity[2];

				sharedMedel.Acc = e.Physics.AccG;

				// The four-wheel arrays are read in the order front-left, front-right, rear-left,
				// rear-right.
				ShareMedelInterface.TireData<float> tireData = new ShareMedelInterface.TireData<float>();
				tireData.FrontLeft = e.Physics.WheelSlip[0];
				tireData.FrontRight = e.Physics.WheelSlip[1];
				tireData.RearLeft = e.Physics.WheelSlip[2];
				tireData.RearRight = e.Physics.WheelSlip[3];
				sharedMedel.TireGrip = tireData;


				ShareMedelInterface.TireData<float> pressureData = new ShareMedelInterface.TireData<float>();
				pressureData.FrontLeft = e.Physics.WheelsPressure[0];
				pressureData.FrontRight = e.Physics.WheelsPressure[1];
				pressureData.RearLeft = e.Physics.WheelsPressure[2];
				pressureData.RearRight = e.Physics.WheelsPressure[3];
				sharedMedel.TirePressure = pressureData;


				ShareMedelInterface.TireData<float> loadData = new ShareMedelInterface.TireData<float>();
				loadData.FrontLeft = e.Physics.WheelLoad[0];
				loadData.FrontRight = e.Physics.WheelLoad[1];
				loadData.RearLeft = e.Physics.WheelLoad[2];
				loadData.RearRight = e.Physics.WheelLoad[3];
				sharedMedel.TireLoad = loadData;

				ShareMedelInterface.TireData<float> speedData = new ShareMedelInterface.TireData<float>();
				speedData.FrontLeft = e.Physics.WheelAngularSpeed[0];
				speedData.FrontRight = e.Physics.WheelAngularSpeed[1];
				speedData.RearLeft = e.Physics.WheelAngularSpeed[2];
				speedData.RearRight = e.Physics.WheelAngularSpeed[3];
				sharedMedel.TireRps = speedData;

				ShareMedelInterface.TireData<float> wearData = new ShareMedelInterface.TireData<float>();
				wearData.FrontLeft = e.Physics.TyreWear[0];
				wearData.FrontRight = e.Physics.TyreWear[1];
				wearData.RearLeft = e.Physics.TyreWear[2];
				wearData.RearRight = e.Physics.TyreWear[3];
				sharedMedel.TireWear = wearData;

				ShareMedelInterface.TireData<float> tyreDirtyLevelData = new ShareMedelInterface.TireData<float>();
				tyreDirtyLevelData.FrontLeft = e.Physics.TyreDirtyLevel[0];
				tyreDirtyLevelData.FrontRight = e.Physics.TyreDirtyLevel[1];
				tyreDirtyLevelData.RearLeft = e.Physics.TyreDirtyLevel[2];
				tyreDirtyLevelData.RearRight = e.Physics.TyreDirtyLevel[3];
				sharedMedel.TireDirt = tyreDirtyLevelData;

				ShareMedelInterface.TireData<float> tyreCoreTemperatureData = new ShareMedelInterface.TireData<float>();
				tyreCoreTemperatureData.FrontLeft = e.Physics.TyreCoreTemperature[0];
				tyreCoreTemperatureData.FrontRight = e.Physics.TyreCoreTemperature[1];
				tyreCoreTemperatureData.RearLeft = e.Physics.TyreCoreTemperature[2];
				tyreCoreTemperatureData.RearRight = e.Physics.TyreCoreTemperature[3];
				sharedMedel.TireTemperature = tyreCoreTemperatureData;

				ShareMedelInterface.TireData<float> CamberRadData = new ShareMedelInterface.TireData<float>();
				CamberRadData.FrontLeft = e.Physics.CamberRad[0];
				CamberRadData.FrontRight = e.Physics.CamberRad[1];
				CamberRadData.RearLeft = e.Physics.CamberRad[2];
				CamberRadData.RearRight = e.Physics.CamberRad[3];
				sharedMedel.Camber = CamberRadData;

				player.SuspensionTravelMetersFrontLeft = e.Physics.SuspensionTravel[0];
				player.SuspensionTravelMetersFrontRight = e.Physics.SuspensionTravel[1];
				player.SuspensionTravelMetersRearLeft = e.Physics.SuspensionTravel[2];
				player.SuspensionTravelMetersRearRight = e.Physics.SuspensionTravel[3];

				ShareMedelInterface.DRS drsData = new ShareMedelInterface.DRS();
				drsData.Engaged = int.Parse(e.Physics.Drs.ToString(), new CultureInfo("en-US"));
				sharedMedel.Drs = drsData;

				ShareMedelInterface.AidSettings aid = new ShareMedelInterface.AidSettings();
				aid.Tc = e.Physics.TC;
				aid.Abs = e.Physics.Abs;
				sharedMedel.AidSettings = aid;

				ShareMedelInterface.Orientation<float> orientation = new ShareMedelInterface.Orientation<float>();
				orientation.Yaw = e.Physics.Heading;
				orientation.Pitch = e.Physics.Pitch;
				orientation.Roll = e.Physics.Roll;
				sharedMedel.CarOrientation = orientation;

				player.FrontRideHeight = e.Physics.CgHeight;
				
				ShareMedelInterface.CarDamage CarDamage = new ShareMedelInterface.CarDamage();
				CarDamage.Engine = e.Physics.CarDamage[0];
				CarDamage.Transmission = e.Physics.CarDamage[1];
				CarDamage.Aerodynamics = e.Physics.CarDamage[2];
				CarDamage.Suspension = e.Physics.CarDamage[3];
				sharedMedel.CarDamage = CarDamage;
				sharedMedel.PitLimiter = e.Physics.PitLimiterOn;
				sharedMedel.Player = player;

				// Nonzero RPM sets GamePaused to 1 and IsDriving to true; zero RPM sets 0 and
				// false.
				if (sharedMedel.EngineRps > 0)
				{
					sharedMedel.GamePaused = 1;
					sharedMedel.IsDriving = true;
				}
				else
				{
					sharedMedel.GamePaused = 0;
					sharedMedel.IsDriving = false;
				}
			}
			catch (Exception ex)
			{
				_logger.Error("ACC数据解析异常，ex:" + ex.Message + ex.Source);
			}

			// Gear is shown one lower than the raw value, so raw 0 shows R, raw 1 shows 0 and raw
			// 3 shows 2.
			pluginDateModel.Gear = (sharedMedel.Gear - 1) == -1 ? "R" : (sharedMedel.Gear - 1).ToString();
			pluginDateModel.RPM = int.Parse(sharedMedel.EngineRps.ToString(), new CultureInfo("en-US")).ToString();
			if (sharedMedel.PlayerName != null)
				pluginDateModel.Surname = Encoding.Default.GetString(sharedMedel.PlayerName);
			// Pressure is multiplied by 0.0689 and shown with two decimals; e.g. 27.5 gives 1.89.
			pluginDateModel.LeftFontTirePressure = (sharedMedel.TirePressure.FrontLeft * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
			pluginDateModel.RightFontTirePressure = (sharedMedel.TirePressure.FrontRight * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
			pluginDateModel.LeftBackTirePressure = (sharedMedel.TirePressure.RearLeft * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
			pluginDateModel.RightBackTirePressure = (sharedMedel.TirePressure.RearRight * 0.0689f).ToString("0.00", new CultureInfo("en-US"));

			// Wear is scaled by 100 with no fixed format; e.g. 0.5 gives 50.
			pluginDateModel.LeftFontTireResidue = (sharedMedel.TireWear.FrontLeft * 100f).ToString(new CultureInfo("en-US"));
			pluginDateModel.RightFontTireResidue = (sharedMedel.TireWear.FrontRight * 100f).ToString(new CultureInfo("en-US"));
			pluginDateModel.LeftBackTireResidue = (sharedMedel.TireWear.RearLeft * 100f).ToString(new CultureInfo("en-US"));
			pluginDateModel.RightBackTireResidue = (sharedMedel.TireWear.RearRight * 100f).ToString(new CultureInfo("en-US"));


			// Each tire's single core temperature fills Left, Right and Center alike.
			TireTemperature LeftFontTyre = new TireTemperature();
			LeftFontTyre.Left = sharedMedel.TireTemperature.FrontLeft;
			LeftFontTyre.Right = sharedMedel.TireTemperature.FrontLeft;
			LeftFontTyre.Center = sharedMedel.TireTemperature.FrontLeft;
			pluginDateModel.LeftFontTyre = LeftFontTyre;
            TireTemperature RightFontTyre = new TireTemperature();
            RightFontTyre.Left = sharedMedel.TireTemperature.FrontRight;
            RightFontTyre.Right = sharedMedel.TireTemperature.FrontRight;
            RightFontTyre.Center = sharedMedel.TireTemperature.FrontRight;
            pluginDateModel.RightFontTyre = RightFontTyre;
            TireTemperature LeftBackTyre = new TireTemperature();
            LeftBackTyre.Left = sharedMedel.TireTemperature.RearLeft;
            LeftBackTyre.Right = sharedMedel.TireTemperature.RearLeft;
            LeftBackTyre.Center = sharedMedel.TireTemperature.RearLeft;
            pluginDateModel.LeftBackTyre = LeftBackTyre;
            TireTemperature RightBackTyre = new TireTemperature();
            RightBackTyre.Left = sharedMedel.TireTemperature.RearRight;
            RightBackTyre.Right = sharedMedel.TireTemperature.RearRight;
            RightBackTyre.Center = sharedMedel.TireTemperature.RearRight;
            pluginDateModel.RightBackTyre = RightBackTyre;
            pluginDateModel.TyreTempM = e.Physics.TyreTempM;
			pluginDateModel.PitLimiterOn = e.Physics.PitLimiterOn;
            // Stored times 100 for the brake bias loop, which adds the car's offset to it.
            this.db_brake = e.Physics.BrakeBias * 100;
            string str= "0";
			// Any flag other than green, yellow, blue or black keeps the default 0, the same as
			// green.
			switch (flags)
			{
				case ACC_FLAG.ACC_GREEN_FLAG:
					str= "0";
					break;

				case ACC_FLAG.ACC_YELLOW_FLAG:
					str = "1";
					break;

				case ACC_FLAG.ACC_BLUE_FLAG:
					str = "2";
					break;

				case ACC_FLAG.ACC_BLACK_FLAG:
					str = "3";
					break;
			}

			pluginDateModel.fuelRemaining = e.Physics.Fuel;
			pluginDateModel.flag = Convert.ToInt32(str, new CultureInfo("en-US"));
			pluginDateModel.EngineMode = sharedMedel.EngineMapSetting.ToString(new CultureInfo("en-US"));
			pluginDateModel.TC1 = sharedMedel.GearDashboard.ToString(new CultureInfo("en-US"));
			pluginDateModel.TC2 = sharedMedel.Gear.ToString();
			pluginDateModel.ABS = sharedMedel.AidSettings.Abs.ToString(new CultureInfo("en-US"));
			pluginDateModel.TireWearLeftFont = sharedMedel.TireWear.FrontLeft.ToString(new CultureInfo("en-US"));
			pluginDateModel.TireWearRightFont= sharedMedel.TireWear.FrontRight.ToString(new CultureInfo("en-US"));
			pluginDateModel.TireWearLeftBack = sharedMedel.TireWear.RearLeft.ToString(new CultureInfo("en-US"));
			pluginDateModel.TireWearRightBack = sharedMedel.TireWear.RearRight.ToString(new CultureInfo("en-US"));

			pluginDateModel.Speed = sharedMedel.CarSpeed.ToString("0", new CultureInfo("en-US"));
			pluginDateModel.GamePaused = sharedMedel.GamePaused;
			// The display model is sent before the shared data is published, both from this frame.
			MSGActionDel.SetRegionMSG(pluginDateModel);
			ShareMedelData.SharedMedel = sharedMedel;

		}
		#endregion
		#endregion
	}
}
