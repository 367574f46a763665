/*
 * Listens for UDP telemetry packets on local port 20777 on a background thread and decodes 4-byte
 * floats read from fixed byte offsets in each packet. For every packet the listener first updates
 * the public speed, wheel speed, gas and brake fields and sends a true or false "lock" signal
 * through the USB helper. It then calls DataParser, which copies the packet into the shared model
 * and a plugin display model and publishes both. The socket is bound when the object is
 * constructed, OpenUdp starts listening, and CloseUdp stops the loop and disposes the socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyneMexTool;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.GameLogic.ACC;
using GameTelemetering.ShareMedelInterface;
using NLog;
using Newtonsoft.Json;

namespace GameTelemetering.GameLogic.DirtRally1
{
	public class DirtRallyGatDataPacket1
	{
        /// <summary>
        /// Parse failures in DataParser are reported through this logger; receive failures are not
        /// logged.
        /// </summary>
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Wheel values from packet offsets 100, 104, 108 and 112, in that order. The listener
		/// thread rewrites them for every packet of at least 128 bytes.
		/// </summary>
		public double[] wheelSpeed = new double[4];
		/// <summary>
		/// The float at offset 28 multiplied by 3.6, so a raw 20 becomes 72. The lock decision
		/// compares it against 10.
		/// </summary>
		public double speed;
		/// <summary>
		/// Binding to port 20777 happens during construction, so creating an instance throws a
		/// SocketException if the port cannot be bound.
		/// </summary>
		UdpClient CommonUdpClient = new UdpClient(20777);
		/// <summary>
		/// Starts as any address and port 0, so packets from any sender are accepted. Each Receive
		/// overwrites it with the actual sender.
		/// </summary>
		IPEndPoint commonReceiveIPEndPoint;
		/// <summary>
		/// Holds only the most recent packet and is replaced on each receive.
		/// </summary>
		byte[] commonMsgBuff;
		Thread thread_dr;
		private int count = 0;
		StringBuilder sbMsg = new StringBuilder();
		/// <summary>
		/// Gas is read from offset 116 and Brake from offset 124 in the listener loop.
		/// </summary>
		public double Gas;
		public double Brake;
		/// <summary>
		/// A single instance is refilled and handed on for every parsed packet rather than created
		/// per packet.
		/// </summary>
		PluginDateModel pluginDateModel = new PluginDateModel();

		/// <summary>
		/// Receives the "lock" true/false commands decided in ListenCommonMsg.
		/// </summary>
		private USBConnectHelper _helper;
		/// <summary>
		/// 是否可以运行
		/// </summary>
		private bool _canRun;
		/// <summary>
		/// 是否在运行中
		/// </summary>
		private bool _running;

		/// <summary>
		/// Filled in place for every packet and then published. Members this parser never assigns
		/// keep whatever values they already had.
		/// </summary>
		private SharedMedel sharedMedel;
		public DirtRallyGatDataPacket1(USBConnectHelper helper)
		{
			_helper = helper;
		}

		/// <summary>
		/// 打开三个游戏共用的UDP
		/// </summary>
		public void OpenUdp()
		{
			_logger.Trace("打开UDP连接");
			// Must be set before the thread starts, otherwise the listener's while condition fails
			// at once and the thread exits.
			_canRun = true;
			//收UDP包
			commonReceiveIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
			// Background thread, so it does not keep the process alive if CloseUdp is never
			// called.
			thread_dr = new Thread(ListenCommonMsg);
			thread_dr.IsBackground = true;
			thread_dr.Start();
		}

		/// <summary>
		/// 关闭并释放三个游戏共用的UDP
		/// </summary>
		public void CloseUdp()
		{
			_logger.Trace("关闭UDP连接");
			// The listener only checks this flag after Receive returns, so clearing it alone does
			// not stop a receive that is already waiting.
			_canRun = false;

			//等待监听停止
			int timeOut = 0;
			// Waits at most 11 sleeps of 100 ms (about 1.1 s). After that, timeOut is 11 and
			// _running is forced to false so the method continues.
			while (_running)
			{
				if (timeOut > 10)
				{
					//超时后强制关闭
					_running = false;
				}
				else
				{
					timeOut++;
					//等待100毫秒
					Thread.Sleep(100);
				}
			}
			// Disposing the socket makes a blocked Receive throw. The listener catches that
			// exception, re-checks _canRun, sees false and exits.
			CommonUdpClient.Dispose();
			thread_dr.Abort();
		}

		/// <summary>
		/// 监听公用UDP数据
		/// 主要的游戏数据都在这里
		/// </summary>
		private void ListenCommonMsg()
		{
			// CloseUdp polls this flag to know when the loop has finished.
			_running = true;
			while (_canRun) {
				try
				{
					//收UDP包,这句是阻塞
					commonMsgBuff = CommonUdpClient.Receive(ref commonReceiveIPEndPoint);
				}
				catch (Exception)
				{
					// Any receive error, including the one caused by disposal, just retries the
					// loop.
					continue;
				}
				//包长度不足以读取下面的字段时跳过
				if (commonMsgBuff == null || commonMsgBuff.Length < 128)
				{
					// 128 bytes covers the fields read here, the last being Brake at offsets
					// 124–127. DataParser reads up to offset 251, so a packet of 128–251 bytes
					// passes this check but makes DataParser throw, and its catch logs the error.
					continue;
				}
				// Same value DataParser later stores as CarSpeed; it is read here for the lock
				// check.
				speed = GetFloatByBytes(commonMsgBuff, startIndex: 28) * 3.6;
				wheelSpeed[0] = GetFloatByBytes(commonMsgBuff, startIndex: 100);
				wheelSpeed[1] = (GetFloatByBytes(commonMsgBuff, startIndex: 104));
				wheelSpeed[2] = (GetFloatByBytes(commonMsgBuff, startIndex: 108));
				wheelSpeed[3] = (GetFloatByBytes(commonMsgBuff, startIndex: 112));
				Gas = GetFloatByBytes(commonMsgBuff, startIndex: 116);
				Brake = (GetFloatByBytes(commonMsgBuff, startIndex: 124));
				_logger.Trace($"speed:{speed},Gas:{Gas},Brake:{Brake},wheelSpeed[0]:{wheelSpeed[0]},wheelSpeed[1]:{wheelSpeed[1]},wheelSpeed[2]:{wheelSpeed[2]},wheelSpeed[3] :{wheelSpeed[3]}");

				// Lock case: above 10 with any wheel below 2 in magnitude. For example, speed 36
				// with wheelSpeed[2] = 0.5 sends lock true, parses the packet and skips the unlock
				// check through continue.
				if (speed > 10)
				{
					if (Math.Abs(wheelSpeed[0]) < 2 ||
						Math.Abs(wheelSpeed[1]) < 2 ||
						Math.Abs(wheelSpeed[2]) < 2 ||
						Math.Abs(wheelSpeed[3]) < 2)
					{
						_helper.SendDataByType("lock", true);
						DataParser(commonMsgBuff);
						sbMsg.Clear();
						continue;
					}
				}

				// Unlock case: speed below 10 or any wheel above 2. At exactly speed 10 with every
				// wheel at or below 2, neither signal is sent and the previous lock state remains.
				if (speed < 10 ||
					Math.Abs(wheelSpeed[0]) > 2 ||
					Math.Abs(wheelSpeed[1]) > 2 ||
					Math.Abs(wheelSpeed[2]) > 2 ||
					Math.Abs(wheelSpeed[3]) > 2)
				{
					Console.WriteLine("22");
					_helper.SendDataByType("lock", false);
				}

				// Every packet that passes the length check is parsed once, whichever lock branch
				// ran.
				DataParser(commonMsgBuff);
				sbMsg.Clear();
			}
			_running = false;
        }

		/// <summary>
		/// Copies length bytes starting at startIndex into a 4-byte buffer and reinterprets them as
		/// a float in the machine's byte order. Reading past the end of bytes throws
		/// IndexOutOfRangeException. A length above 4 also overruns the 4-byte buffer. A shorter
		/// length leaves the remaining bytes zero.
		/// </summary>
		public float GetFloatByBytes(byte[] bytes, int startIndex, int length = 4)
		{
			byte[] temp4 = new byte[4];
			int index2 = 0;

			for (int i = startIndex; i < startIndex + length; i++)
			{
				temp4[index2] = bytes[i];
				index2++;
			}
			// BitConverter uses the host's endianness, so the packet layout must match it.
			float x = BitConverter.ToSingle(temp4, 0);
			return x;
		}

		/// <summary>
		/// Maps fixed offsets 0–251 of the packet onto sharedMedel and player data, derives the
		/// driving state, copies values into pluginDateModel and publishes both models. Any
		/// exception stops the mapping at that point and is logged, so neither model is published
		/// for that packet.
		/// </summary>
		public void DataParser(byte[] commonMsgBuff)
		{
			try
			{

                sharedMedel.TotalTime = GetFloatByBytes(commonMsgBuff, startIndex: 0);
                sharedMedel.LapTimeCurrentSelf = GetFloatByBytes(commonMsgBuff, startIndex: 4);
                sharedMedel.LapDistance = GetFloatByBytes(commonMsgBuff, startIndex: 8);
                sharedMedel.TotalDistance = GetFloatByBytes(commonMsgBuff, startIndex: 12);
                var pos = new Vector3<double>()
                {
                    X = GetFloatByBytes(commonMsgBuff, startIndex: 16),
                    Y = GetFloatByBytes(commonMsgBuff, startIndex: 20),
                    Z = GetFloatByBytes(commonMsgBuff, startIndex: 24),
                };

                var player = new PlayerData();
                player.Position = pos;

                // Recomputes the listener's speed value. The double-to-string-to-float round trip
                // stores it as a float.
                var sp = GetFloatByBytes(commonMsgBuff, startIndex: 28) * 3.6;
                sharedMedel.CarSpeed = float.Parse(sp.ToString());

                player.Velocity = new Vector3<double>()
                {
                    X = GetFloatByBytes(commonMsgBuff, startIndex: 32),
                    Y = GetFloatByBytes(commonMsgBuff, startIndex: 36),
                    Z = GetFloatByBytes(commonMsgBuff, startIndex: 40),
                };
                player.Orientation = new Vector3<double>()
                {
                    X = GetFloatByBytes(commonMsgBuff, startIndex: 44),
                    Y = GetFloatByBytes(commonMsgBuff, startIndex: 48),
                    Z = GetFloatByBytes(commonMsgBuff, startIndex: 52),
                };
                player.AngularVelocity = new Vector3<double>()
                {
                    X = GetFloatByBytes(commonMsgBuff, startIndex: 56),
                    Y = GetFloatByBytes(commonMsgBuff, startIndex: 60),
                    Z = GetFloatByBytes(commonMsgBuff, startIndex: 64),
                };
                player.SuspensionDeflection = new TireData<double>
                {
                    RearLeft = GetFloatByBytes(commonMsgBuff, startIndex: 68),
                    RearRight = GetFloatByBytes(commonMsgBuff, startIndex: 72),
                    FrontLeft = GetFloatByBytes(commonMsgBuff, startIndex: 76),
                    FrontRight = GetFloatByBytes(commonMsgBuff, startIndex: 80)
                };

                player.SuspensionVelocity = new TireData<double>
                {
                    RearLeft = GetFloatByBytes(commonMsgBuff, startIndex: 84),
                    RearRight = GetFloatByBytes(commonMsgBuff, startIndex: 88),
                    FrontLeft = GetFloatByBytes(commonMsgBuff, startIndex: 92),
                    FrontRight = GetFloatByBytes(commonMsgBuff, startIndex: 96)
                };

                var wheelSpeed = new TireData<float>
                {
                    RearLeft = GetFloatByBytes(commonMsgBuff, startIndex: 100),
                    RearRight = GetFloatByBytes(commonMsgBuff, startIndex: 104),
                    FrontLeft = GetFloatByBytes(commonMsgBuff, startIndex: 108),
                    FrontRight = GetFloatByBytes(commonMsgBuff, startIndex: 112)
                };
                sharedMedel.TireSpeed = wheelSpeed;

                sharedMedel.ThrottleRaw = GetFloatByBytes(commonMsgBuff, startIndex: 116);
                sharedMedel.SteerInputRaw = GetFloatByBytes(commonMsgBuff, startIndex: 120);
                sharedMedel.BrakeRaw = GetFloatByBytes(commonMsgBuff, startIndex: 124);
                sharedMedel.ClutchRaw = GetFloatByBytes(commonMsgBuff, startIndex: 128);

                var Gear = GetFloatByBytes(commonMsgBuff, startIndex: 132);
                // int.Parse accepts only whole-number text, so a float such as 3.5 throws
                // FormatException and ends parsing for this packet in the catch. The other
                // int.Parse conversions below behave the same way.
                sharedMedel.Gear = int.Parse(Gear.ToString());

                sharedMedel.LateralForce = new TireData<float>()
                {
                    FrontLeft = GetFloatByBytes(commonMsgBuff, startIndex: 136),
                    FrontRight = GetFloatByBytes(commonMsgBuff, startIndex: 136),
                    RearLeft = GetFloatByBytes(commonMsgBuff, startIndex: 136),
                    RearRight = GetFloatByBytes(commonMsgBuff, startIndex: 136)
                };

                var CompletedLaps = GetFloatByBytes(commonMsgBuff, startIndex: 144); 
                sharedMedel.CompletedLaps = int.Parse(CompletedLaps.ToString());

                sharedMedel.EngineRps = GetFloatByBytes(commonMsgBuff, startIndex: 148);

                var SlotId = GetFloatByBytes(commonMsgBuff, startIndex: 156);
                var driver = new DriverInfo
                {
                    SlotId = int.Parse(SlotId.ToString()),
                };
                sharedMedel.VehicleInfo = driver;

                sharedMedel.kersLevel = GetFloatByBytes(commonMsgBuff, startIndex: 160);
                sharedMedel.kersLevelMax = GetFloatByBytes(commonMsgBuff, startIndex: 164);

                var Equipped = GetFloatByBytes(commonMsgBuff, startIndex: 168);
                var drs = new DRS
                {
                    Equipped = int.Parse(Equipped.ToString()),
                };
                sharedMedel.Drs = drs;

                var tc = GetFloatByBytes(commonMsgBuff, startIndex: 172);
                var abs = GetFloatByBytes(commonMsgBuff, startIndex: 176);
                var set = new AidSettings
                {
                    Tc = int.Parse(tc.ToString()),
                    Abs = int.Parse(abs.ToString()),
                };
                sharedMedel.AidSettings = set;

                // Unlike int.Parse, Convert.ToInt32 rounds to the nearest integer with ties to
                // even, so 12.5 becomes 12 and fractions do not throw.
                var fuels = GetFloatByBytes(commonMsgBuff, startIndex: 180);
                var pits = new PitMenuState
                {
                    Fuel = Convert.ToInt32(fuels),
                };
                sharedMedel.PitMenuState = pits;

                sharedMedel.FuelCapacity = GetFloatByBytes(commonMsgBuff, startIndex: 184);

                var InPits = GetFloatByBytes(commonMsgBuff, startIndex: 188);
                sharedMedel.InPits = int.Parse(InPits.ToString());

                var TrackSector = GetFloatByBytes(commonMsgBuff, startIndex: 192);
                sharedMedel.TrackSector = int.Parse(TrackSector.ToString());
                {
                    // Only the first two sectors are filled from offsets 196 and 200.
                    var SectorTimesBestSelf = new Sectors<float>
                    {
                        Sector1 = GetFloatByBytes(commonMsgBuff, startIndex: 196),
                        Sector2 = GetFloatByBytes(commonMsgBuff, startIndex: 200),
                    };
                    sharedMedel.SectorTimesBestSelf = SectorTimesBestSelf;
                    {
                        var sharedTire = new TireData<BrakeTemp>
                        {
                            RearLeft = new BrakeTemp()
                            {
                                CurrentTemp = GetFloatByBytes(commonMsgBuff, startIndex: 204)
                            },
                            RearRight = new BrakeTemp()
                            {
                                CurrentTemp = GetFloatByBytes(commonMsgBuff, startIndex: 208)
                            },
                            FrontLeft = new BrakeTemp()
                            {
                                CurrentTemp = GetFloatByBytes(commonMsgBuff, startIndex: 212)
                            },
                            FrontRight = new BrakeTemp()
                            {
                                CurrentTemp = GetFloatByBytes(commonMsgBuff, startIndex: 216)
                            },
                        };
                        sharedMedel.BrakeTemp = sharedTire;
                        {

                            var pressSetting = new TireData<float>
                            {
                                RearLeft = GetFloatByBytes(commonMsgBuff, startIndex: 220),
                                RearRight = GetFloatByBytes(commonMsgBuff, startIndex: 224),
                                FrontLeft = GetFloatByBytes(commonMsgBuff, startIndex: 228),
                                FrontRight = GetFloatByBytes(commonMsgBuff, startIndex: 232),
                            };
                            sharedMedel.TirePressure = pressSetting;
                            {
                                // A single-element driver array holds the lap value from offset
                                // 236. The sector time from offset 248 is attached to it just
                                // below.
                                var driver2 = new DriverData
                                {
                                    // 总圈数
                                    CompletedLaps = int.Parse(GetFloatByBytes(commonMsgBuff, startIndex: 236).ToString())
                                };
                                var drivers = new DriverData[] { driver2 };
                                sharedMedel.DriverData = drivers;
                                {

                                    var lap = new RaceDuration<int>()
                                    {
                                        Race1 = int.Parse(GetFloatByBytes(commonMsgBuff, startIndex: 240).ToString())
                                    };
                                    sharedMedel.RaceSessionLaps = lap;
                                    {
                                        var sharedSectors = new Sectors<float>()
                                        {
                                            Sector1 = GetFloatByBytes(commonMsgBuff, startIndex: 248)
                                        };
                                        drivers[0].SectorTimePreviousSelf = sharedSectors;
                                    }
                                }
                            }
                        }
                    }
                }


                // Any positive engine value counts as driving. GamePaused is set to 1 in that case
                // and to 0 otherwise.
                if (sharedMedel.EngineRps > 0)
                {
                    sharedMedel.IsDriving = true;
                    sharedMedel.GamePaused = 1;
                }
                else
                {
                    sharedMedel.GamePaused = 0;
                    sharedMedel.IsDriving = false;
                }

                // Position, velocity, orientation, angular velocity and suspension data reach the
                // shared model only through this assignment.
                sharedMedel.Player = player;


                pluginDateModel.Gear = sharedMedel.Gear.ToString();

                pluginDateModel.RPM = sharedMedel.EngineRps.ToString();
                // PlayerName is not filled from the packet. If set, it is decoded with the
                // platform's default encoding; if null, an empty string is used.
                pluginDateModel.Surname = sharedMedel.PlayerName == null ? string.Empty : Encoding.Default.GetString(sharedMedel.PlayerName);
                pluginDateModel.LeftFontTirePressure = sharedMedel.TirePressure.FrontLeft.ToString();
                pluginDateModel.RightFontTirePressure = sharedMedel.TirePressure.FrontRight.ToString();
                pluginDateModel.LeftBackTirePressure = sharedMedel.TirePressure.RearLeft.ToString();
                pluginDateModel.RightBackTirePressure = sharedMedel.TirePressure.RearRight.ToString();
                // Tire wear, tire temperatures, engine map and previous lap time are not read from
                // the packet. Their values come from whatever sharedMedel already held.
                pluginDateModel.LeftFontTireResidue = sharedMedel.TireWear.FrontLeft.ToString();
                pluginDateModel.RightFontTireResidue = sharedMedel.TireWear.FrontRight.ToString();
                pluginDateModel.LeftBackTireResidue = sharedMedel.TireWear.RearLeft.ToString();
                pluginDateModel.RightBackTireResidue = sharedMedel.TireWear.RearRight.ToString();

                {
                    // Copies the left, center and right current temperatures of each tire into a
                    // new TireTemperature, one per corner.
                    var FrontLeftTemp = new TireTemperature();
                    FrontLeftTemp.Left = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Left;
                    FrontLeftTemp.Center = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Center;
                    FrontLeftTemp.Right = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Right;
                    pluginDateModel.LeftFontTyre = FrontLeftTemp;
                    {
                        var FrontRightTemp = new TireTemperature();
                        FrontRightTemp.Left = sharedMedel.TireTemp.FrontRight.CurrentTemp.Left;
                        FrontRightTemp.Center = sharedMedel.TireTemp.FrontRight.CurrentTemp.Center;
                        FrontRightTemp.Right = sharedMedel.TireTemp.FrontRight.CurrentTemp.Right;
                        pluginDateModel.RightFontTyre = FrontRightTemp;
                        {
                            var RearLeftTemp = new TireTemperature();
                            RearLeftTemp.Left = sharedMedel.TireTemp.RearLeft.CurrentTemp.Left;
                            RearLeftTemp.Center = sharedMedel.TireTemp.RearLeft.CurrentTemp.Center;
                            RearLeftTemp.Right = sharedMedel.TireTemp.RearLeft.CurrentTemp.Right;
                            pluginDateModel.LeftBackTyre = RearLeftTemp;
                            {
                                var RearRightTemp = new TireTemperature();
                                RearRightTemp.Left = sharedMedel.TireTemp.RearRight.CurrentTemp.Left;
                                RearRightTemp.Center = sharedMedel.TireTemp.RearRight.CurrentTemp.Center;
                                RearRightTemp.Right = sharedMedel.TireTemp.RearRight.CurrentTemp.Right;
                                pluginDateModel.RightBackTyre = RearRightTemp;
                            }
                        }
                    }
                }

                pluginDateModel.EngineMode = sharedMedel.EngineMapSetting.ToString();
                pluginDateModel.TC1 = sharedMedel.AidSettings.Tc.ToString();
                pluginDateModel.TC2 = sharedMedel.AidSettings.Tc.ToString();
                pluginDateModel.ABS = sharedMedel.AidSettings.Abs.ToString();
                pluginDateModel.TireWearLeftFont = sharedMedel.TireWear.FrontLeft.ToString();
                pluginDateModel.TireWearRightFont = sharedMedel.TireWear.FrontRight.ToString();
                pluginDateModel.TireWearLeftBack = sharedMedel.TireWear.RearLeft.ToString();
                pluginDateModel.TireWearRightBack = sharedMedel.TireWear.RearRight.ToString();
                pluginDateModel.LastLapTime = sharedMedel.LapTimePreviousSelf.ToString();
                pluginDateModel.Speed = sharedMedel.CarSpeed.ToString();
                pluginDateModel.GamePaused= sharedMedel.GamePaused;
                // The display model is handed on before the shared model is published. A failure
                // in this call skips the publication below.
                MSGActionDel.SetRegionMSG(pluginDateModel);

                // Publishes this instance through a static property, so readers see later packets
                // update the same object.
                ShareMedelData.SharedMedel = sharedMedel;
			}
			catch (Exception ex) {
				// Only the message and source are logged. The listener continues with the next
				// packet.
				_logger.Error("尘埃数据解析异常，ex:"+ex.Message+ex.Source);
			}
        }
	}
}
