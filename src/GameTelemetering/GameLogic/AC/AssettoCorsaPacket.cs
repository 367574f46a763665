/*
 * Turns the game's shared-memory events into telemetry for the rest of the program and into
 * signals for the USB device. StartGet subscribes to the physics, graphics and static-info events.
 * It also starts a background loop that turns the raw TC and ABS settings into levels from the
 * car's lookup tables. The graphics and static-info handlers only cache values (lap times,
 * position, flags, status, car name). The physics handler sends ABS, TC, wheel-slip and lock flags
 * through the helper, then calls DataParser, which fills and publishes the shared models. All
 * handlers and the loop write the same sharedMedel and pluginDateModel instances, so StopGet must
 * run before this object is dropped.
 */
using System;
using GameTelemetering.Utils;
using AssettoCorsaSharedMemory;
using System.Threading;
using System.Configuration;
using GameTelemetering.DeviceHelpers;
using NLog;
using GameTelemetering.ShareMedelInterface;
using CyneMexTool;
using System.Linq;
using CyneMexTool.Model;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameTelemetering.GameLogic.AC
{
    /// <summary>
    /// Holds one session's state. CarName, aC_STATUS and flags are written by the event handlers
    /// and read by the TC/ABS loop and DataParser.
    /// </summary>
    public class AssettoCorsaPacket
    {
        /// <summary>
        /// Created in StartGet, so StopGet must not run before StartGet.
        /// </summary>
        private AssettoCorsa ac;
        private USBConnectHelper _helper;
        private Logger _logger = LogManager.GetCurrentClassLogger();


        private string CarName = "";
        /// <summary>
        /// Field initializers read the thresholds once, at construction, with en-US parsing. A
        /// missing key gives a null string, which Convert.ToSingle turns into 0. A malformed value
        /// throws from the constructor.
        /// </summary>
        private float myTcDiff = Convert.ToSingle(GetAppConfig("MyTcDiffAC"), new CultureInfo("en-US"));
        /// <summary>
        /// How far a wheel's absolute slip may exceed the ABS setting before the ABS signal is
        /// raised; see ac_PhysicsUpdated.
        /// </summary>
        private float myAbsDiff = Convert.ToSingle(GetAppConfig("MyAbsDiffAC"), new CultureInfo("en-US"));
        /// <summary>
        /// Absolute wheel-slip level above which the WheelSlip signal is sent while the car moves
        /// faster than 5 km/h.
        /// </summary>
        private float MyTrackslip = Convert.ToSingle(GetAppConfig("MyTrackslip"), new CultureInfo("en-US"));

        private double _acWheelSlip;

        public int absCount = 0;
        public AssettoCorsaPacket(USBConnectHelper helper, double acWheelSlip)
        {
            _helper = helper;
            _acWheelSlip = acWheelSlip;
        }

        /// <summary>
        /// A single instance is mutated by the physics handler, the graphics handler and the TC/ABS
        /// loop, and is republished on every physics frame.
        /// </summary>
        private PluginDateModel pluginDateModel = new PluginDateModel();
        public void StartGet()
        {

            // Each call builds a new reader. The handlers are attached before Start, so no update
            // is missed.
            ac = new AssettoCorsa();
            ac.PhysicsInterval = 55;
            ac.PhysicsUpdated += ac_PhysicsUpdated;
            ac.GraphicsUpdated += ac_GraphicsUpdated;
            ac.StaticInfoUpdated += ac_StaticInfoUpdated;
            ac.Start();

            // Clears the stop flag so the loop runs again after an earlier StopGet had set it.
            bl_ABSTCThread = false;
            thread = new Thread(OnABSandTC);
            // As a background thread it does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
        }

        Thread thread;

        bool bl_ABSTCThread;

        /// <summary>
        /// Every 500 ms, while the game reports AC_LIVE and a car name is known, maps the current
        /// TC and ABS settings to the nearest lookup-table entry.
        /// </summary>
        private void OnABSandTC()
        {
            while (!bl_ABSTCThread)
            {
                try
                {
                    if (aC_STATUS == AC_STATUS.AC_LIVE && CarName.Length > 0)
                    {
                        Dictionary<int, double> lut = LutManager.GetLut("TRACTION_CONTROL", CarName, ACHelper.GetAsettoCorsaPath());
                        // With no table, or with the aid switched off, the level falls back to 1
                        // if the aid is on at all and to 0 otherwise.
                        if (lut.Count == 0 || sharedMedel.AidSettings.Tc == 0)
                        {
                            pluginDateModel.TCLevel = sharedMedel.AidSettings.Tc > 0 ? 1 : 0;
                        }
                        else
                        {
                            // Picks the entry whose value is closest to the setting; on a tie, the
                            // first entry in enumeration order wins. The level is that key plus
                            // one. Example: table {0:0.05, 1:0.10, 2:0.15} and Tc 0.11 give
                            // distances 0.06, 0.01 and 0.04, so key 1 is chosen and the level is
                            // 2.
                            KeyValuePair<int, double> keyValuePair = lut.OrderBy(i => Math.Abs(sharedMedel.AidSettings.Tc - i.Value)).First();
                            pluginDateModel.TCLevel = keyValuePair.Key + 1;
                        }


                        // Same nearest-value mapping as for TC, but over the ABS table.
                        Dictionary<int, double> lutABS = LutManager.GetLut("ABS", CarName, ACHelper.GetAsettoCorsaPath());
                        if (lutABS.Count == 0 || sharedMedel.AidSettings.Abs == 0)
                        {
                            pluginDateModel.ABSLevel = sharedMedel.AidSettings.Abs > 0 ? 1 : 0;
                        }
                        else
                        {
                            KeyValuePair<int, double> keyValuePair = lutABS.OrderBy(i => Math.Abs(sharedMedel.AidSettings.Abs - i.Value)).First();
                            pluginDateModel.ABSLevel = keyValuePair.Key + 1;
                        }

                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop keeps running, so one bad read does not end
                    // level tracking.
                    _logger.Error("ABS和TC解析异常，ex:" + e.Message + e.StackTrace);
                }
                // The sleep sits outside the try, so the loop keeps its 500 ms pace even after an
                // exception.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Empties CarName so the loop's car check fails, sets the stop flag, detaches the handlers
        /// before stopping the reader, then ends the thread and forces a full collection.
        /// </summary>
        public void StopGet()
        {
            CarName = "";
            bl_ABSTCThread = true;
            _logger.Trace("AssettoCorsaPacket");
            // Detaching first keeps callbacks from reaching a reader that is being stopped.
            ac.PhysicsUpdated -= ac_PhysicsUpdated;
            ac.GraphicsUpdated -= ac_GraphicsUpdated;
            ac.StaticInfoUpdated -= ac_StaticInfoUpdated;
            ac.Stop();
            if(thread!=null)
                thread.Abort();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        AC_STATUS aC_STATUS;

        AssettoCorsaSharedMemory.AC_FLAGS flags;

        /// <summary>
        /// Caches the track, the maximum RPM and the car model. The car model is the key for the
        /// lookup tables that the TC/ABS loop reads.
        /// </summary>
        public void ac_StaticInfoUpdated(object sender, StaticInfoEventArgs e)
        {
            sharedMedel.MapName = e.StaticInfo.Track;
            sharedMedel.MaxEngineRps = float.Parse(e.StaticInfo.MaxRpm.ToString(), new CultureInfo("en-US"));
            CarName = e.StaticInfo.CarModel;
            // The percentage display flag is only ever set to true here; nothing in this class
            // resets it.
            if (sharedMedel.MaxEngineRps > 1000)
            {
                SystemParameter.blIsShowPercentage = true;
            }
        }

		Physics _Physices;
		
        /// <summary>
        /// Converts milliseconds to a TimeSpan, returning TimeSpan.MaxValue instead of overflowing.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
        {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
            {
                return TimeSpan.MaxValue;
            }

            return TimeSpan.FromMilliseconds(milliseconds);
        }
		
        /// <summary>
        /// Copies the lap, session, position and pit data and caches the flags and status. An
        /// exception anywhere is swallowed, and the handler stops at that point.
        /// </summary>
        public void ac_GraphicsUpdated(object sender, AssettoCorsaSharedMemory.GraphicsEventArgs e)
        {
            var Graphics = e.Graphics;

            try
            {
                try
                {
                    // Skips the placeholder shown before any lap is set, as well as empty text;
                    // LapTimePreviousSelf then keeps its earlier value.
                    if (!e.Graphics.LastTime.Equals("-:--:---") && !e.Graphics.LastTime.Equals(""))
                    {
                        try
                        {
                            // The width of the minutes field picks the parse pattern. Example:
                            // "1:23:456" uses m:ss:fff and gives 83,456 ms. A failed parse is
                            // swallowed and leaves the previous value.
                            if (e.Graphics.LastTime.Split(':')[0].Length == 1)
                            {

                                TimeSpan lastLap = TimeSpan.ParseExact(e.Graphics.LastTime, "m\\:ss\\:fff", null);
                                double lastLapMilliseconds = lastLap.TotalMilliseconds;
                                sharedMedel.LapTimePreviousSelf = float.Parse(lastLapMilliseconds.ToString(), new CultureInfo("en-US"));
                            }
                            else if (e.Graphics.LastTime.Split(':')[0].Length == 2)
                            {

                                TimeSpan lastLap = TimeSpan.ParseExact(e.Graphics.LastTime, "mm\\:ss\\:fff", null);
                                double lastLapMilliseconds = lastLap.TotalMilliseconds;
                                sharedMedel.LapTimePreviousSelf = float.Parse(lastLapMilliseconds.ToString(), new CultureInfo("en-US"));
                            }
                            else if (e.Graphics.LastTime.Split(':')[0].Length == 3)
                            {

                                TimeSpan lastLap = TimeSpan.ParseExact(e.Graphics.LastTime, "mmm\\:ss\\:fff", null);
                                double lastLapMilliseconds = lastLap.TotalMilliseconds;
                                sharedMedel.LapTimePreviousSelf = float.Parse(lastLapMilliseconds.ToString(), new CultureInfo("en-US"));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                }
                catch (Exception)
                {
                }
                
                sharedMedel.NumberOfLaps = e.Graphics.NumberOfLaps;
                sharedMedel.BestTime = e.Graphics.iBestTime;
                // Counts the lap in progress, so with 3 completed laps this is 4.
                sharedMedel.CurrentNumBer = e.Graphics.CompletedLaps + 1;
                sharedMedel.SessionTimeRemaining = e.Graphics.SessionTimeLeft;
                // Builds a new DriverData on every frame. Only Place is set; DataParser reads it
                // for Ranking.
                sharedMedel.driverDataSinglePerson = new DriverData();
                sharedMedel.driverDataSinglePerson.Place = e.Graphics.Position;
                sharedMedel.LapTimeCurrentSelf = float.Parse(e.Graphics.iCurrentTime.ToString(), new CultureInfo("en-US"));
                sharedMedel.PitWindowStatus = (int)e.Graphics.IsInPit;
                sharedMedel.PitState = (int)e.Graphics.IsInPit;
                // Set to 1 when the car is either in the pit or in the pit lane.
                pluginDateModel.PitLimiterOn = e.Graphics.IsInPit > 0 || e.Graphics.isInPitLane > 0 ? 1 : 0;

                // Until one lap is complete, a fixed zero string is shown instead of the game's
                // text.
                if (e.Graphics.CompletedLaps > 0)
                    pluginDateModel.LastLapTime = e.Graphics.LastTime;
                else
                    pluginDateModel.LastLapTime = "00:00:000"; ;

                try
                {
                    pluginDateModel.CurrentLaptime = e.Graphics.CurrentTime;
                }
                catch (Exception)
                {
                }
                
                // Cached for DataParser's flag mapping and for the TC/ABS loop's live check. These
                // lines are skipped if an earlier line in the try throws.
                flags = Graphics.Flags;
                aC_STATUS = Graphics.Status;
            }
            catch (Exception ee)
            {
            }
            
        }

        /// <summary>
        /// Sends the device flags from the raw physics, then parses and publishes the models. The
        /// later checks run after the first ones, so a speed below 20 or an aid set to 0 always
        /// ends the frame with ABS and TC false.
        /// </summary>
        public void ac_PhysicsUpdated(object sender, PhysicsEventArgs e)
        {
            this._Physices = e.Physics;

            DataParser(e);
            // ABS counts only with the aid on, above 20 km/h and with the brake past half. It
            // fires if any wheel's absolute slip exceeds the ABS setting by more than myAbsDiff.
            // Example: Abs 0.3, myAbsDiff 0.2 and a slip of 0.6 give 0.3 > 0.2, so the flag is
            // true.
            if (e.Physics.Abs != 0 && e.Physics.SpeedKmh > 20 && e.Physics.Brake > 0.5)
            {
                if (Math.Abs(e.Physics.WheelSlip[0]) - e.Physics.Abs > myAbsDiff || Math.Abs(e.Physics.WheelSlip[1]) - e.Physics.Abs > myAbsDiff ||
                   Math.Abs(e.Physics.WheelSlip[2]) - e.Physics.Abs > myAbsDiff || Math.Abs(e.Physics.WheelSlip[3]) - e.Physics.Abs > myAbsDiff)
                {
                    _helper.SendDataByType("ABS", true);
                }
                else
                {
                    _helper.SendDataByType("ABS", false);
                }
            }
            else
            {
                _helper.SendDataByType("ABS", false);
            }

            // TC checks only the rear wheels (indices 2 and 3) and uses signed slip. It needs
            // speed above 30 km/h, throttle above 0.1 and brake below 0.1, so between 20 and 30
            // km/h it is always false.
            if (e.Physics.TC != 0 && e.Physics.SpeedKmh > 30 && e.Physics.Gas > 0.1 && e.Physics.Brake < 0.1)
            {
                if (e.Physics.WheelSlip[2] - e.Physics.TC > myTcDiff || e.Physics.WheelSlip[3] - e.Physics.TC > myTcDiff)
                {
                    _helper.SendDataByType("TC", true);
                }
                else
                {
                    _helper.SendDataByType("TC", false);
                }
            }
            else
            {
                _helper.SendDataByType("TC", false);
            }

            if (e.Physics.SpeedKmh < 20)
            {
                _helper.SendDataByType("ABS", false);
                _helper.SendDataByType("TC", false);
            }

            if (e.Physics.Abs == 0)
            {
                _helper.SendDataByType("ABS", false);
            }

            if (e.Physics.TC == 0)
            {
                _helper.SendDataByType("TC", false);
            }

            // Above 5 km/h, any wheel over the threshold sends true. If no wheel is over it and at
            // least one is under it, false is sent. If every wheel equals the threshold exactly,
            // nothing is sent.
            if (e.Physics.SpeedKmh > 5)
            {

                if (e.Physics.WheelSlip[0] > MyTrackslip || e.Physics.WheelSlip[1] > MyTrackslip ||
                e.Physics.WheelSlip[2] > MyTrackslip || e.Physics.WheelSlip[3] > MyTrackslip)
                {
                    _helper.SendDataByType("WheelSlip", true);
                }
                else if (e.Physics.WheelSlip[0] < MyTrackslip || e.Physics.WheelSlip[1] < MyTrackslip ||
                e.Physics.WheelSlip[2] < MyTrackslip || e.Physics.WheelSlip[3] < MyTrackslip)
                {
                    _helper.SendDataByType("WheelSlip", false);
                }
            }
            else if(e.Physics.SpeedKmh < 5 || e.Physics.WheelSlip[0] < MyTrackslip || e.Physics.WheelSlip[1] < MyTrackslip ||
                e.Physics.WheelSlip[2] < MyTrackslip || e.Physics.WheelSlip[3] < MyTrackslip)
            {
                _helper.SendDataByType("WheelSlip", false);
            }
            // Above 20 km/h, any wheel turning slower than 1 in absolute value is treated as
            // locked. At exactly 20 km/h no lock message is sent at all.
            if (e.Physics.SpeedKmh > 20)
            {
                if (Math.Abs(e.Physics.WheelAngularSpeed[0]) < 1 || Math.Abs(e.Physics.WheelAngularSpeed[1]) < 1
                    || Math.Abs(e.Physics.WheelAngularSpeed[2]) < 1 || Math.Abs(e.Physics.WheelAngularSpeed[3]) < 1)
                {
                    _helper.SendDataByType("lock", true);
                }
                else if (Math.Abs(e.Physics.WheelAngularSpeed[0]) > 1 || Math.Abs(e.Physics.WheelAngularSpeed[1]) > 1
                    || Math.Abs(e.Physics.WheelAngularSpeed[2]) > 1 || Math.Abs(e.Physics.WheelAngularSpeed[3]) > 1)
                {
                    _helper.SendDataByType("lock", false);
                }
            }
            if (e.Physics.SpeedKmh < 20)
            {
                _helper.SendDataByType("lock", false);
            }
        }

        /// <summary>
        /// Returns the appSettings value for the key, or null when the key is absent. A read
        /// failure is written to the console and the initial empty string is returned.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            string result = "";
            try
            {//根据Key读取<add>元素的Value
                result = ConfigurationManager.AppSettings[key];
            }
            catch (Exception ex)
            {
                Console.WriteLine("读取配置文件失败：" + ex);
            }
            //返回读取值
            return result;
        }

        /// <summary>
        /// A single instance is filled on every frame and handed to ShareMedelData, so other
        /// readers see it change in place.
        /// </summary>
        SharedMedel sharedMedel = new SharedMedel();
        private AidSettings aidSettings;
        private PlayerData playerData;
        private PitMenuState pitMenuState;
        private DriverData driverData;
        /// <summary>
        /// Copies the physics into sharedMedel, derives the display strings in pluginDateModel, and
        /// then publishes both. The second half runs after the try, so it uses whatever sharedMedel
        /// held when a parse step failed.
        /// </summary>
        private void DataParser(PhysicsEventArgs e)
        {
            try
            {
                // When the speed's text contains a '.', only the digits before it are kept; for
                // example 123.7 becomes 123. Otherwise the raw value is stored.
                if (e.Physics.SpeedKmh.ToString().Contains("."))
                    sharedMedel.CarSpeed = (float)double.Parse(e.Physics.SpeedKmh.ToString().Split('.')[0], new CultureInfo("en-US"));
                else
                    sharedMedel.CarSpeed = e.Physics.SpeedKmh;

                aidSettings = new AidSettings
                {
                    Abs = e.Physics.Abs,
                    Tc = e.Physics.TC,
                };

                sharedMedel.AidSettings = aidSettings;
                sharedMedel.Brake = e.Physics.Brake;
                sharedMedel.PacketId = e.Physics.PacketId;
                sharedMedel.Brake = e.Physics.Brake;

                // Convert.ToInt32 rounds a float to the nearest even integer at .5, so 12.5 gives
                // 12 and 13.5 gives 14.
                pitMenuState = new PitMenuState
                {
                    Fuel = Convert.ToInt32(e.Physics.Fuel, new CultureInfo("en-US"))
                };

                sharedMedel.PitMenuState = pitMenuState;
                sharedMedel.Gear = e.Physics.Gear;
                sharedMedel.EngineRps = float.Parse(e.Physics.Rpms.ToString(), new CultureInfo("en-US"));
                sharedMedel.SteerAngle = e.Physics.SteerAngle;
                sharedMedel.Acc = e.Physics.AccG;

                // AngularVelocity holds the angular speeds of wheels 0 to 2, not the body
                // rotation. Suspension values pass through an en-US string and back, so they
                // arrive as doubles.
                playerData = new PlayerData
                {
                    Velocity = new Vector3<double>
                    {
                        X = e.Physics.Velocity[0],
                        Y = e.Physics.Velocity[1],
                        Z = e.Physics.Velocity[2]
                    },
                    AngularVelocity = new Vector3<double>
                    {
                        X = e.Physics.WheelAngularSpeed[0],
                        Y = e.Physics.WheelAngularSpeed[1],
                        Z = e.Physics.WheelAngularSpeed[2]
                    },
                    SuspensionTravelMetersFrontLeft = double.Parse(e.Physics.SuspensionTravel[0].ToString(new CultureInfo("en-US")), new CultureInfo("en-US")),
                    SuspensionTravelMetersFrontRight = double.Parse(e.Physics.SuspensionTravel[1].ToString(new CultureInfo("en-US")), new CultureInfo("en-US")),
                    SuspensionTravelMetersRearLeft = double.Parse(e.Physics.SuspensionTravel[2].ToString(new CultureInfo("en-US")), new CultureInfo("en-US")),
                    SuspensionTravelMetersRearRight = double.Parse(e.Physics.SuspensionTravel[3].ToString(new CultureInfo("en-US")), new CultureInfo("en-US"))
                };

                sharedMedel.Player = playerData;

                sharedMedel.TirePressure = new TireData<float>
                {
                    FrontLeft = (float)e.Physics.WheelsPressure[0],
                    FrontRight = (float)e.Physics.WheelsPressure[1],
                    RearLeft = (float)e.Physics.WheelsPressure[2],
                    RearRight = (float)e.Physics.WheelsPressure[3]
                };

                sharedMedel.TireGrip = new TireData<float>
                {
                    FrontLeft = (float)e.Physics.WheelSlip[0],
                    FrontRight = (float)e.Physics.WheelSlip[1],
                    RearLeft = (float)e.Physics.WheelSlip[2],
                    RearRight = (float)e.Physics.WheelSlip[3]
                };

                sharedMedel.TireLoad = new TireData<float>
                {
                    FrontLeft = e.Physics.WheelLoad[0],
                    FrontRight = e.Physics.WheelLoad[1],
                    RearLeft = e.Physics.WheelLoad[2],
                    RearRight = e.Physics.WheelLoad[3]
                };

                sharedMedel.TireWear = new TireData<float>
                {
                    FrontLeft = e.Physics.TyreWear[0],
                    FrontRight = e.Physics.TyreWear[1],
                    RearLeft = e.Physics.TyreWear[2],
                    RearRight = e.Physics.TyreWear[3]
                };

                sharedMedel.TireDirt = new TireData<float>
                {
                    FrontLeft = e.Physics.TyreDirtyLevel[0],
                    FrontRight = e.Physics.TyreDirtyLevel[1],
                    RearLeft = e.Physics.TyreDirtyLevel[2],
                    RearRight = e.Physics.TyreDirtyLevel[3]
                };

                sharedMedel.TireTemperature = new TireData<float>
                {
                    FrontLeft = e.Physics.TyreCoreTemperature[0],
                    FrontRight = e.Physics.TyreCoreTemperature[1],
                    RearLeft = e.Physics.TyreCoreTemperature[2],
                    RearRight = e.Physics.TyreCoreTemperature[3]
                };

                sharedMedel.Camber = new TireData<float>
                {
                    FrontLeft = (float)e.Physics.CamberRad[0],
                    FrontRight = (float)e.Physics.CamberRad[1],
                    RearLeft = (float)e.Physics.CamberRad[2],
                    RearRight = (float)e.Physics.CamberRad[3]
                };

                // A new one-element array on every frame; DRSOpen later reads element 0.
                driverData = new DriverData();
                driverData.DrsState = Convert.ToInt32(e.Physics.Drs, new CultureInfo("en-US"));
                sharedMedel.DriverData = new DriverData[1];
                sharedMedel.DriverData[0] = driverData;

                sharedMedel.CarOrientation = new Orientation<float>
                {
                    Pitch = e.Physics.Pitch,
                    Roll = e.Physics.Roll,
                    Yaw = e.Physics.Heading
                };

                sharedMedel.CarDamage = new CarDamage
                {
                    Engine = e.Physics.CarDamage[0],
                    Transmission = e.Physics.CarDamage[1],
                    Aerodynamics = e.Physics.CarDamage[2],
                    Suspension = e.Physics.CarDamage[3]
                };

                sharedMedel.accG_vertical = e.Physics.AccG[0];
                sharedMedel.accG_horizontal = e.Physics.AccG[1];
                sharedMedel.accG_frontal = e.Physics.AccG[2];

                // A positive engine RPM sets GamePaused to 1 and IsDriving to true; zero or less
                // sets them to 0 and false.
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
                _logger.Error("AC解析数据报错：" + ex.ToString());
            }


            // Shifts the game's gear by one, so 0 becomes "-1", 1 becomes "0" and 2 becomes "1".
            pluginDateModel.Gear = (sharedMedel.Gear - 1).ToString();

            // Rounds RPM to a whole number, for example 6543.6 to "6544".
            pluginDateModel.RPM = sharedMedel.EngineRps.ToString("0", new CultureInfo("en-US"));

            if (sharedMedel.PlayerName != null)
                pluginDateModel.Surname = Encoding.Default.GetString(sharedMedel.PlayerName);

            // Scales each pressure by 0.0689 and keeps two decimals, for example 26 times 0.0689
            // is 1.7914, shown as "1.79".
            pluginDateModel.LeftFontTirePressure = (sharedMedel.TirePressure.FrontLeft * 0.0689f).ToString("0.00", new CultureInfo("en-US")) + "";
            pluginDateModel.RightFontTirePressure = (sharedMedel.TirePressure.FrontRight * 0.0689f).ToString("0.00", new CultureInfo("en-US")) + "";
            pluginDateModel.LeftBackTirePressure = (sharedMedel.TirePressure.RearLeft * 0.0689f).ToString("0.00", new CultureInfo("en-US")) + "";
            pluginDateModel.RightBackTirePressure = (sharedMedel.TirePressure.RearRight * 0.0689f).ToString("0.00", new CultureInfo("en-US")) + "";

            // Keeps the integer part of the wear value, for example "98.6" becomes "98".
            pluginDateModel.LeftFontTireResidue = sharedMedel.TireWear.FrontLeft.ToString(new CultureInfo("en-US")).Split('.').First();
            pluginDateModel.RightFontTireResidue = sharedMedel.TireWear.FrontRight.ToString(new CultureInfo("en-US")).Split('.').First();
            pluginDateModel.LeftBackTireResidue = sharedMedel.TireWear.RearLeft.ToString(new CultureInfo("en-US")).Split('.').First();
            pluginDateModel.RightBackTireResidue = sharedMedel.TireWear.RearRight.ToString(new CultureInfo("en-US")).Split('.').First();


            // Only one core temperature exists per tyre, so the same value fills the left, centre
            // and right readings.
            TireTemperature tireTemperatureLeftFont = new TireTemperature();
            tireTemperatureLeftFont.Left = sharedMedel.TireTemperature.FrontLeft;
            tireTemperatureLeftFont.Center = sharedMedel.TireTemperature.FrontLeft;
            tireTemperatureLeftFont.Right = sharedMedel.TireTemperature.FrontLeft;

            pluginDateModel.LeftFontTyre = tireTemperatureLeftFont;

            TireTemperature tireTemperatureRightFont = new TireTemperature();
            tireTemperatureRightFont.Left = sharedMedel.TireTemperature.FrontRight;
            tireTemperatureRightFont.Center = sharedMedel.TireTemperature.FrontRight;
            tireTemperatureRightFont.Right = sharedMedel.TireTemperature.FrontRight;
            pluginDateModel.RightFontTyre = tireTemperatureRightFont;

            TireTemperature tireTemperatureLeftBack = new TireTemperature();
            tireTemperatureLeftBack.Left = sharedMedel.TireTemperature.RearLeft;
            tireTemperatureLeftBack.Center = sharedMedel.TireTemperature.RearLeft;
            tireTemperatureLeftBack.Right = sharedMedel.TireTemperature.RearLeft;
            pluginDateModel.LeftBackTyre = tireTemperatureLeftBack;

            TireTemperature tireTemperatureRightBack = new TireTemperature();
            tireTemperatureRightBack.Left = sharedMedel.TireTemperature.RearRight;
            tireTemperatureRightBack.Center = sharedMedel.TireTemperature.RearRight;
            tireTemperatureRightBack.Right = sharedMedel.TireTemperature.RearRight;
            pluginDateModel.RightBackTyre = tireTemperatureRightBack;

            pluginDateModel.EngineMode = sharedMedel.EngineMapSetting.ToString(new CultureInfo("en-US"));
            pluginDateModel.TC1 = sharedMedel.GearDashboard.ToString(new CultureInfo("en-US"));
            pluginDateModel.TC2 = sharedMedel.Gear.ToString(new CultureInfo("en-US"));
            pluginDateModel.ABS = sharedMedel.AidSettings.Abs.ToString(new CultureInfo("en-US"));

            pluginDateModel.TireWearLeftFont = sharedMedel.TireWear.FrontLeft.ToString(new CultureInfo("en-US"));
            pluginDateModel.TireWearRightFont = sharedMedel.TireWear.FrontRight.ToString(new CultureInfo("en-US"));
            pluginDateModel.TireWearLeftBack = sharedMedel.TireWear.RearLeft.ToString(new CultureInfo("en-US"));
            pluginDateModel.TyreTempM = e.Physics.TyreTempM;
            // Scales the fraction to a percentage, so 0.58 becomes 58.
            pluginDateModel.frontBrakeBias = e.Physics.BrakeBias * 100;
            var flag = "0";
            // An enum's hash code is its underlying value. Here 0 and 3 map to themselves, 1 and 2
            // swap, and any other value falls back to "0".
            switch (flags.GetHashCode())
            {
                case 0:
                    flag = "0";
                    break;
                case 2:
                    flag = "1";
                    break;
                case 1:
                    flag = "2";
                    break;
                case 3:
                    flag = "3";
                    break;
            }
            pluginDateModel.flag = Convert.ToInt32(flag, new CultureInfo("en-US"));

            pluginDateModel.TireWearRightBack = sharedMedel.TireWear.RearRight.ToString(new CultureInfo("en-US"));

            try
            {
                pluginDateModel.fuelRemaining = e.Physics.Fuel;
                pluginDateModel.fuelMix = "0";
                pluginDateModel.Speed = sharedMedel.CarSpeed.ToString("0", new CultureInfo("en-US"));
                pluginDateModel.LapNumber = sharedMedel.NumberOfLaps;
                pluginDateModel.CurrentNumber = sharedMedel.CurrentNumBer;
                // Example: 10 laps with 3 completed gives current 4 and remaining 6. With a lap
                // count of 0 the result is negative.
                pluginDateModel.RemainingNumber = (pluginDateModel.LapNumber) - pluginDateModel.CurrentNumber;
                pluginDateModel.Ranking = sharedMedel.driverDataSinglePerson.Place;
                pluginDateModel.GamePaused = sharedMedel.GamePaused;
                pluginDateModel.isEngineLimiterOn = e.Physics.PitLimiterOn.ToString();
                pluginDateModel.DRSOpen = sharedMedel.DriverData[0].DrsState;
                // Always reported as allowed; only DRSOpen comes from the game.
                pluginDateModel.DRSAllow = 1;
                pluginDateModel.MaxRPM = sharedMedel.MaxEngineRps.ToString(new CultureInfo("en-US"));
                pluginDateModel.LapSpeedDifference = e.Physics.PerformanceMeter.ToString("0.00", new CultureInfo("en-US"));
            }
            catch (Exception ex)
            {
            }


            // Publishes only after every field is set, so listeners receive a complete frame. Both
            // calls hand over the same long-lived instances on every frame.
            MSGActionDel.SetRegionMSG(pluginDateModel);

            ShareMedelData.SharedMedel = this.sharedMedel;
        }
    }
}
