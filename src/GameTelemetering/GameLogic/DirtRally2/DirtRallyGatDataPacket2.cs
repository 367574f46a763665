/*
 * Receives UDP telemetry datagrams on local port 20777 on a background thread and reads each one
 * as 4-byte floats at fixed offsets, in the machine's byte order. Speed and the four wheel speeds
 * decide a lock on/off command sent through the USB helper. DataParser then copies the same
 * offsets into the shared model, publishes it, and fills a display model that it hands on. OpenUdp
 * starts the listener. CloseUdp stops it by clearing _canRun, waiting for _running to drop, then
 * disposing the socket and aborting the thread. The public speed, wheel, Gas and Brake fields and
 * both models are written on the listener thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using GameTelemetering.DeviceHelpers;
using NLog;
using CyneMexTool;
using GameTelemetering.ShareMedelInterface;

namespace GameTelemetering.GameLogic.DirtRally2
{
	public class DirtRallyGatDataPacket2
	{
		private readonly ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
		private int count;
		/// <summary>
		/// Created with the object, so constructing an instance binds local UDP port 20777 on any
		/// local address before OpenUdp is called.
		/// </summary>
		private UdpClient CommonUdpClient = new UdpClient(20777);
		/// <summary>
		/// Receive overwrites this with the sender of each datagram; OpenUdp seeds it with Any:0.
		/// </summary>
		private IPEndPoint commonReceiveIPEndPoint;
		private Thread thread_dr;
		/// <summary>
		/// Holds the latest datagram; the lock check and DataParser both read from it.
		/// </summary>
		private byte[] commonMsgBuff;
		private StringBuilder sbMsg = new StringBuilder();
		private PluginDateModel pluginDateModel = new PluginDateModel();

		/// <summary>
		/// Km/h, taken from the m/s float at offset 28 times 3.6.
		/// </summary>
		public double speed;

		/// <summary>
		/// Raw values from offsets 100, 104, 108 and 112 in that index order, which DataParser
		/// labels RearLeft, RearRight, FrontLeft and FrontRight.
		/// </summary>
		public double[] wheelSpeed = new double[4];

		/// <summary>
		/// Raw float at offset 116; Brake below comes from offset 124.
		/// </summary>
		public double Gas;
		public double Brake;
		private USBConnectHelper _helper;
        private double Dirtrally2 = Convert.ToDouble(GetAppConfig("Dirtrally2"), new CultureInfo("en-US"));

        /// <summary>
        /// Stop request: OpenUdp sets it and CloseUdp clears it. _running is set by the listener
        /// while its loop runs, and CloseUdp polls it.
        /// </summary>
        private bool _canRun;
        private bool _running;
        /// <summary>
        /// DataParser writes into this one instance for every datagram and publishes it to
        /// ShareMedelData.
        /// </summary>
        private SharedMedel _sharedMedel;

        public DirtRallyGatDataPacket2(USBConnectHelper helper)
        {
            _helper = helper;
		}

		public void OpenUdp()
		{
			_logger.Trace("打开UDP连接");
			this._canRun = true;
			this.commonReceiveIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
			// A background thread does not keep the process alive on exit.
			thread_dr = new Thread(this.ListenCommonMsg)
			{
				IsBackground = true
			};
			thread_dr.Start();
		}

		public void CloseUdp()
		{
			_logger.Trace("关闭UDP连接");
			this._canRun = false;
			int count = 0;
			// Receive has no timeout, so the listener only sees _canRun cleared after another
			// datagram arrives. This waits through at most 11 sleeps of 100 ms (about 1.1 s), then
			// forces _running off so closing cannot hang.
			while (this._running)
			{
				if (count > 10)
				{
					this._running = false;
					break;
				}
				count++;
				Thread.Sleep(100);
			}
			
            // Disposing closes the socket, which ends a Receive still blocked on the listener
            // thread with an exception.
            this.CommonUdpClient.Dispose();
			thread_dr.Abort();
		}

        /// <summary>
        /// Returns the appSettings value for the key, or null when the key is absent. If reading
        /// the config throws, it prints the error and returns an empty string.
        /// </summary>
        public static string GetAppConfig(string key)
        {
			string file;
			try
			{
				file = ConfigurationManager.AppSettings[key];
			}
			catch (Exception exception)
			{
                Console.WriteLine("读取配置文件失败：" + (exception == null ? null : exception.ToString()));
				file = "";
			}
			return file;
		}

		/// <summary>
		/// Loops once per datagram: receive, send the lock command, run DataParser, sleep. It exits
		/// only when _canRun is false at the top of an iteration.
		/// </summary>
		private void ListenCommonMsg()
		{
			this._running = true;
			while (this._canRun)
			{
                try
				{
                    
					List<float> values;
					try
					{
						this.commonMsgBuff = CommonUdpClient.Receive(ref this.commonReceiveIPEndPoint);
					}
					catch (SocketException socketException)
					{
						this._logger.Error(string.Concat("Socket链接异常，ex:", socketException.Message, socketException.Source));
						// A socket error leaves the thread at once.
						return;
					}
					catch (Exception exception)
					{
						// Other receive errors are only logged; the steps below then run on
						// whatever commonMsgBuff already held.
						this._logger.Error(string.Concat("Socket链接等待数据异常，ex:", exception.Message, exception.Source));
					}
					values = new List<float>();
					for (int i = 0; i < this.commonMsgBuff.Length - 4; i += 4)
					{
						try
						{
							values.Add(BitConverter.ToSingle(this.commonMsgBuff, i));
						}
						catch (Exception exception1)
						{
							break;
						}
					}
					// Each read needs the buffer to reach offset plus 4. A datagram shorter than
					// 128 bytes throws at its first read past the end; the outer catch logs it,
					// and no lock command or parse happens for it.
					this.speed = (double)this.GetFloatByBytes(this.commonMsgBuff, 28, 4) * 3.6;
					this.wheelSpeed[0] = (double)this.GetFloatByBytes(this.commonMsgBuff, 100, 4);
					this.wheelSpeed[1] = (double)this.GetFloatByBytes(this.commonMsgBuff, 104, 4);
					this.wheelSpeed[2] = (double)this.GetFloatByBytes(this.commonMsgBuff, 108, 4);
					this.wheelSpeed[3] = (double)this.GetFloatByBytes(this.commonMsgBuff, 112, 4);
					this.Gas = (double)this.GetFloatByBytes(this.commonMsgBuff, 116, 4);
					this.Brake = (double)this.GetFloatByBytes(this.commonMsgBuff, 124, 4);
					this._logger.Trace("speed:" + this.speed + ",Gas:" + this.Gas + ",Brake:" + this.Brake + ",wheelSpeed[0]:" + this.wheelSpeed[0] + ",wheelSpeed[1]:" + this.wheelSpeed[1] + ",wheelSpeed[2]:" + this.wheelSpeed[2] + ",wheelSpeed[3] :" + this.wheelSpeed[3]);
					// Lock-on needs speed above 10 km/h and any one wheel below the threshold. For
					// example, with threshold 0.5, speed 40 and wheels 12, 12, 0.2, 12, the lock
					// is sent true. Otherwise it is released when speed is under 10 or any wheel
					// exceeds the threshold. At exactly 10 km/h with no wheel above the threshold,
					// nothing is sent.
					if (this.speed > 10 && (Math.Abs(this.wheelSpeed[0]) < Dirtrally2 || Math.Abs(this.wheelSpeed[1]) < Dirtrally2 || Math.Abs(this.wheelSpeed[2]) < Dirtrally2 || Math.Abs(this.wheelSpeed[3]) < Dirtrally2))
					{
						this._helper.SendDataByType("lock", true);
					}
					else if (this.speed < 10 || Math.Abs(this.wheelSpeed[0]) > Dirtrally2 || Math.Abs(this.wheelSpeed[1]) > Dirtrally2 || Math.Abs(this.wheelSpeed[2]) > Dirtrally2 || Math.Abs(this.wheelSpeed[3]) > Dirtrally2)
					{
						Console.WriteLine("22");
						this._helper.SendDataByType("lock", false);
					}

                    // Parses the same buffer again for the full model.
                    DataParser(this.commonMsgBuff);
                    this.sbMsg.Clear();


				}
				catch (Exception exception2)
				{
					this._logger.Debug("尘埃2数据处理异常：ex:" + exception2.Message);
				}
				// Paces the loop; datagrams arriving meanwhile wait in the socket's receive
				// buffer.
				Thread.Sleep(5);
			}
			this._running = false;
		}


        /// <summary>
        /// Copies length bytes starting at startIndex into a fresh 4-byte array and converts them.
        /// A length under 4 leaves the high bytes zero, and a length above 4 throws once the copy
        /// passes index 3. An offset past the buffer's end throws IndexOutOfRangeException, which
        /// callers' catch blocks absorb.
        /// </summary>
        public float GetFloatByBytes(byte[] bytes, int startIndex, int length = 4)
        {
            var floatBytes = new byte[4];
            var index = 0;

            for (var i = startIndex; i < startIndex + length; i++)
            {
                floatBytes[index] = bytes[i];
                index++;
            }

            return BitConverter.ToSingle(floatBytes, 0);
        }
        /// <summary>
        /// Offsets 0 to 151 are read for every datagram; offsets 156 to 255 only when it is longer
        /// than 160 bytes. The shared model is published first, then the display model is filled
        /// and sent. Any exception logs, skips every later step and keeps the fields already
        /// written.
        /// </summary>
        public void DataParser(byte[] commonMsgBuff) {

            try {
                _sharedMedel.TotalTime = GetFloatByBytes(commonMsgBuff, 0);

                // Seconds become whole milliseconds: 83.4567 s gives 83456.7, formatted as "83457"
                // and parsed back as 83457.
                _sharedMedel.LapTimeCurrentSelf = float.Parse((GetFloatByBytes(commonMsgBuff, 4)*1000).ToString("0"),
                        new CultureInfo("en-US"));


                _sharedMedel.LapDistance = GetFloatByBytes(commonMsgBuff, 8);
                _sharedMedel.TotalDistance = GetFloatByBytes(commonMsgBuff, 12);

                var worldPosition = new Vector3<double>
                {
                    X = GetFloatByBytes(commonMsgBuff, 16),
                    Y = GetFloatByBytes(commonMsgBuff, 20),
                    Z = GetFloatByBytes(commonMsgBuff, 24)
                };
                var player = new PlayerData
                {
                    Position = worldPosition
                };
                // Despite the name this is km/h, rounded to a whole number: 25 m/s gives 90,
                // stored as 90.
                var currentSpeedMs = GetFloatByBytes(commonMsgBuff, 28) * 3.6;
               _sharedMedel.CarSpeed =
                    float.Parse(currentSpeedMs.ToString("0", new CultureInfo("en-US")));
                player.Velocity = new Vector3<double>
                {
                    X = GetFloatByBytes(commonMsgBuff, 32),
                    Y = GetFloatByBytes(commonMsgBuff, 36),
                    Z = GetFloatByBytes(commonMsgBuff, 40)
                };

                player.Orientation = new Vector3<double>
                {
                    X = GetFloatByBytes(commonMsgBuff, 44),
                    Y = GetFloatByBytes(commonMsgBuff, 48),
                    Z = GetFloatByBytes(commonMsgBuff, 52)
                };

                player.AngularVelocity = new Vector3<double>
                {
                    X = GetFloatByBytes(commonMsgBuff, 56),
                    Y = GetFloatByBytes(commonMsgBuff, 60),
                    Z = GetFloatByBytes(commonMsgBuff, 64)
                };

                player.SuspensionDeflection = new TireData<double>
                {
                    RearLeft = GetFloatByBytes(commonMsgBuff, 68),
                    RearRight = GetFloatByBytes(commonMsgBuff, 72),
                    FrontLeft = GetFloatByBytes(commonMsgBuff, 76),
                    FrontRight = GetFloatByBytes(commonMsgBuff, 80)
                };

                player.SuspensionVelocity = new TireData<double>
                {
                    RearLeft = GetFloatByBytes(commonMsgBuff, 84),
                    RearRight = GetFloatByBytes(commonMsgBuff, 88),
                    FrontLeft = GetFloatByBytes(commonMsgBuff, 92),
                    FrontRight = GetFloatByBytes(commonMsgBuff, 96)
                };

                // These offsets match the public wheelSpeed entries read in the listener.
                var wheelSpeed = new TireData<float>
                {
                    RearLeft = GetFloatByBytes(commonMsgBuff, 100),
                    RearRight = GetFloatByBytes(commonMsgBuff, 104),
                    FrontLeft = GetFloatByBytes(commonMsgBuff, 108),
                    FrontRight = GetFloatByBytes(commonMsgBuff, 112)
                };
                _sharedMedel.TireSpeed = wheelSpeed;

                _sharedMedel.ThrottleRaw= GetFloatByBytes(commonMsgBuff, 116);
                _sharedMedel.SteerInputRaw= GetFloatByBytes(commonMsgBuff, 120);
                _sharedMedel.BrakeRaw= GetFloatByBytes(commonMsgBuff, 124);


                _sharedMedel.ClutchRaw = GetFloatByBytes(commonMsgBuff, 128);
                // Works only for whole values: 3.0 prints "3" and parses as 3. A fractional value
                // such as 2.5 makes int.Parse throw and abandons the rest of the parse.
                _sharedMedel.Gear = int.Parse(
                    GetFloatByBytes(commonMsgBuff, 132).ToString());


                // Every wheel gets the same float from offset 136.
                var lateralForce = new TireData<float>
                {
                    FrontLeft = GetFloatByBytes(commonMsgBuff, 136),
                    FrontRight = GetFloatByBytes(commonMsgBuff, 136),
                    RearLeft = GetFloatByBytes(commonMsgBuff, 136),
                    RearRight = GetFloatByBytes(commonMsgBuff, 136)
                };
                _sharedMedel.LateralForce = lateralForce;
               
                // Only FrontLeft is set; the other wheels keep TireData's defaults.
                _sharedMedel.LongitudinalForce= new TireData<float>
                {
					FrontLeft = GetFloatByBytes(commonMsgBuff, 140)
                };
                // For datagrams longer than 160 bytes this is overwritten from offset 236 below.
                _sharedMedel.CompletedLaps = int.Parse(
                   GetFloatByBytes(commonMsgBuff, 144).ToString(), new CultureInfo("en-US"));
                // The raw float is scaled by 10, so 450 becomes 4500; the IsDriving test below
                // works on the scaled value.
                _sharedMedel.EngineRps = GetFloatByBytes(commonMsgBuff, 148) * 10;


                var vehicleInfo = new DriverInfo();
                _sharedMedel.VehicleInfo = vehicleInfo;

                // The block reads up to offset 248, so it needs 252 bytes. A datagram of 161 to
                // 251 bytes throws partway, leaving earlier fields set and nothing published.
                if (commonMsgBuff.Length > 160) {
                    try {
                        // A parse failure here is swallowed so the rest of the block still runs.
                        _sharedMedel.VehicleInfo.SlotId = int.Parse(
                        GetFloatByBytes(commonMsgBuff, 156).ToString());

                    } catch (Exception) { }

				
				
                    _sharedMedel.kersLevel = GetFloatByBytes(commonMsgBuff, 160);
                    _sharedMedel.kersLevelMax = GetFloatByBytes(commonMsgBuff, 164);
                    _sharedMedel.Drs = new DRS
                    {
                        Equipped = int.Parse(GetFloatByBytes(commonMsgBuff, 168).ToString())
                    };

                    _sharedMedel.AidSettings = new AidSettings
                    {
                        Tc = int.Parse(
                            GetFloatByBytes(commonMsgBuff, 172).ToString(), new CultureInfo("en-US")),
                        Abs = int.Parse(
                           GetFloatByBytes(commonMsgBuff, 176).ToString(), new CultureInfo("en-US"))
                    };

                    _sharedMedel.PitMenuState = new PitMenuState
                    {
                        Fuel = Convert.ToInt32(GetFloatByBytes(commonMsgBuff, 180))
                    };
                    _sharedMedel.FuelCapacity = GetFloatByBytes(commonMsgBuff, 184);
                    _sharedMedel.InPits = int.Parse(
                       GetFloatByBytes(commonMsgBuff, 188).ToString(), new CultureInfo("en-US"));
                    // TrackSector and CurrentSector both come from offset 192.
                    _sharedMedel.TrackSector = int.Parse(
                      GetFloatByBytes(commonMsgBuff, 192).ToString(), new CultureInfo("en-US"));
                    _sharedMedel.CurrentSector = int.Parse(
                      GetFloatByBytes(commonMsgBuff, 192).ToString(), new CultureInfo("en-US"));
                    _sharedMedel.SectorTimesBestSelf = new Sectors<float>
                    {
                        Sector1 = GetFloatByBytes(commonMsgBuff, 196),
                        Sector2 = GetFloatByBytes(commonMsgBuff, 200),


                    };
                    _sharedMedel.BrakeTemp = new TireData<BrakeTemp>
                    {
                        RearLeft = new BrakeTemp
                        {
                            CurrentTemp = GetFloatByBytes(commonMsgBuff, 204)
                        },
                        RearRight = new BrakeTemp
                        {
                            CurrentTemp = GetFloatByBytes(commonMsgBuff, 208)
                        },
                        FrontLeft = new BrakeTemp
                        {
                            CurrentTemp = GetFloatByBytes(commonMsgBuff, 212)
                        },
                        FrontRight = new BrakeTemp
                        {
                            CurrentTemp = GetFloatByBytes(commonMsgBuff, 216)
                        }
                    };
                    _sharedMedel.TirePressure = new TireData<float>
                    {
                        RearLeft = GetFloatByBytes(commonMsgBuff, 220),
                        RearRight = GetFloatByBytes(commonMsgBuff, 224),
                        FrontLeft = GetFloatByBytes(commonMsgBuff, 228),
                        FrontRight = GetFloatByBytes(commonMsgBuff, 232)
                    };


                    _sharedMedel.CompletedLaps = int.Parse(GetFloatByBytes(commonMsgBuff, 236)
                       .ToString("0"), new CultureInfo("en-US"));

                    var driverData = new DriverData();

                    _sharedMedel.NumberOfLaps =
                                int.Parse(GetFloatByBytes(commonMsgBuff, 240)
                                    .ToString("0"), new CultureInfo("en-US"));

                    // Replaces the TotalDistance read from offset 12 earlier.
                    _sharedMedel.TotalDistance =
                                double.Parse(GetFloatByBytes(commonMsgBuff, 244)
                                    .ToString(), new CultureInfo("en-US"));
                    _sharedMedel.LapTimePreviousSelf = GetFloatByBytes(commonMsgBuff, 248);



                    _sharedMedel.DriverData = new[] {
                    driverData
                };
                   
                }
                // A raw 9.5 scales to 95 and counts as driving with GamePaused 1; a raw 9.0 gives
                // 90, which is not above the cutoff.
                if (_sharedMedel.EngineRps>90) {
                    _sharedMedel.IsDriving = true;
                    _sharedMedel.GamePaused = 1; 
                } else {
                    _sharedMedel.GamePaused = 0;
                    _sharedMedel.IsDriving = false; 
                }
                _sharedMedel.Player = player;
                // Publication happens only when every read above succeeded.
                ShareMedelData.SharedMedel = _sharedMedel;

               
                // pluginDateModel is one instance reused for every datagram, so any field not
                // assigned for a packet keeps its previous value.
                pluginDateModel.Gear = _sharedMedel.Gear.ToString();
                pluginDateModel.RPM = _sharedMedel.EngineRps.ToString("0", new CultureInfo("en-US"));

                if (null != _sharedMedel.PlayerName) {
                    pluginDateModel.Surname = Encoding.Default.GetString(_sharedMedel.PlayerName);
                }


                // Pressures are rounded to whole numbers. They are only refreshed by the extended
                // block, so short datagrams show the last values read.
                pluginDateModel.LeftFontTirePressure = _sharedMedel.TirePressure.FrontLeft
                    .ToString("0", new CultureInfo("en-US"));
                pluginDateModel.RightFontTirePressure = _sharedMedel.TirePressure.FrontRight
                    .ToString("0", new CultureInfo("en-US"));
                pluginDateModel.LeftBackTirePressure = _sharedMedel.TirePressure.RearLeft
                    .ToString("0", new CultureInfo("en-US"));
                pluginDateModel.RightBackTirePressure = _sharedMedel.TirePressure.RearRight
                     .ToString("0", new CultureInfo("en-US"));



                // TireWear is not written anywhere in this parser; these read whatever
                // _sharedMedel already holds.
                pluginDateModel.LeftFontTireResidue = _sharedMedel.TireWear.FrontLeft
                      .ToString(new CultureInfo("en-US"));
                pluginDateModel.RightFontTireResidue = _sharedMedel.TireWear.FrontRight
                      .ToString(new CultureInfo("en-US"));
                pluginDateModel.LeftBackTireResidue = _sharedMedel.TireWear.RearLeft
                      .ToString(new CultureInfo("en-US"));
                pluginDateModel.RightBackTireResidue = _sharedMedel.TireWear.RearRight
                       .ToString(new CultureInfo("en-US"));





                // TireTemp, like TireWear, is read as _sharedMedel holds it; this parser does not
                // write it.
                var LeftFontTyre = new TireTemperature();
                LeftFontTyre.Left = _sharedMedel.TireTemp.FrontLeft.CurrentTemp.Left;
                LeftFontTyre.Center = _sharedMedel.TireTemp.FrontLeft.CurrentTemp.Center;
                LeftFontTyre.Right = _sharedMedel.TireTemp.FrontLeft.CurrentTemp.Right;
                pluginDateModel.LeftFontTyre = LeftFontTyre;

                var RightFontTyre = new TireTemperature();
                RightFontTyre.Left = _sharedMedel.TireTemp.FrontRight.CurrentTemp.Left;
                RightFontTyre.Center = _sharedMedel.TireTemp.FrontRight.CurrentTemp.Center;
                RightFontTyre.Right = _sharedMedel.TireTemp.FrontRight.CurrentTemp.Right;
                pluginDateModel.RightFontTyre = RightFontTyre;


                var LeftBackTyre = new TireTemperature();
                LeftBackTyre.Left = _sharedMedel.TireTemp.RearLeft.CurrentTemp.Left;
                LeftBackTyre.Center = _sharedMedel.TireTemp.RearLeft.CurrentTemp.Center;
                LeftBackTyre.Right = _sharedMedel.TireTemp.RearLeft.CurrentTemp.Right;
                pluginDateModel.LeftBackTyre = LeftBackTyre;

                var RightBackTyre = new TireTemperature();
                RightBackTyre.Left = _sharedMedel.TireTemp.RearRight.CurrentTemp.Left;
                RightBackTyre.Center = _sharedMedel.TireTemp.RearRight.CurrentTemp.Center;
                RightBackTyre.Right = _sharedMedel.TireTemp.RearRight.CurrentTemp.Right;
                pluginDateModel.RightBackTyre = RightBackTyre;

                // EngineMapSetting and GearDashboard are likewise not written here; TC2 repeats
                // the gear.
                pluginDateModel.EngineMode = _sharedMedel.EngineMapSetting.ToString(new CultureInfo("en-US"));
                pluginDateModel.TC1 = _sharedMedel.GearDashboard.ToString(new CultureInfo("en-US"));
                pluginDateModel.TC2 = _sharedMedel.Gear.ToString();
                pluginDateModel.ABS = _sharedMedel.AidSettings.Abs.ToString(new CultureInfo("en-US"));


                pluginDateModel.TireWearLeftFont = _sharedMedel.TireWear.FrontLeft
                    .ToString(new CultureInfo("en-US"));
                pluginDateModel.TireWearRightFont = _sharedMedel.TireWear.FrontRight
                   .ToString(new CultureInfo("en-US"));
                pluginDateModel.TireWearLeftBack = _sharedMedel.TireWear.RearLeft
                   .ToString(new CultureInfo("en-US"));
                pluginDateModel.TireWearRightBack = _sharedMedel.TireWear.RearRight
                   .ToString(new CultureInfo("en-US"));


                // The value is in seconds and shown as mm:ss:fff, so 83.457 becomes
                // "01:23:457". Hours are dropped, so 3723 s shows as "02:03:000".
                if (_sharedMedel.LapTimePreviousSelf > 0) {
                    var lastLapTime = TimeSpanFromMilliseconds(_sharedMedel.LapTimePreviousSelf * 1000);
                    pluginDateModel.LastLapTime = lastLapTime.Minutes.ToString().PadLeft(2, '0') + ":" + lastLapTime.Seconds.ToString().PadLeft(2, '0') + ":" + lastLapTime.Milliseconds.ToString().PadLeft(3, '0');
                } else {
                    pluginDateModel.LastLapTime = "00:00:000";
                }

                pluginDateModel.LapTimeCurrentSelf = _sharedMedel.LapTimeCurrentSelf;
                // LapTimeCurrentSelf is already in milliseconds, so there is no scaling here:
                // 83457 shows as "01:23:457".
                var currentLapTime = TimeSpanFromMilliseconds(_sharedMedel.LapTimeCurrentSelf);
                pluginDateModel.CurrentLaptime = currentLapTime.Minutes.ToString(new CultureInfo("en-US")).PadLeft(2, '0') + ":" + currentLapTime.Seconds.ToString(new CultureInfo("en-US")).PadLeft(2, '0') + ":" + currentLapTime.Milliseconds.ToString(new CultureInfo("en-US")).PadLeft(3, '0');


                pluginDateModel.CurrentNumber = _sharedMedel.NumberOfLaps;


                // CarSpeed is already a whole number, so "0" only drops any trailing fraction
                // text.
                pluginDateModel.Speed = _sharedMedel.CarSpeed.ToString("0", new CultureInfo("en-US"));
                if (commonMsgBuff.Length > 160) {

                    // Offset 252 needs a 256-byte datagram. A shorter one that passed the 160-byte
                    // test throws here, and the display model is not sent.
                    var flags = int.Parse(GetFloatByBytes(commonMsgBuff, 252).ToString("0"), new CultureInfo("en-US"));
                    // Values other than 1 to 4 leave the flag from an earlier packet in place.
                    switch (flags) {
                        case 1:
                            pluginDateModel.flag = default(Flags).Green;
                            break;
                        case 2:
                            pluginDateModel.flag = default(Flags).Blue;
                            break;
                        case 3:
                            pluginDateModel.flag = default(Flags).Yellow;
                            break;
                        case 4:
                            pluginDateModel.flag = default(Flags).Black;
                            break;
                    }
                }
                pluginDateModel.GamePaused = _sharedMedel.GamePaused;
                // Sends the display model only after every earlier step succeeded.
                MSGActionDel.SetRegionMSG(pluginDateModel);

  
            } catch (Exception ex) {
                // Any failure ends the parse for this datagram; the listener loop carries on with
                // the next one.
                this._logger.Error(string.Concat("尘埃数据解析异常，ex:", ex.Message, ex.Source));
                return;

            }



        }

        /// <summary>
        /// Clamps values beyond TimeSpan's range: positive infinity exceeds
        /// MaxValue.TotalMilliseconds and returns TimeSpan.MaxValue instead of letting
        /// FromMilliseconds throw.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(float milliseconds) {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds) {

                return TimeSpan.MaxValue;

            }

            return TimeSpan.FromMilliseconds(milliseconds);
        }


    }

}
