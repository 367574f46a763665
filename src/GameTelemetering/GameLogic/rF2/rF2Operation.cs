/*
 * Copies the simulator's shared-memory buffers on background threads, turns the player's data into
 * a shared model and a display model, and drives device outputs from it. ReadStart launches four
 * threads. One connects every mapped buffer and writes a plugin-control request. One waits for
 * that connection and then checks the process list once. The main loop refreshes the buffers
 * through MainUpdate, builds the model with TransitionTracker, fills pluginDateModel and sends
 * "TC" and "lock" signals through the USB helper. The fourth advances a counter that is added to
 * the displayed lap milliseconds. The `connected` flag is the shared state: only the connect loop
 * sets it, and Disconnect clears it whenever a connect or read throws.
 */
using GameTelemetering.DeviceHelpers;
using GameTelemetering.GameLogic.rF2.rFactor2Data;
using GameTelemetering.ShareMedelInterface;
using GameTelemetering.Utils;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GameTelemetering.GameLogic.rF2
{
    /// <summary>
    /// Pit-menu key presses go the other way, written back into the game through the
    /// hardware-control buffer.
    /// </summary>
    public class rF2Operation
    {
		/// <summary>
		/// Latest copy of the telemetry buffer, refreshed by MainUpdate and passed by ref to the
		/// tracker each pass.
		/// </summary>
		private rFactor2Data.rF2Telemetry telemetry;

		private rFactor2Data.rF2Scoring scoring;

		private rFactor2Data.rF2Rules rules;

		private rFactor2Data.rF2ForceFeedback forceFeedback;

		private rFactor2Data.rF2Graphics graphics;

		private rFactor2Data.rF2PitInfo pitInfo;

		private rFactor2Data.rF2Weather weather;

		private rFactor2Data.rF2Extended extended;

		/// <summary>
		/// Read once when connecting; SendPitMenuCmd bumps its version fields and writes it back
		/// for each pit-menu command.
		/// </summary>
		private rFactor2Data.rF2HWControl hwControl;

		private rFactor2Data.rF2WeatherControl weatherControl;

		private rFactor2Data.rF2RulesControl rulesControl;

		/// <summary>
		/// Filled with the buffer-enable and input requests and written once by ConnectTimer_Tick
		/// after all buffers connect.
		/// </summary>
		private rFactor2Data.rF2PluginControl pluginControl;

		/// <summary>
		/// Gates MainUpdate, the main loop body and ProcessKeys; the connect and disconnect threads
		/// loop until it turns true.
		/// </summary>
		private bool connected;

		private bool logLightMode;

		/// <summary>
		/// ProcessKeys sends pit-menu commands only while this is true.
		/// </summary>
		private bool enablePitInputs;

		private Thread threadTime1;

		private Thread threadTime2;

		
		/// <summary>
		/// Read-statistics counters reported by GetStats under short labels.
		/// </summary>
		private int numReadRetriesPreCheck;

		private int numReadRetries;

		private int numReadRetriesOnCheck;

		private int numReadFailures;

		private int numStuckFrames;

		private int numReadsSucceeded;

		private int numSkippedNoChange;

		private uint stuckVersionBegin;

		private uint stuckVersionEnd;

		private uint lastSuccessVersionBegin;

		private uint lastSuccessVersionEnd;

		private int maxRetries;

		/// <summary>
		/// Running sum of the microseconds MainUpdate spends copying buffers; divided by
		/// numDelayUpdates to give avgDelayMicroseconds.
		/// </summary>
		private long delayAccMicroseconds;

		private long numDelayUpdates;

		private float avgDelayMicroseconds;

		/// <summary>
		/// Incremented on each "TC" on-signal and reset to 0 once it passes 2, so it cycles 1, 2,
		/// 0, 1, 2, 0.
		/// </summary>
		private int TCisON;

		public string GetStats()
        {
            return $"R1: {numReadRetriesPreCheck}    R2: {numReadRetries}    R3: {numReadRetriesOnCheck}    F: {numReadFailures}    ST: {numStuckFrames}    MR: {maxRetries}    SK:{numSkippedNoChange}    S:{numReadsSucceeded}";
        }

        /// <summary>
        /// Row indices into the 3x3 orientation matrix used when pitch and roll are derived.
        /// </summary>
        public const byte RowX = 0;

        public const byte RowY = 1;

        public const byte RowZ = 2;
		
		/// <summary>
		/// Builds the shared model from scoring, telemetry and extended data on every connected
		/// pass.
		/// </summary>
		private TransitionTracker tracker = new TransitionTracker();

		/// <summary>
		/// Passed to TrackPhase as its logging switch.
		/// </summary>
		private bool logPhaseAndState = true;

		private bool logDamage = true;

		private bool logTiming = true;

		private bool logRules = true;

		/// <summary>
		/// Layout for PeekMessage's out parameter; only the call's return value is used.
		/// </summary>
		public struct NativeMessage
		{
			public IntPtr Handle;

			public uint Message;

			public IntPtr WParameter;

			public IntPtr LParameter;

			public uint Time;

			public System.Windows.Point Location;
		}

        private Thread thread;
        private Thread threaddata;
        private USBConnectHelper _helper;


		/// <summary>
		/// Millisecond part of the current lap time last shown; the data thread compares its copy
		/// against it.
		/// </summary>
		private int sumData =0;

        /// <summary>
        /// The data thread's copy of sumData, updated when the value has changed and the engine is
        /// turning.
        /// </summary>
        private int sumData2 =0;

		/// <summary>
		/// Counter kept in 0..99 by the data thread and added to the displayed current-lap
		/// milliseconds.
		/// </summary>
		private int sumDatasj = 0;

        private SharedMedel phaseAndStateData;

        /// <summary>
        /// Earliest time the next key poll may act; MinValue lets the first poll through at once.
        /// </summary>
        private DateTime nextKeyHandlingTime = DateTime.MinValue;

        /// <summary>
        /// Each buffer wraps one named mapping; the first eight are copied in MainUpdate, and the
        /// last four are control buffers written to the game.
        /// </summary>
        private MappedBuffer<rFactor2Data.rF2Telemetry> telemetryBuffer = new MappedBuffer<rFactor2Data.rF2Telemetry>("$rFactor2SMMP_Telemetry$", true, true);

		private MappedBuffer<rFactor2Data.rF2Scoring> scoringBuffer = new MappedBuffer<rFactor2Data.rF2Scoring>("$rFactor2SMMP_Scoring$", true, true);

		private MappedBuffer<rFactor2Data.rF2Rules> rulesBuffer = new MappedBuffer<rFactor2Data.rF2Rules>("$rFactor2SMMP_Rules$", true, true);

		/// <summary>
		/// Force feedback and graphics are read with the unsynchronized getter in MainUpdate; the
		/// other read buffers use GetMappedData.
		/// </summary>
		private MappedBuffer<rFactor2Data.rF2ForceFeedback> forceFeedbackBuffer = new MappedBuffer<rFactor2Data.rF2ForceFeedback>("$rFactor2SMMP_ForceFeedback$", false, false);

		private MappedBuffer<rFactor2Data.rF2Graphics> graphicsBuffer = new MappedBuffer<rFactor2Data.rF2Graphics>("$rFactor2SMMP_Graphics$", false, false);

		private MappedBuffer<rFactor2Data.rF2PitInfo> pitInfoBuffer = new MappedBuffer<rFactor2Data.rF2PitInfo>("$rFactor2SMMP_PitInfo$", false, true);

		private MappedBuffer<rFactor2Data.rF2Weather> weatherBuffer = new MappedBuffer<rFactor2Data.rF2Weather>("$rFactor2SMMP_Weather$", false, true);

		private MappedBuffer<rFactor2Data.rF2Extended> extendedBuffer = new MappedBuffer<rFactor2Data.rF2Extended>("$rFactor2SMMP_Extended$", false, true);

		private MappedBuffer<rFactor2Data.rF2HWControl> hwControlBuffer = new MappedBuffer<rFactor2Data.rF2HWControl>("$rFactor2SMMP_HWControl$");

		private MappedBuffer<rFactor2Data.rF2WeatherControl> weatherControlBuffer = new MappedBuffer<rFactor2Data.rF2WeatherControl>("$rFactor2SMMP_WeatherControl$");

		private MappedBuffer<rFactor2Data.rF2RulesControl> rulesControlBuffer = new MappedBuffer<rFactor2Data.rF2RulesControl>("$rFactor2SMMP_RulesControl$");

		private MappedBuffer<rFactor2Data.rF2PluginControl> pluginControlBuffer = new MappedBuffer<rFactor2Data.rF2PluginControl>("$rFactor2SMMP_PluginControl$");
        /// <summary>
        /// Stopped in StopGet; the connect and disconnect checks themselves run on threads started
        /// by ReadStart.
        /// </summary>
        private System.Windows.Forms.Timer connectTimer = new System.Windows.Forms.Timer();
		private System.Windows.Forms.Timer disconnectTimer = new System.Windows.Forms.Timer();
		
	
        /// <summary>
        /// With remove 0 the call only peeks and leaves any message queued; it returns 0 when no
        /// message is waiting for the calling thread.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int PeekMessage(out NativeMessage message, IntPtr window, uint filterMin, uint filterMax, uint remove);
		
        /// <summary>
        /// A nonzero result means the key is down now or was pressed since the previous query;
        /// ProcessKeys counts either case as a press.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(System.Windows.Forms.Keys vKey);

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Wheel-rotation threshold for the lock signal, parsed with en-US rules. If the setting is
        /// absent, null converts to 0, so no wheel's absolute rotation is ever below it. Text that
        /// fails to parse throws while the object is being constructed.
        /// </summary>
        double MyLockDiffRF2 = Convert.ToDouble(GetAppConfig("MyLockDiffRF2"), new CultureInfo("en-US"));

        /// <summary>
        /// One instance is reused every pass and handed to SetRegionMSG after it is filled.
        /// </summary>
        private CyneMexTool.PluginDateModel pluginDateModel = new CyneMexTool.PluginDateModel();

        private Random random = new Random();



        /// <summary>
        /// Only stores the helper used for the "TC" and "lock" sends; no reading begins until
        /// ReadStart.
        /// </summary>
        public rF2Operation(USBConnectHelper helper)
        {
            this._helper = helper;
        }
        
 
       /// <summary>
       /// Starts four background threads; being background threads, none keeps the process alive at
       /// exit.
       /// </summary>
       public void ReadStart()
        {
			 threadTime1 = new Thread(ConnectTimer_Tick);
            threadTime1.IsBackground = true;
            threadTime1.Start();

            threadTime2 = new Thread(DisconnectTimer_Tick);
            threadTime2.IsBackground = true;
            threadTime2.Start();

            // The main parsing loop; StopGet aborts only this thread.
            thread = new Thread(HandleApplicationIdle);
            thread.Name = "RF2解析";
            thread.IsBackground = true;
            thread.Start();

            threaddata = new Thread(HandleApplicationIdleData);
            threaddata.Name = "RF2Data";
            threaddata.IsBackground = true;
            threaddata.Start();
        }

        /// <summary>
        /// Advances sumDatasj by one about every 30 ms. Both branches increment it, so the branch
        /// only decides whether sumData2 catches up with sumData. On reaching 100 it resets, e.g.
        /// 99 → 100 → 0.
        /// </summary>
        private void HandleApplicationIdleData()
        {
            while (IsApplicationIdle())
            {
                if (sumData2 != sumData && ShareMedelData.SharedMedel.EngineRps > 0)
                {
                    sumDatasj = sumDatasj + 1;
                    sumData2 = sumData;
                }
                
                else
                {
					sumDatasj = sumDatasj + 1;
				}
				
				if (sumDatasj >= 100)
                {
                    sumDatasj = 0;
                }
                Thread.Sleep(30);
            }
        }


        /// <summary>
        /// Stops the two timers and aborts the main loop thread; the connect, disconnect and data
        /// threads are not touched here.
        /// </summary>
        public void StopGet()
        {
            _logger.Trace("AssettoCorsaPacket");
			connectTimer.Stop();
            disconnectTimer.Stop();
            if (thread != null)
            {
                thread.Abort();
            }
            // Collect, wait for finalizers, then collect again so objects freed by those
            // finalizers are reclaimed in the second pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

        }
        /// <summary>
        /// True while PeekMessage reports no pending message for the thread that calls it; this
        /// condition controls both worker loops.
        /// </summary>
        private bool IsApplicationIdle()
        {
            return PeekMessage(out var _, IntPtr.Zero, 0u, 0u, 0u) == 0;
        }
        public static String GetAppConfig(string key)
        {
            string str = "";
            try
            {
                str = System.Configuration.ConfigurationManager.AppSettings[key];

            }
            catch (Exception e)
            {
                Console.WriteLine("读取配置文件失败：" + e?.ToString());
            }
            return str;
        }
        /// <summary>
        /// Main loop. Each pass refreshes the buffers, builds the model, fills the display model,
        /// sends the device signals, polls keys, and then sleeps 50 ms. Any exception in the body
        /// calls Disconnect, after which MainUpdate and the connected block do nothing.
        /// </summary>
        private void HandleApplicationIdle()
        {

            while (IsApplicationIdle())
            {
                try
                {
                    MainUpdate();
                  
					if (connected){
					
                    // The returned model replaces the global shared model, which later lines read
                    // for speed and the paused flag.
                    var modle = tracker.TrackPhase(ref scoring, ref telemetry, ref extended, null, this.logPhaseAndState);
						
                    ShareMedelData.SharedMedel = modle;


                    // Errors while filling the display model are swallowed so the speed and device
                    // outputs below still run.
                    try{
                  							// 填充数据到 pluginDateModel 对象
                  							pluginDateModel.Gear = modle.Gear.ToString();
                  							pluginDateModel.RPM = modle.EngineRps.ToString("0", new CultureInfo("en-US"));
                  							if (modle.PlayerName != null)
                  							{
                  								// Name bytes are decoded with the default system
                  								// encoding.
                  								pluginDateModel.Surname = Encoding.Default.GetString(modle.PlayerName);

                  							}

                  							pluginDateModel.LeftFontTirePressure = modle.TirePressure.FrontLeft.ToString("0");
                  							pluginDateModel.RightFontTirePressure = modle.TirePressure.FrontRight.ToString("0");
                  							pluginDateModel.LeftBackTirePressure = modle.TirePressure.RearLeft.ToString("0");
                  							pluginDateModel.RightBackTirePressure = modle.TirePressure.RearRight.ToString("0");

                  							// Wear stays a fraction here; the TireWear* fields
                  							// below scale it by 100, e.g. 0.873 → "87".
                  							pluginDateModel.LeftFontTireResidue = modle.TireWear.FrontLeft.ToString("0.00");
                  							pluginDateModel.RightFontTireResidue = modle.TireWear.FrontRight.ToString("0.00");
                  							pluginDateModel.LeftBackTireResidue = modle.TireWear.RearLeft.ToString("0.00");
                  							pluginDateModel.RightBackTireResidue = modle.TireWear.RearRight.ToString("0.00");

                  							// Each tire's Left, Center and Right fields all
                  							// receive the same single temperature value.
                  							pluginDateModel.LeftFontTyre = new CyneMexTool.TireTemperature()
                  							{
                  								Left = modle.TireTemperature.FrontLeft,
                  								Center = modle.TireTemperature.FrontLeft,
                  								Right = modle.TireTemperature.FrontLeft
                  							};
                  							pluginDateModel.LeftBackTyre = new CyneMexTool.TireTemperature()
                  							{
                  								Left = modle.TireTemperature.RearLeft,
                  								Center = modle.TireTemperature.RearLeft,
                  								Right = modle.TireTemperature.RearLeft
                  							};
                  							pluginDateModel.RightFontTyre = new CyneMexTool.TireTemperature()
                  							{
                  								Left = modle.TireTemperature.FrontRight,
                  								Center = modle.TireTemperature.FrontRight,
                  								Right = modle.TireTemperature.FrontRight
                  							};
                  							pluginDateModel.RightBackTyre = new CyneMexTool.TireTemperature()
                  							{
                  								Left = modle.TireTemperature.RearRight,
                  								Center = modle.TireTemperature.RearRight,
                  								Right = modle.TireTemperature.RearRight
                  							};
                  							pluginDateModel.EngineMode = modle.EngineMapSetting.ToString();
                  							pluginDateModel.TC1 = modle.GearDashboard.ToString();
                  							pluginDateModel.TC2 = modle.Gear.ToString("0", new CultureInfo("en-US"));
                  							pluginDateModel.ABS = modle.AidSettings.Abs.ToString("0", new CultureInfo("en-US"));

                  							pluginDateModel.TireWearLeftFont = (modle.TireWear.FrontLeft * 100).ToString("0", new CultureInfo("en-US"));
                  							pluginDateModel.TireWearRightFont = (modle.TireWear.FrontRight * 100).ToString("0", new CultureInfo("en-US"));
                  							pluginDateModel.TireWearLeftBack = (modle.TireWear.RearLeft * 100).ToString("0", new CultureInfo("en-US"));
                  							pluginDateModel.TireWearRightBack = (modle.TireWear.RearRight * 100).ToString("0", new CultureInfo("en-US"));

                  							// The previous lap value is rounded to an integer,
                  							// converted to a TimeSpan, and formatted as
                  							// minutes:seconds:milliseconds. For example, a span of
                  							// 1 min 23 s 456 ms gives "01:23:456"; the hours part
                  							// is not shown.
                  							TimeSpan lastLap = TimeTools.TimeSpanFromMilliseconds(Convert.ToInt32(modle.LapTimePreviousSelf.ToString("0", new CultureInfo("en-US"))));
                  							pluginDateModel.LastLapTime = lastLap.Minutes.ToString().PadLeft(2, '0') + ":" + lastLap.Seconds.ToString().PadLeft(2, '0') + ":" + lastLap.Milliseconds.ToString().PadLeft(3, '0');

                  							pluginDateModel.GamePaused = ShareMedelData.SharedMedel.GamePaused;
                  							TimeSpan currentLap = TimeTools.TimeSpanFromMilliseconds(modle.LapTimeCurrentSelf);
                  							// The text only changes when the millisecond part
                  							// differs from the last shown value and the engine is
                  							// turning; otherwise the previous text stays.
                  							if (sumData != currentLap.Milliseconds && modle.EngineRps > 0.0f)
                  							{
                  								sumData = currentLap.Milliseconds;
                  								// sumDatasj is added, and then only the first three
                  								// characters are kept. For example, 950 + 73 = 1023
                  								// → "102", and 5 + 0 → "005". PadLeft guarantees at
                  								// least three characters for Substring.
                  								var millisecondsText = (currentLap.Milliseconds+sumDatasj).ToString().PadLeft(3, '0');
                  								pluginDateModel.CurrentLaptime = currentLap.Minutes.ToString().PadLeft(2, '0') + ":" + currentLap.Seconds.ToString().PadLeft(2, '0') + ":" + millisecondsText.Substring(0, 3);


                  							}
                  							pluginDateModel.LapTimeCurrentSelf = Convert.ToSingle(modle.LapTimeCurrentSelf.ToString("0"), new CultureInfo("en-US"));
                                            pluginDateModel.ABSLevel = (float)extended.mPhysics.mAntiLockBrakes;
                                            pluginDateModel.TCLevel = (float)extended.mPhysics.mTractionControl;
                                            // Stored as 100 minus the bias percentage, e.g. 0.56 →
                                            // 44.
                                            pluginDateModel.frontBrakeBias = 100-(modle.frontBrakeBias * 100);

                                            pluginDateModel.LapSpeedDifference = modle.LapSpeedDifference.ToString("0.00", new CultureInfo("en-US"));
                                            pluginDateModel.fuelRemaining = modle.fuelRemaining;
                                            pluginDateModel.PitLimiterOn = modle.SpeedLimiter;
                                            // Maps 0→0, 1→1, 6→2 and 3→3; any other value leaves
                                            // the previous pass's flag in place.
                                            switch ((int)modle.Player.Flag)
                                            {


                                                case 0:
                                                    pluginDateModel.flag = 0;
                                                    break;
                                                case 1:
                                                    pluginDateModel.flag = 1;
                                                    break;
                                                case 6:
                                                    pluginDateModel.flag = 2;
                                                    break;
                                                case 3:
                                                    pluginDateModel.flag = 3;
                                                    break;


                                            }
                                            // These later checks override the switch: any sector
                                            // at 1 sets 1, and a finish status of 2 or 3 sets 3
                                            // last.
                                            if (modle.Flags.SectorYellow.Sector1 == 1 || modle.Flags.SectorYellow.Sector2 == 1 || modle.Flags.SectorYellow.Sector3 == 1)
                                            {
                                                pluginDateModel.flag = 1;
                                            }
                                            if (modle.FinishStatus == 3 || modle.FinishStatus == 2)
                                            {
                                                pluginDateModel.flag = 3;
                                            }
                                          
                  						}
                  						catch (Exception)
                  						{

                  						}
                       



								// Maps vehicle IDs to telemetry slots; for a duplicate ID the
								// first slot is kept.
								Dictionary<long, int> vehicleIDToTelemetryIndex = new Dictionary<long, int>();
							  for (int i = 0; i < telemetry.mNumVehicles; i++)
							  {
								   if (!vehicleIDToTelemetryIndex.ContainsKey(telemetry.mVehicles[i].mID))
								  {
									  vehicleIDToTelemetryIndex.Add(telemetry.mVehicles[i].mID, i);
								  }
							  }
							  rFactor2Data.rF2VehicleScoring playerScoring = GetPlayerScoring(ref scoring);
							  int vId = playerScoring.mID;
							  rFactor2Data.rF2VehicleTelemetry vehicleTelemetry = default(rFactor2Data.rF2VehicleTelemetry);
							   int telemetryIndex = -1;
							  // If the player's ID has no telemetry slot, vehicleTelemetry stays
							  // default. Its speed and pedals then read 0, and its array fields
							  // are null.
							  if (vehicleIDToTelemetryIndex.ContainsKey(vId))
							  {
									telemetryIndex = vehicleIDToTelemetryIndex[vId];
									vehicleTelemetry = telemetry.mVehicles[telemetryIndex];
							  }
							  for (int j = 0; j < extended.mSessionTransitionCapture.mNumScoringVehicles; j++)
							  {
								rFactor2Data.rF2VehScoringCapture rF2VehScoringCapture = extended.mSessionTransitionCapture.mScoringVehicles[j];
								  _ = rF2VehScoringCapture.mIsPlayer;
							  }
							  // Magnitude of the shared model's velocity, rounded; CarSpeed is
							  // assigned again below from the telemetry speed.
							  double sharedSpeed = Math.Sqrt(ShareMedelData.SharedMedel.Player.LocalVelocity.X * ShareMedelData.SharedMedel.Player.LocalVelocity.X + ShareMedelData.SharedMedel.Player.LocalVelocity.Y * ShareMedelData.SharedMedel.Player.LocalVelocity.Y + ShareMedelData.SharedMedel.Player.LocalVelocity.Z * ShareMedelData.SharedMedel.Player.LocalVelocity.Z);
							  ShareMedelData.SharedMedel.CarSpeed = float.Parse(sharedSpeed.ToString("0", new CultureInfo("en-US")));
							  double filteredThrottle = vehicleTelemetry.mFilteredThrottle;
								double mUnfilteredThrottle = vehicleTelemetry.mUnfilteredThrottle;
								byte speedLimiter = vehicleTelemetry.mSpeedLimiter;
							  double filteredBrake = vehicleTelemetry.mFilteredBrake;
								double mUnfilteredBrake = vehicleTelemetry.mUnfilteredBrake;
								// Speed is the length of the local velocity vector, then
								// multiplied by 3.6, the factor from metres per second to
								// kilometres per hour (25 → 90).
								double speed = Math.Sqrt(vehicleTelemetry.mLocalVel.x * vehicleTelemetry.mLocalVel.x + vehicleTelemetry.mLocalVel.y * vehicleTelemetry.mLocalVel.y + vehicleTelemetry.mLocalVel.z * vehicleTelemetry.mLocalVel.z);
							  rFactor2Data.rF2Wheel[] mWheels = vehicleTelemetry.mWheels;
							  speed *= 3.6f;
								pluginDateModel.Speed = speed.ToString("0", new CultureInfo("en-US"));
								CyneMexTool.MSGActionDel.SetRegionMSG(pluginDateModel);
							  ShareMedelData.SharedMedel.CarSpeed = Convert.ToSingle(speed);
								Console.WriteLine("TC:gasRAW:" + mUnfilteredThrottle.ToString()+",gas:"+ filteredThrottle.ToString());
							
					// Acts only when both throttle values are below 1. It sends TC on when raw
					// throttle exceeds filtered throttle with the limiter byte at 0, for example
					// raw 0.8 and filtered 0.6; otherwise it sends off. At full throttle nothing
					// is sent, and the device keeps its last state.
					if (filteredThrottle < 1&&mUnfilteredThrottle < 1){
						if (mUnfilteredThrottle - filteredThrottle > 0 && speedLimiter == 0) { _helper.SendDataByType("TC", true); TCisON++; if(TCisON > 2) { TCisON = 0;  }} 
						else { _helper.SendDataByType("TC", false); }
					}
					  
					  // With no wheel data the rest of the pass is skipped, including ProcessKeys
					  // and the 50 ms sleep.
					  if (mWheels == null) { continue; }

					  // Indexes wheels 0 to 3, so four entries are assumed.
					  _logger.Trace("当前车速： " + speed.ToString() + ",当前转数：" + mWheels[0].mRotation.ToString() + "," + mWheels[1].mRotation.ToString() + "," + mWheels[2].mRotation.ToString() + "," + mWheels[3].mRotation.ToString());
					  _logger.Trace("当前车速： " + speed.ToString() + ",当前弧度：" + mWheels[0].mCamber.ToString() + "," + mWheels[1].mCamber.ToString() + "," + mWheels[2].mCamber.ToString() + "," + mWheels[3].mCamber.ToString());


						// Lock turns on above 20 when any wheel's absolute rotation is under the
						// threshold. It turns off below 20 or when any wheel exceeds the
						// threshold. For example, with a threshold of 5 and speed 80, rotations
						// 30, 31, 2, 30 give on, and all at 30 give off. If neither branch
						// matches, nothing is sent.
						if (speed > 20.0 && (Math.Abs(mWheels[0].mRotation) < MyLockDiffRF2 || Math.Abs(mWheels[1].mRotation) < MyLockDiffRF2 || Math.Abs(mWheels[2].mRotation) < MyLockDiffRF2 || Math.Abs(mWheels[3].mRotation) < MyLockDiffRF2))
								{
									_logger.Trace("执行lock：1 ");
									_helper.SendDataByType("lock", true);
								}
						else if (speed < 20.0 || Math.Abs(mWheels[0].mRotation) > MyLockDiffRF2 || Math.Abs(mWheels[1].mRotation) > MyLockDiffRF2 || Math.Abs(mWheels[2].mRotation) > MyLockDiffRF2 || Math.Abs(mWheels[3].mRotation) > MyLockDiffRF2)
						  {  _helper.SendDataByType("lock", false);
							  _logger.Trace("执行lock：0 ");
						  }
						 
						 
						 // Same raw-above-filtered test as for throttle, applied to the brake, but
						 // the result is only written to the console.
						 if (filteredBrake < 1.0 && mUnfilteredBrake < 1.0 && mUnfilteredBrake - filteredBrake > 0.0)
						{
							 Console.WriteLine("absqidong " + filteredBrake.ToString());
						}
						
						if (vehicleTelemetry.mOri != null)
						{
							// Pitch and roll come from the z and x columns of the orientation rows
							// via atan2 of one component against the length of the other two.
							double pitch = Math.Atan2(-vehicleTelemetry.mOri[RowY].z, Math.Sqrt(vehicleTelemetry.mOri[RowX].z * vehicleTelemetry.mOri[RowX].z + vehicleTelemetry.mOri[RowZ].z * vehicleTelemetry.mOri[RowZ].z));
							double roll = Math.Atan2(vehicleTelemetry.mOri[RowY].x, Math.Sqrt(vehicleTelemetry.mOri[RowX].x * vehicleTelemetry.mOri[RowX].x + vehicleTelemetry.mOri[RowZ].x * vehicleTelemetry.mOri[RowZ].x));
							// Projects Z velocity forward by local acceleration times the time
							// since scoring, e.g. 40 + 2 × 0.1 = 40.2.
							double timeSinceScoring = vehicleTelemetry.mElapsedTime - scoring.mScoringInfo.mCurrentET;
							if (timeSinceScoring > 0.0)
							{
								double velocityChangeZ = playerScoring.mLocalAccel.z * timeSinceScoring;
								double extrapolatedVelocityZ = playerScoring.mLocalVel.z + velocityChangeZ;
							}
						}
                        // The 50 ms sleep caps the loop at roughly 20 passes per second while
                        // connected.
                        ProcessKeys();
                        Thread.Sleep(50);
					}
                }
				catch (Exception)
                {
                    Disconnect();
                }
            }
        }
		/// <summary>
		/// Creates a new UdpClient on an ephemeral port each call and sends the message as ASCII,
		/// where characters outside ASCII become '?'.
		/// </summary>
		public void SendMsg(string msg)
        {
            var commonSendEndPoint = new IPEndPoint(IPAddress.Any, 0);
            CommonUdpClient = new UdpClient(commonSendEndPoint);
            commonReceiveIPEndPoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 60002);//255.255.255.255表示广播

            var bytesToSend = Encoding.ASCII.GetBytes(msg);
            CommonUdpClient.Send(bytesToSend, bytesToSend.Length, commonReceiveIPEndPoint); //广播数据
        }
        private UdpClient CommonUdpClient;
        private IPEndPoint commonReceiveIPEndPoint;
        /// <summary>
        /// Disconnects all twelve buffers, then clears connected, which stops MainUpdate and the
        /// main loop body.
        /// </summary>
        private void Disconnect()
        {
            extendedBuffer.Disconnect();
            scoringBuffer.Disconnect();
            rulesBuffer.Disconnect();
            telemetryBuffer.Disconnect();
            forceFeedbackBuffer.Disconnect();
            pitInfoBuffer.Disconnect();
            weatherBuffer.Disconnect();
            graphicsBuffer.Disconnect();
            hwControlBuffer.Disconnect();
            weatherControlBuffer.Disconnect();
            rulesControlBuffer.Disconnect();
            pluginControlBuffer.Disconnect();
            connected = false;
        }

        /// <summary>
        /// Runs only while connected, with pit inputs enabled and the game reporting
        /// hardware-control input enabled. It polls at most every 100 ms, and the window advances
        /// even when no key is down. Keys are checked in the order U, Y, P, O and the first one
        /// down wins; with none down, commandStr stays null and nothing is written.
        /// </summary>
        private void ProcessKeys()
        {
            if (connected && enablePitInputs && extended.mHWControlInputEnabled != 0)
            {
                DateTime now = DateTime.Now;
                if (!(now < nextKeyHandlingTime))
                {
                    nextKeyHandlingTime = now + TimeSpan.FromMilliseconds(100.0);
                    byte[] commandStr = null;
                    double fRetVal = 1.0;
                    if (GetAsyncKeyState(System.Windows.Forms.Keys.U) != 0)
                    {
                        commandStr = Encoding.Default.GetBytes("PitMenuIncrementValue");
                    }
                    else if (GetAsyncKeyState(System.Windows.Forms.Keys.Y) != 0)
                    {
                        commandStr = Encoding.Default.GetBytes("PitMenuDecrementValue");
                    }
                    else if (GetAsyncKeyState(System.Windows.Forms.Keys.P) != 0)
                    {
                        commandStr = Encoding.Default.GetBytes("PitMenuUp");
                    }
                    else if (GetAsyncKeyState(System.Windows.Forms.Keys.O) != 0)
                    {
                        commandStr = Encoding.Default.GetBytes("PitMenuDown");
                    }
                    SendPitMenuCmd(commandStr, fRetVal);
                }
            }
        }

        /// <summary>
        /// Sets both version fields to the old begin plus one (7 → both 8), copies the command into
        /// a fresh zeroed 96-byte name, and writes the whole struct. A command longer than 96 bytes
        /// would throw and end in Disconnect via the main loop.
        /// </summary>
        private void SendPitMenuCmd(byte[] commandStr, double fRetVal)
        {
            if (commandStr != null)
            {

                hwControl.mVersionUpdateBegin = (hwControl.mVersionUpdateEnd = hwControl.mVersionUpdateBegin + 1);
                hwControl.mControlName = new byte[96];
                for (int i = 0; i < commandStr.Length; i++)
                {
                    hwControl.mControlName[i] = commandStr[i];
                }
                hwControl.mfRetVal = fRetVal;
                hwControlBuffer.PutMappedData(ref hwControl);
            }
        }

        /// <summary>
        /// Copies the eight read buffers in a fixed order and times the copy. Any exception
        /// disconnects everything.
        /// </summary>
        private void MainUpdate()
        {
            if (!connected)
            {
                return;
            }

            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                
                extendedBuffer.GetMappedData(ref extended);
                scoringBuffer.GetMappedData(ref scoring);
                telemetryBuffer.GetMappedData(ref telemetry);
                rulesBuffer.GetMappedData(ref rules);
                forceFeedbackBuffer.GetMappedDataUnsynchronized(ref forceFeedback);
                graphicsBuffer.GetMappedDataUnsynchronized(ref graphics);
                pitInfoBuffer.GetMappedData(ref pitInfo);
                weatherBuffer.GetMappedData(ref weather);
                
                stopwatch.Stop();
                // Multiplying before dividing keeps sub-tick precision, e.g. 1,500 ticks at
                // 10,000,000 per second → 150 µs.
                long elapsedMicroseconds = stopwatch.ElapsedTicks * 1000000 / Stopwatch.Frequency;
                delayAccMicroseconds += elapsedMicroseconds;
                numDelayUpdates++;
                // Only true if the counter wrapped past long.MaxValue; the average then restarts
                // from this sample.
                if (numDelayUpdates == 0L)
                {
                    numDelayUpdates = 1L;
                    delayAccMicroseconds = elapsedMicroseconds;
                }
                // Example: reads of 120, 80 and 100 µs give an average of 100.
                avgDelayMicroseconds = (float)delayAccMicroseconds / (float)numDelayUpdates;
            }
            catch (Exception)
            {
                Disconnect();
            }
        }
        
		/// <summary>
		/// Scans the first mNumVehicles entries and returns the first one whose control is Player,
		/// AI or Remote and that has mIsPlayer 1. If none matches, the default struct with mID 0
		/// comes back.
		/// </summary>
		public static rFactor2Data.rF2VehicleScoring GetPlayerScoring(ref rFactor2Data.rF2Scoring scoring)
		{
			rFactor2Data.rF2VehicleScoring result = default(rFactor2Data.rF2VehicleScoring);
			for (int i = 0; i < scoring.mScoringInfo.mNumVehicles; i++)
			{
				rFactor2Data.rF2VehicleScoring rF2VehicleScoring = scoring.mVehicles[i];
				switch ((rFactor2Constants.rF2Control)rF2VehicleScoring.mControl)
				{
				case rFactor2Constants.rF2Control.Player:
				case rFactor2Constants.rF2Control.AI:
				case rFactor2Constants.rF2Control.Remote:
					if (rF2VehicleScoring.mIsPlayer == 1)
					{
						result = rF2VehicleScoring;
					}
					break;
				}
				if (result.mIsPlayer == 1)
				{
					break;
				}
			}
			return result;
		}
        
            /// <summary>
            /// Retries once a second until connected. It connects the eight read buffers, then
            /// reads each control buffer and sets its layout version locally. Finally it writes the
            /// plugin request with a version bump. A failure at any step disconnects all buffers
            /// before the next try; after success the loop ends and the thread exits.
            /// </summary>
            private void ConnectTimer_Tick()
            {
            while (!connected)
            {


                try
                {
                    extendedBuffer.Connect();
                    telemetryBuffer.Connect();
                    scoringBuffer.Connect();
                    rulesBuffer.Connect();
                    forceFeedbackBuffer.Connect();
                    graphicsBuffer.Connect();
                    pitInfoBuffer.Connect();
                    weatherBuffer.Connect();
                    hwControlBuffer.Connect();
                    hwControlBuffer.GetMappedData(ref hwControl);
                    hwControl.mLayoutVersion = 1;
                    weatherControlBuffer.Connect();
                    weatherControlBuffer.GetMappedData(ref weatherControl);
                    weatherControl.mLayoutVersion = 1;
                    rulesControlBuffer.Connect();
                    rulesControlBuffer.GetMappedData(ref rulesControl);
                    rulesControl.mLayoutVersion = 1;
                    pluginControlBuffer.Connect();
                    pluginControlBuffer.GetMappedData(ref pluginControl);
                    pluginControl.mLayoutVersion = 1;
                    // The request mask is written as the given constant along with the three
                    // input-request flags.
                    pluginControl.mRequestEnableBuffersMask = 245u;
                    pluginControl.mRequestHWControlInput = 1;
                    pluginControl.mRequestRulesControlInput = 1;
                    pluginControl.mRequestWeatherControlInput = 1;
                    // Both version fields become the old begin plus one before the struct is
                    // written.
                    pluginControl.mVersionUpdateBegin = (pluginControl.mVersionUpdateEnd = pluginControl.mVersionUpdateBegin + 1);
                    pluginControlBuffer.PutMappedData(ref pluginControl);
                    connected = true;
                }
                catch (Exception)
                {
                    Disconnect();
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Waits until connected, then looks up the named process once. If none is found, or the
        /// lookup throws, it disconnects; either way the method then returns.
        /// </summary>
        private void DisconnectTimer_Tick()

        {

            while (!connected)
            {
                //以15秒为一次轮询机制
                Thread.Sleep(15000);
            }
            try
            {
                
                Process[] processesByName = Process.GetProcessesByName("rFactor2"); //游戏主体进程
				
                if (processesByName.Length == 0)
                {
                    Disconnect();
                }
            }
            catch (Exception)
            {
                Disconnect();
            }
        }
    }
}
