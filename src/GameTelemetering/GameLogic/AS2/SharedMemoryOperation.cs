/*
 * Polls a named shared-memory block written by an external process on a background thread, copies
 * it into an AutomoblistaData frame, and turns each frame into device signals and display models.
 * ReadStart launches the thread. Run waits for the process that IsRrreRunning looks for, opens the
 * mapping with _map, and then calls _print. _print reads the frame with
 * GetMappedDataUnsynchronized and sends lock, WheelSlip and ABS on/off states through the USB
 * helper. DataParser then fills the shared model and the plugin model and publishes both. ReadStop
 * ends the loop, waits for the thread and releases the mapping.
 */
using GameReaderCommon;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.GameLogic.RRRE64.raceroom;
using GameTelemetering.ShareMedelInterface;
using CyneMexTool;
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GameTelemetering.GameLogic.AS2
{
    /// <summary>
    /// One instance owns one worker thread and one mapping. ReadStart must run before ReadStop,
    /// because ReadStop dereferences the thread that ReadStart created.
    /// </summary>
    public class SharedMemoryOperation
    {
        /// <summary>
        /// Receives the lock, WheelSlip and ABS states. Each _print call sends at most one value
        /// for each of these three names.
        /// </summary>
        private GameTelemetering.DeviceHelpers.USBConnectHelper _helper;

        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This is the alive window, counted from start or from the last successful mapping and
        /// restarted when it runs out.
        /// </summary>
        private readonly TimeSpan _timeAlive = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Minimum gap between polling passes. While it has not elapsed, the loop sleeps 1 ms and
        /// checks again, so an unmapped loop probes for the process about ten times a second.
        /// </summary>
        private readonly TimeSpan _timeInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Name passed to MemoryMappedFile.OpenExisting in _map. As a public field it can be
        /// changed before ReadStart. A change made after mapping has no effect until ReadStop
        /// releases the mapping.
        /// </summary>
        public string ShareFileName = "$pcars2$";
        /// <summary>
        /// Null until _map succeeds. The _mapped property tests it, and only ReadStop disposes it
        /// and sets it back to null.
        /// </summary>
        private MemoryMappedFile memoryMappedFile;
        /// <summary>
        /// Loop flag for Run. ListenCommonMsg sets it on the worker thread, and ReadStop clears it
        /// to end the loop.
        /// </summary>
        private bool _canRun;
        private bool _isRunning;

        /// <summary>
        /// Latest frame read from the mapping. A failed read leaves the previous frame in place,
        /// because GetMappedDataUnsynchronized assigns its ref argument only after the copy
        /// succeeds.
        /// </summary>
        public AutomoblistaData automoblistaData;
        /// <summary>
        /// Run sizes this to the frame's marshalled size, but each read replaces it with the array
        /// returned by BinaryReader.ReadBytes.
        /// </summary>
        private byte[] _buffer;
        private System.Threading.Thread thread_dr;
        private SharedMedel _sharedMedel;
       
        private float slipRaito = 10;
        private double MyLockDiffAMS2 = System.Convert.ToDouble(GetAppConfig("MyLockDiffAMS2"), new System.Globalization.CultureInfo("en-US"));
        /// <summary>
        /// Wheel-slip threshold, loaded the same way as MyLockDiffAMS2. _print compares
        /// mTyreSlipSpeed against this config value.
        /// </summary>
        private double SlipRaito = System.Convert.ToDouble(GetAppConfig("SlipRaito"), new System.Globalization.CultureInfo("en-US"));

        /// <summary>
        /// A single plugin model is reused for every frame. Any field that DataParser does not set
        /// on a given frame keeps its value from an earlier frame.
        /// </summary>
        CyneMexTool.PluginDateModel pluginDateModel = new CyneMexTool.PluginDateModel();

        /// <summary>
        /// Only stores the helper; nothing polls until ReadStart. The field initializers have
        /// already read both thresholds from app settings by this point.
        /// </summary>
        public SharedMemoryOperation(GameTelemetering.DeviceHelpers.USBConnectHelper helper)
        {
            _helper = helper;
        }
        /// <summary>
        /// True once _map has opened the mapping. Run uses it both to skip further mapping attempts
        /// and to decide whether to read.
        /// </summary>
        private bool _mapped => memoryMappedFile != null;
        /// <summary>
        /// Starts polling on a new thread and returns at once. Errors while creating or starting
        /// the thread are logged, not rethrown.
        /// </summary>
        public  void ReadStart()
        {
            _logger.Trace("AMS2AVX.exe 启动");
        
            try
            {
                //启动后台线程
                //线程启动
                thread_dr = new Thread(ListenCommonMsg);
                // A background thread does not keep the process alive once the foreground threads
                // exit.
                thread_dr.IsBackground = true;
                thread_dr.Start();
            }
            catch (Exception ex)
            {
                _logger.Error("AMS2AVX.exe 启动出错："+ex?.ToString());
            }
        }

        /// <summary>
        /// Sets the loop flag on the worker thread itself, just before Run tests it.
        /// </summary>
        private void ListenCommonMsg()
        {
            _canRun = true;
            Run();
        }

        /// <summary>
        /// Loops until _canRun is false. Each pass that clears the interval gate checks for the
        /// process, maps if needed, sleeps 100 ms and reads one frame. lastReadStarted is stamped
        /// before that sleep, so the next pass already finds 100 ms elapsed. A mapped loop
        /// therefore cycles every 100 ms plus the time _print takes, e.g. about 103 ms if a frame
        /// takes 3 ms. Called directly rather than through ListenCommonMsg, it exits at once unless
        /// _canRun is already true.
        /// </summary>
        public   void Run()
        {
            // Both timestamps are UTC, so local clock shifts such as daylight-saving changes do
            // not distort the measured gaps.
            DateTime started = DateTime.UtcNow;
            DateTime lastReadStarted = started;

            _isRunning = true;
            while (_canRun)
            {
                try
                {
                    var now = DateTime.UtcNow;

                    // The ten-minute window counts from thread start and is restarted when mapping
                    // succeeds or when it runs out; reading carries on until ReadStop.
                    if (now.Subtract(started) > _timeAlive)
                    {
                        started = DateTime.UtcNow;
                        continue;
                    }

                    // The loop returns to the top after a 1 ms nap instead of sleeping the full
                    // remainder, so _canRun is rechecked often.
                    if (now.Subtract(lastReadStarted) < _timeInterval)
                    {
                        Thread.Sleep(1);
                        continue;
                    }

                    lastReadStarted = now;

                    // A mapping is attempted only while the process is found and not yet mapped;
                    // otherwise the pass falls through and retries after the next interval. Once
                    // mapped, the process is no longer checked and reading continues.
                    if (IsRrreRunning() && !_mapped)
                    {
                        _logger.Trace("找到AMS2AVX.exe，映射共享内存...");
                        if (_map())
                        {
                            _logger.Trace("Memory mapped successfully");
                            started = DateTime.UtcNow;

                            _buffer = new byte[Marshal.SizeOf(typeof(AutomoblistaData))];
                        }
                    }
                    if (_mapped)
                    {
                        Thread.Sleep(100);
                        _print();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in a pass is logged at Debug level and the loop goes on with
                    // the next pass. This includes errors from _map other than
                    // FileNotFoundException.
                    _logger.Debug("AMS2共享内存读取异常,ex:" + ex.Message + ex.StackTrace);
                }
            }



            _isRunning = false;
            _logger.Trace($"All done!");
        }
        /// <summary>
        /// True when at least one process with exactly this name is running. GetProcessesByName
        /// expects the name without the .exe extension.
        /// </summary>
        public static bool IsRrreRunning()
        {
            var p = Process.GetProcessesByName("AMS2AVX");
            return p.Length > 0;
        }
        /// <summary>
        /// The order matters: the flag is cleared and the thread stopped and awaited before the
        /// mapping is disposed, so _print cannot be reading through a view of a disposed mapping.
        /// </summary>
        public  void ReadStop()
        {
            
            _canRun = false;

            thread_dr.Abort();

            //通过是否在运行中，判断 run线程 是否已退出
            while (thread_dr.IsAlive)
            {
                // Polls every 100 ms until the worker has fully exited.
                Thread.Sleep(100);
            }

            // The null-conditional covers a stop before any mapping was opened. Resetting to null
            // makes _mapped false for a later ReadStart.
            memoryMappedFile?.Dispose();
            memoryMappedFile = null;

            // Call the garbage collector twice to free managed memory that was previously allocated to the memory mapped file.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();


        }
        /// <summary>
        /// Opens a mapping that another process has already created; it never creates one. Only a
        /// missing mapping is handled here: it returns false so Run retries on a later pass. Other
        /// exceptions reach Run's catch.
        /// </summary>
        private bool _map()
        {
            try
            {
                memoryMappedFile = MemoryMappedFile.OpenExisting(ShareFileName);
                return true;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                _logger.Error("打开共享内存失败");
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads one frame and derives three on/off device states from it before handing the frame
        /// to DataParser. When the read fails, nothing is sent and the models are not updated.
        /// </summary>
        private void _print()
        {
            if (GetMappedDataUnsynchronized(ref automoblistaData))
            {
                //车轮抱死
                bool lockSent = false;
                // Lock is raised only above 20 on the MpsToKph scale, and only when any wheel's
                // absolute rotation rate is below MyLockDiffAMS2. Example with threshold 2: at 60
                // with rates 0.5, 30, 30, 30, lock true is sent because the front-left is under 2.
                if (RRRE64.raceroom.Utilities.MpsToKph(this.automoblistaData.mSpeed) > 20) {
                    // GetPerimeterCalculation returns its argument unchanged, so these are plain
                    // absolute values of mTyreRPS. Math.Abs lets a wheel turning backwards count
                    // by its magnitude.
                    if (Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[0])) < MyLockDiffAMS2 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[1])) < MyLockDiffAMS2 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[2])) < MyLockDiffAMS2 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[3])) < MyLockDiffAMS2)
                    {
                        Console.WriteLine("dh");
                        _logger.Trace("暴死当前车速A：" + GameTelemetering.GameLogic.RRRE64.raceroom.Utilities.MpsToKph(this.automoblistaData.mSpeed) + "，暴死左前轮：" + Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[0])) + "，右前轮：" + Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[1])) + "，左后轮：" + Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[2])) + "，右后轮：" + Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[3])));
                        _helper.SendDataByType("lock", true);
                        lockSent = true;
                    }
                } 
                // lockSent stops this branch from cancelling a true sent in the same frame.
                // Otherwise false is sent below 20, or when any wheel is above the threshold. At
                // exactly 20 with every rate equal to the threshold, neither branch runs and no
                // lock value is sent.
                if (!lockSent && (GameTelemetering.GameLogic.RRRE64.raceroom.Utilities.MpsToKph(this.automoblistaData.mSpeed) < 20 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[0])) > MyLockDiffAMS2 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[1])) > MyLockDiffAMS2 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[2])) > MyLockDiffAMS2 || Math.Abs(GetPerimeterCalculation(this.automoblistaData.mTyreRPS[3])) > MyLockDiffAMS2))
                {
                    _helper.SendDataByType("lock", false);
                }
                bool slipSent = false;
                // Same pattern as lock, with 5 as the speed limit and SlipRaito applied to
                // mTyreSlipSpeed without Math.Abs. Example with SlipRaito 3: at 40 with slip
                // speeds 0, 0, 4.2, 0, the rear-left exceeds 3 and true is sent.
                if (GameTelemetering.GameLogic.RRRE64.raceroom.Utilities.MpsToKph(this.automoblistaData.mSpeed) > 5)
                {
                    if (this.automoblistaData.mTyreSlipSpeed[0] > this.SlipRaito|| this.automoblistaData.mTyreSlipSpeed[1] > this.SlipRaito|| this.automoblistaData.mTyreSlipSpeed[2] > this.SlipRaito|| this.automoblistaData.mTyreSlipSpeed[3] > this.SlipRaito)
                    {
                        _logger.Trace("打滑当前车速A：" + GameTelemetering.GameLogic.RRRE64.raceroom.Utilities.MpsToKph(this.automoblistaData.mSpeed) + "，打滑左前轮：" + this.automoblistaData.mTyreSlipSpeed[0] + "，右前轮：" + this.automoblistaData.mTyreSlipSpeed[1] + "，左后轮：" + this.automoblistaData.mTyreSlipSpeed[2] + "，右后轮：" + this.automoblistaData.mTyreSlipSpeed[3]);
                        _helper.SendDataByType("WheelSlip", true);
                        slipSent = true;
                    }
                }
                // At exactly 5, with every slip speed equal to SlipRaito, neither branch sends a
                // WheelSlip value.
                if (!slipSent && (GameTelemetering.GameLogic.RRRE64.raceroom.Utilities.MpsToKph(this.automoblistaData.mSpeed) < 5 || this.automoblistaData.mTyreSlipSpeed[0] < this.SlipRaito|| this.automoblistaData.mTyreSlipSpeed[1] < this.SlipRaito|| this.automoblistaData.mTyreSlipSpeed[2] < this.SlipRaito|| this.automoblistaData.mTyreSlipSpeed[3] < this.SlipRaito))
                {
                    _helper.SendDataByType("WheelSlip", false);
                }

                // ShareMedelData.SharedMedel still holds the model published by the previous
                // DataParser call. The speed printed here and in the trace below therefore lags
                // the frame just read by one cycle.
                Console.WriteLine("ABS，当前车速：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed + "，用户输入刹车：" + automoblistaData.mUnfilteredBrake + ",过滤后刹车：" + automoblistaData.mBrake);
                // ABS is sent on every frame, true or false, straight from mAntiLockActive with no
                // speed condition.
                if (automoblistaData.mAntiLockActive)
                {
                    _logger.Trace("ABS，当前车速：" + GameTelemetering.ShareMedelInterface.ShareMedelData.SharedMedel.CarSpeed + "，用户输入刹车：" + automoblistaData.mUnfilteredBrake + ",当前过滤后刹车：" + automoblistaData.mBrake);


                    _helper.SendDataByType("ABS", true);
                }
                else
                {
                    _helper.SendDataByType("ABS", false);
                }

                // Runs after the device states are sent, so a parse failure inside DataParser does
                // not affect them.
                DataParser(automoblistaData);
            }
        }
        /// <summary>
        /// Returns the setting for key, or null when the key is absent. Only when reading the
        /// settings throws is the exception printed and the initial empty string returned.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            string getvalue = "";
            try
            {
                getvalue = System.Configuration.ConfigurationManager.AppSettings[key];
            }
            catch (Exception ex)
            {
               Console.WriteLine("读取配置文件失败：" + ex);
            }
            return getvalue;
        }
        /// <summary>
        /// Pass-through: the result equals x, e.g. 12.5 gives 12.5.
        /// </summary>
        public float GetPerimeterCalculation(float x) {
            return x;
        }
        /// <summary>
        /// Each call maps a view from the start of the block and copies Marshal.SizeOf(T) bytes
        /// into a managed array. It pins that array so PtrToStructure can read from a fixed
        /// address, then unpins it. No lock or sequence counter is consulted, so the copy holds
        /// whatever bytes are present at that moment. On an exception before the assignment, the
        /// error is logged, false is returned and mappedData keeps its old value.
        /// </summary>
        public bool GetMappedDataUnsynchronized<T>(
        ref T mappedData)
        {
            try
            {
                var viewStream = memoryMappedFile.CreateViewStream();
                var br = new System.IO.BinaryReader(viewStream);
                _buffer = br.ReadBytes(Marshal.SizeOf(typeof(T)));
                GCHandle handle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
                T temp = (T)Marshal.PtrToStructure(
                    handle.AddrOfPinnedObject(), typeof(T));
                handle.Free();
                mappedData = temp;
                viewStream.Dispose();
                br.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("读取共享内存数据失败");
                _logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Maps a gear number to its label: 0 gives N, -1 gives R, and any other value gives its
        /// digits, e.g. 4 gives 4 and -2 gives -2.
        /// </summary>
        public static string GetGear(int gear)
        {
            switch (gear)
            {
                case 0:
                    return "N";
                case -1:
                    return "R";
                default:
                    return $"{gear}";
            }
        }

        /// <summary>
        /// Copies one frame into _sharedMedel and pluginDateModel, publishes them, and logs any
        /// exception without rethrowing. The parameter shares the field's name: lines written with
        /// this. read the field, the others read the parameter. _print passes the field, so both
        /// carry the same frame.
        /// </summary>
        public void DataParser(AutomoblistaData automoblistaData)
        {
            try
            {          

                _sharedMedel.VersionMajor = (int)this.automoblistaData.mVersion;//发包版本
                _sharedMedel.VersionMinor = (int)this.automoblistaData.mBuildVersionNumber;//构建版本号
                // This value is replaced near the end, where IsDriving is set from EngineRps
                // alone.
                _sharedMedel.IsDriving = this.automoblistaData.mGameState == 1u;
                _sharedMedel.SessionPhase = (int)this.automoblistaData.mSessionState;
                _sharedMedel.PitMenuSelection = (int)this.automoblistaData.mRaceState;
                _sharedMedel.ThrottleRaw = this.automoblistaData.mUnfilteredThrottle;
                _sharedMedel.BrakeRaw = this.automoblistaData.mUnfilteredBrake;
                _sharedMedel.ClutchRaw = this.automoblistaData.mUnfilteredClutch;
                _sharedMedel.SteerInputRaw = this.automoblistaData.mUnfilteredSteering;
                _sharedMedel.VehicleInfo = new DriverInfo()
                {  
                    Name = this.automoblistaData.mCarName,//车辆型号
                    CarClassName = this.automoblistaData.mCarClassName,//信息类名称  
                };
               _sharedMedel.NumberOfLaps= (int)this.automoblistaData.mLapsInEvent;//总遍数

                // A separate single-driver record that receives only sector times. It is stored in
                // driverDataSinglePerson, not in the driverDatas array.
                DriverData driverData = new DriverData();
                // One slot per participant entry, filled in the order entries parse successfully.
                DriverData[] driverDatas = new DriverData[automoblistaData.mParticipantInfo.Length];
                int driverNum = 0;

                foreach (ParticipantInfo info in automoblistaData.mParticipantInfo)
                {
                    try
                    {   
                          DriverData tempData = new DriverData();
                       

                        //已完成圈数
                        tempData.CompletedLaps = int.Parse(info.mLapsCompleted.ToString());

                        //汽车在世界坐标中的位置
                        tempData.Position = new Vector3<float>
                        {
                            X = info.mWorldPosition[0],
                            Y = info.mWorldPosition[1],
                            Z = info.mWorldPosition[2]
                        };
              
                        tempData.CurrentLapValid = int.Parse(info.mLapsCompleted.ToString());
        
                        //已完成圈数
                        tempData.CompletedLaps = int.Parse(info.mLapsCompleted.ToString());

                        //本圈行驶距离
                        tempData.LapDistance = info.mCurrentLapDistance;

                        //驾驶员名称
                        tempData.DriverInfo = new DriverInfo
                        {
                            Name = info.mName,
                        };
                        //比赛排名
                        tempData.Place = int.Parse(info.mRacePosition.ToString());
                        //此驾驶员当前圈数
                        tempData.CurrentLap = int.Parse(info.mCurrentLap.ToString());
                        
                        // An entry whose parsing throws is skipped silently and driverNum does not
                        // advance. Later entries move up, and the unused tail slots keep their
                        // default value.
                        driverDatas[driverNum] = tempData;
                        driverNum++;
                    }
                    catch (Exception)
                    {
                    }                 
                }
                _sharedMedel.DriverData=driverDatas;
  
                _sharedMedel.LapValidState = (this.automoblistaData.mLapInvalidated?1:0);
                // Lap times are multiplied by 1000 here and later read back as integer
                // milliseconds, e.g. 83.456 becomes 83456.
                _sharedMedel.LapTimeBestSelf = this.automoblistaData.mSessionFastestLapTime*1000;
                _sharedMedel.LapTimePreviousSelf = this.automoblistaData.mLastLapTime *1000;
                _sharedMedel.LapTimeCurrentSelf = this.automoblistaData.mCurrentTime*1000;
                _sharedMedel.SessionTimeRemaining = this.automoblistaData.mEventTimeRemaining;
                _sharedMedel.LapTimeBestLeader = this.automoblistaData.mPersonalFastestLapTime;
                //世界最快圈时
                _sharedMedel.WorldFastestLapTime= this.automoblistaData.mWorldFastestLapTime;

                //当前的 3 个扇区的计时信息，单位秒
                driverData.SectorTimeCurrentSelf = new Sectors<float>()
                {
                    Sector1 = this.automoblistaData.mCurrentSector1Time,
                    Sector2 = this.automoblistaData.mCurrentSector2Time,
                    Sector3 = this.automoblistaData.mCurrentSector3Time
                };
                //所有选手最快时间

                _sharedMedel.SectorTimesBestSelf=new Sectors<float>()
                { 
                    
                        Sector1 = this.automoblistaData.mFastestSector1Time,
                        Sector2 = this.automoblistaData.mFastestSector2Time,
                        Sector3 = this.automoblistaData.mFastestSector3Time
                    
                };
                //玩家最快时间
                driverData.SectorTimeBestSelf = new Sectors<float>()
                {
                    Sector1 = this.automoblistaData.mPersonalFastestSector1Time,
                    Sector2 = this.automoblistaData.mPersonalFastestSector2Time,
                    Sector3 = this.automoblistaData.mPersonalFastestSector3Time
                };
                _sharedMedel.driverDataSinglePerson = driverData;
                //世界最快时间
                _sharedMedel.SectorTimesSessionBestLap = new Sectors<float>()
                {
                    
                        Sector1 = this.automoblistaData.mWorldFastestSector1Time,
                        Sector2 = this.automoblistaData.mWorldFastestSector2Time,
                        Sector3 = this.automoblistaData.mWorldFastestSector3Time
                    
                };

                //进站状态
                _sharedMedel.PitWindowStatus = (int)this.automoblistaData.mPitMode;
                _sharedMedel.PitWindowEnd = (int)this.automoblistaData.mPitSchedule;

                // Collects the car flags and the motion vectors below; it is attached to the model
                // through Player near the end.
                PlayerData playerData = new PlayerData();
                playerData.Flag = (byte)this.automoblistaData.mCarFlags;//自定义信息，比如ABS

                _sharedMedel.EngineOilTemp = this.automoblistaData.mOilTempCelsius;
                _sharedMedel.EngineOilPressure = this.automoblistaData.mOilPressureKPa;

                _sharedMedel.EngineWaterTemp = this.automoblistaData.mWaterTempCelsius;
                _sharedMedel.WaterPressureKPa = this.automoblistaData.mWaterPressureKPa;

                _sharedMedel.FuelPressure = this.automoblistaData.mFuelPressureKPa;

                // Product of mFuelLevel and mFuelCapacity, e.g. 0.4 and 60 give 24; no per-lap
                // figure is computed.
                _sharedMedel.fuelRemainingLaps = this.automoblistaData.mFuelLevel * this.automoblistaData.mFuelCapacity;
                _sharedMedel.FuelCapacity = this.automoblistaData.mFuelCapacity;

                _sharedMedel.CarSpeed = this.automoblistaData.mSpeed;
                _sharedMedel.EngineRps = this.automoblistaData.mRpm;
                _sharedMedel.MaxEngineRps = this.automoblistaData.mMaxRPM;
                _sharedMedel.Brake = this.automoblistaData.mBrake;
                _sharedMedel.Throttle = this.automoblistaData.mThrottle;
                _sharedMedel.Clutch = this.automoblistaData.mClutch;
                _sharedMedel.SteerInput = this.automoblistaData.mSteering;
                _sharedMedel.Gear = this.automoblistaData.mGear;
                _sharedMedel.NumGears = this.automoblistaData.mNumGears;
               
                
                _sharedMedel.OdometerKM = this.automoblistaData.mOdometerKM;//里程


                // Each aid is 1 when its bit is present in mCarFlags and 0 otherwise, tested with
                // HasFlag on the eCarFlags cast.
                _sharedMedel.AidSettings = new AidSettings
                {
                    Abs = ((GameTelemetering.GameLogic.AS2.eCarFlags)automoblistaData.mCarFlags).HasFlag(GameTelemetering.GameLogic.AS2.eCarFlags.CAR_ABS) ? 1 : 0,
                    Tc = ((GameTelemetering.GameLogic.AS2.eCarFlags)automoblistaData.mCarFlags).HasFlag(GameTelemetering.GameLogic.AS2.eCarFlags.CAR_TC) ? 1 : 0
                };

                _sharedMedel.LastOpponentCollisionIndex = this.automoblistaData.mLastOpponentCollisionIndex;
                _sharedMedel.LastOpponentCollisionMagnitude = this.automoblistaData.mLastOpponentCollisionMagnitude;//发生碰撞的冲量大小
                _sharedMedel.TurboPressure= this.automoblistaData.mBoostAmount;

                //车辆朝向
                _sharedMedel.CarOrientation = new Orientation<float>
                {
                    Pitch = this.automoblistaData.mOrientation[0],
                    Yaw = this.automoblistaData.mOrientation[1],
                    Roll = this.automoblistaData.mOrientation[2]
                };

                playerData.LocalVelocity = new Vector3<double>
                {
                    X = this.automoblistaData.mLocalVelocity[0],
                    Y = this.automoblistaData.mLocalVelocity[1],
                    Z = this.automoblistaData.mLocalVelocity[2]
                };
                playerData.Velocity = new Vector3<double>
                {
                    X = this.automoblistaData.mWorldVelocity[0],
                    Y = this.automoblistaData.mWorldVelocity[1],
                    Z = this.automoblistaData.mWorldVelocity[2]
                };

                playerData.AngularVelocity = new Vector3<double>
                {
                    X = this.automoblistaData.mAngularVelocity[0],
                    Y = this.automoblistaData.mAngularVelocity[1],
                    Z = this.automoblistaData.mAngularVelocity[2]
                };

                playerData.LocalAcceleration = new Vector3<double>
                {
                    X = this.automoblistaData.mLocalAcceleration[0],
                    Y = this.automoblistaData.mLocalAcceleration[1],
                    Z = this.automoblistaData.mLocalAcceleration[2]
                };
                playerData.Acceleration = new Vector3<double>
                {
                    X = this.automoblistaData.mWorldAcceleration[0],
                    Y = this.automoblistaData.mWorldAcceleration[1],
                    Z = this.automoblistaData.mWorldAcceleration[2]
                };

                //车辆中心位置

                _sharedMedel.CarCgLocation = new Vector3<float>
                {
                    X = this.automoblistaData.mExtentsCentre[0],
                    Y = this.automoblistaData.mExtentsCentre[1],
                    Z= this.automoblistaData.mExtentsCentre[2]
                };

                _sharedMedel.TireFlatspot = new TireData<int>
                {
                    FrontLeft = (int)this.automoblistaData.mTyreFlags[0],
                    FrontRight = (int)this.automoblistaData.mTyreFlags[1],
                    RearLeft = (int)this.automoblistaData.mTyreFlags[2],
                    RearRight = (int)this.automoblistaData.mTyreFlags[3],
                };

                _sharedMedel.WheelYLocation = new TireData<double>
                {
                    FrontLeft = this.automoblistaData.mTyreY[0],
                    FrontRight = this.automoblistaData.mTyreY[1],
                    RearLeft = this.automoblistaData.mTyreY[2],
                    RearRight = this.automoblistaData.mTyreY[3],
                };
                //轮胎橡胶温度
                _sharedMedel.TireCarcassTemperature = new TireData<double>
                {
                    FrontLeft = this.automoblistaData.mTyreTemp[0],
                    FrontRight = this.automoblistaData.mTyreTemp[1],
                    RearLeft = this.automoblistaData.mTyreTemp[2],
                    RearRight = this.automoblistaData.mTyreTemp[3],
                };
                _sharedMedel.TireGrip = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mTyreGrip[0],
                    FrontRight = this.automoblistaData.mTyreGrip[1],
                    RearLeft = this.automoblistaData.mTyreGrip[2],
                    RearRight = this.automoblistaData.mTyreGrip[3],
                };

                _sharedMedel.TyreHeightAboveGround = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mTyreHeightAboveGround[0],
                    FrontRight = this.automoblistaData.mTyreHeightAboveGround[1],
                    RearLeft = this.automoblistaData.mTyreHeightAboveGround[2],
                    RearRight = this.automoblistaData.mTyreHeightAboveGround[3],
                };

                // Stores the remaining fraction rather than the wear, e.g. mTyreWear 0.25 gives
                // 0.75. The plugin residue and wear strings below format these same values.
                _sharedMedel.TireWear = new TireData<float>
                {
                    FrontLeft = (1 - this.automoblistaData.mTyreWear[0]),
                    FrontRight = (1 - this.automoblistaData.mTyreWear[1]),
                    RearLeft = (1 - this.automoblistaData.mTyreWear[2]),
                    RearRight = (1 - this.automoblistaData.mTyreWear[3]),
                };

                _sharedMedel.BrakeDamage = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mBrakeDamage[0],
                    FrontRight = this.automoblistaData.mBrakeDamage[1],
                    RearLeft = this.automoblistaData.mBrakeDamage[2],
                    RearRight = this.automoblistaData.mBrakeDamage[3],
                };

                _sharedMedel.SuspensionDamage = new TireData<double>
                {
                    FrontLeft = this.automoblistaData.mSuspensionDamage[0],
                    FrontRight = this.automoblistaData.mSuspensionDamage[1],
                    RearLeft = this.automoblistaData.mSuspensionDamage[2],
                    RearRight = this.automoblistaData.mSuspensionDamage[3]
                };
                _sharedMedel.BrakeTemp = new TireData<BrakeTemp>
                {
                    FrontLeft = new BrakeTemp
                    {
                        CurrentTemp = this.automoblistaData.mBrakeTempCelsius[0],
                    },
                    FrontRight = new BrakeTemp
                    {
                        CurrentTemp = this.automoblistaData.mBrakeTempCelsius[1],
                    },
                    RearLeft = new BrakeTemp
                    {
                        CurrentTemp = this.automoblistaData.mBrakeTempCelsius[2],
                    },
                    RearRight = new BrakeTemp
                    {
                        CurrentTemp = this.automoblistaData.mBrakeTempCelsius[3],
                    }
                };

        // Only Center is set for each tyre, so Left and Right keep their type's default value. The
        // plugin tyre models below copy those defaults as they are.
        _sharedMedel.TireTemp = new TireData<TireTempInformation>
                                {
                                    FrontLeft = new TireTempInformation
                                    {
                                        CurrentTemp = new TireTemperature<float>
                                        {
                                            Center = this.automoblistaData.mTyreTemp[0],
                                        },
                                    },
                                    FrontRight = new TireTempInformation
                                    {
                                        CurrentTemp = new TireTemperature<float>
                                        {
                                            Center = this.automoblistaData.mTyreTemp[1],
                                        },
                                    },
                                    RearLeft = new TireTempInformation
                                    {
                                        CurrentTemp = new TireTemperature<float>
                                        {
                                            Center = this.automoblistaData.mTyreTemp[2],
                                        },
                                    },
                                    RearRight = new TireTempInformation
                                    {
                                        CurrentTemp = new TireTemperature<float>
                                        {
                                            Center = this.automoblistaData.mTyreTemp[3],
                                        },
                                    }
                                };


                _sharedMedel.TireTemperature = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mTyreTemp[0],
                    FrontRight = this.automoblistaData.mTyreTemp[1],
                    RearLeft = this.automoblistaData.mTyreTemp[2],
                    RearRight = this.automoblistaData.mTyreTemp[3]
                };
                _sharedMedel.TyreCarcassTemp = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mTyreCarcassTemp[0],
                    FrontRight = this.automoblistaData.mTyreCarcassTemp[1],
                    RearLeft = this.automoblistaData.mTyreCarcassTemp[2],
                    RearRight = this.automoblistaData.mTyreCarcassTemp[3],
                };
                _sharedMedel.TyreRimTemp = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mTyreRimTemp[0],
                    FrontRight = this.automoblistaData.mTyreRimTemp[1],
                    RearLeft = this.automoblistaData.mTyreRimTemp[2],
                    RearRight = this.automoblistaData.mTyreRimTemp[3]
                };
                _sharedMedel.TyreInternalAirTemp = new TireData<float>
                {
                    FrontLeft = this.automoblistaData.mTyreInternalAirTemp[0],
                    FrontRight = this.automoblistaData.mTyreInternalAirTemp[1],
                    RearLeft = this.automoblistaData.mTyreInternalAirTemp[2],
                    RearRight = this.automoblistaData.mTyreInternalAirTemp[3]
                };



                //车辆损坏
                CarDamage carDamage = new CarDamage
                {
                    //碰撞状态
                    LastImpactET = (byte)this.automoblistaData.mCrashState,
                    //车辆空气动力损坏
                    Aerodynamics = this.automoblistaData.mAeroDamage,
                    Engine = this.automoblistaData.mEngineDamage
                };
                _sharedMedel.CarDamage = carDamage;
                _sharedMedel.Player = playerData;
                // IsDriving and GamePaused end up depending only on whether EngineRps, copied from
                // mRpm, is above zero. For example, 3500 gives 1 and true, while 0 or a negative
                // value gives 0 and false.
                if (_sharedMedel.EngineRps > 0)
                {
                    _sharedMedel.GamePaused = 1;
                    _sharedMedel.IsDriving = true;
                }
                else
                {
                    _sharedMedel.GamePaused = 0;
                    _sharedMedel.IsDriving = false;

                }
                // Publishing here, before the plugin fields are built, makes this frame's model
                // visible even if a later line throws into the catch.
                ShareMedelData.SharedMedel = _sharedMedel;


                #region

                pluginDateModel.Gear = _sharedMedel.Gear.ToString();

                pluginDateModel.RPM = automoblistaData.mRpm.ToString("0", new CultureInfo("en-US"));
                // Surname keeps its previous value when PlayerName is null. Encoding.Default is
                // the system ANSI code page on .NET Framework and UTF-8 on .NET Core and later.
                if (_sharedMedel.PlayerName != null)
                {
                    pluginDateModel.Surname = Encoding.Default.GetString(_sharedMedel.PlayerName);
                }

                //倍数，暂给个 0.145038 * 0.0689
                pluginDateModel.LeftFontTirePressure = (automoblistaData.mAirPressure[0] * 0.145038 * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                // Like the line above, each pressure is scaled by 0.145038 and then 0.0689 and
                // shown with two decimals. The product is a double because the first factor is a
                // double literal. For example, 200 gives about 1.9986, formatted as 2.00.
                pluginDateModel.RightFontTirePressure = (automoblistaData.mAirPressure[1] * 0.145038 * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.LeftBackTirePressure = (automoblistaData.mAirPressure[2] * 0.145038 * 0.0689f).ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.RightBackTirePressure = (automoblistaData.mAirPressure[3] * 0.145038 * 0.0689f).ToString("0.00", new CultureInfo("en-US"));

                // The residue strings and the wear strings below both format the remaining
                // fraction with two decimals, e.g. 0.7 gives 0.70.
                pluginDateModel.LeftFontTireResidue = _sharedMedel.TireWear.FrontLeft.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.RightFontTireResidue = _sharedMedel.TireWear.FrontRight.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.LeftBackTireResidue = _sharedMedel.TireWear.RearLeft.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.RightBackTireResidue = _sharedMedel.TireWear.RearRight.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.LeftFontTyre = new TireTemperature() { Left = _sharedMedel.TireTemp.FrontLeft.CurrentTemp.Left, Center = _sharedMedel.TireTemp.FrontLeft.CurrentTemp.Center, Right = _sharedMedel.TireTemp.FrontLeft.CurrentTemp.Right };
                pluginDateModel.RightFontTyre = new TireTemperature() { Left = _sharedMedel.TireTemp.FrontRight.CurrentTemp.Left, Center = _sharedMedel.TireTemp.FrontRight.CurrentTemp.Center, Right = _sharedMedel.TireTemp.FrontRight.CurrentTemp.Right };
                pluginDateModel.LeftBackTyre = new TireTemperature() { Left = _sharedMedel.TireTemp.RearLeft.CurrentTemp.Left, Center = _sharedMedel.TireTemp.RearLeft.CurrentTemp.Center, Right = _sharedMedel.TireTemp.RearLeft.CurrentTemp.Right };
                pluginDateModel.RightBackTyre = new TireTemperature() { Left = _sharedMedel.TireTemp.RearRight.CurrentTemp.Left, Center = _sharedMedel.TireTemp.RearRight.CurrentTemp.Center, Right = _sharedMedel.TireTemp.RearRight.CurrentTemp.Right };
                pluginDateModel.EngineMode = _sharedMedel.EngineMapSetting.ToString();
                pluginDateModel.TC1 = _sharedMedel.GearDashboard.ToString();
                pluginDateModel.TC2 = _sharedMedel.Gear.ToString();
                pluginDateModel.ABS = _sharedMedel.AidSettings.Abs.ToString();
                pluginDateModel.TireWearLeftFont = _sharedMedel.TireWear.FrontLeft.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.TireWearRightFont = _sharedMedel.TireWear.FrontRight.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.TireWearLeftBack = _sharedMedel.TireWear.RearLeft.ToString("0.00", new CultureInfo("en-US"));
                pluginDateModel.TireWearRightBack = _sharedMedel.TireWear.RearRight.ToString("0.00", new CultureInfo("en-US"));

                // CarSpeed times 3.6, rounded to a whole number, e.g. 27.78 gives 100.008 and the
                // text 100.
                pluginDateModel.Speed = (_sharedMedel.CarSpeed * 3.6).ToString("0", new CultureInfo("en-US"));

                // Convert.ToInt32 rounds the float to the nearest integer, with halves going to
                // even. Beyond the int range it throws OverflowException, which the outer catch
                // logs. Example: 83456 ms shows as 01:23:456. Minutes wrap at one hour, because
                // TimeSpan.Minutes excludes hours, so 3723000 ms shows as 02:03:000.
                var currentLap = TimeSpanFromMilliseconds(Convert.ToInt32(_sharedMedel.LapTimeCurrentSelf, new CultureInfo("en-US")));

                pluginDateModel.CurrentLaptime = $"{currentLap.Minutes.ToString().PadLeft(2, '0')}:{currentLap.Seconds.ToString().PadLeft(2, '0')}:{currentLap.Milliseconds.ToString().PadLeft(3, '0')}";

                var lastLap = TimeSpanFromMilliseconds(Convert.ToInt32(_sharedMedel.LapTimePreviousSelf, new CultureInfo("en-US")));
                // Math.Abs on each component prints a negative time without its sign. For example,
                // -1.5 s becomes -1500 ms, whose Seconds is -1 and Milliseconds -500, shown as
                // 00:01:500.
                pluginDateModel.LastLapTime = $"{Math.Abs(lastLap.Minutes).ToString().PadLeft(2, '0')}:{Math.Abs(lastLap.Seconds).ToString().PadLeft(2, '0')}:{Math.Abs(lastLap.Milliseconds).ToString().PadLeft(3, '0')}";


                // Same conversion and sign handling as the last lap.
                var bestLap = TimeSpanFromMilliseconds(Convert.ToInt32(_sharedMedel.LapTimeBestSelf, new CultureInfo("en-US")));
                pluginDateModel.BestLapTime = $"{Math.Abs(bestLap.Minutes).ToString().PadLeft(2, '0')}:{Math.Abs(bestLap.Seconds).ToString().PadLeft(2, '0')}:{Math.Abs(bestLap.Milliseconds).ToString().PadLeft(3, '0')}";

                pluginDateModel.fuelRemaining = _sharedMedel.fuelRemainingLaps;
                pluginDateModel.LapSpeedDifference = automoblistaData.mPersonalFastestLapTime.ToString("0.00", new CultureInfo("en-US"));

                // Negative settings are clamped to 0 here and for TCLevel below, e.g. -1 gives 0
                // and 3 stays 3.
                pluginDateModel.ABSLevel = Math.Max(automoblistaData.mAntiLockSetting, 0);

                // Front share as a percentage, computed from mBrakeBias and rounded to one
                // decimal, e.g. 0.42 gives 58. The ToString and float.Parse round trip uses the
                // current culture both ways.
                pluginDateModel.frontBrakeBias = float.Parse(Math.Round((100d - (automoblistaData.mBrakeBias * 100d)), 1).ToString());

                pluginDateModel.TCLevel = Math.Max(0, automoblistaData.mTractionControlSetting);

                // Reset on every frame, so an unmatched colour code leaves 0 rather than the
                // previous frame's flag.
                pluginDateModel.flag = 0;

                // Codes 2 and 10 map to 2 and 3; code 1 and any other code leave 0.
                switch (automoblistaData.mHighestFlagColour)
                {
                    case 2:
                        pluginDateModel.flag = 2;//蓝旗
                        break;
                    case 1:
                        pluginDateModel.flag = 0;
                        break;
                    case 10:
                        pluginDateModel.flag = 3;
                        break;
                    default:
                        break;
                }

                pluginDateModel.MaxRPM = automoblistaData.mMaxRPM.ToString("0", new CultureInfo("en-US"));
                // Checked after the switch, so codes 6 and 7 end with flag 1.
                if (automoblistaData.mHighestFlagColour == 6u ||
                   automoblistaData.mHighestFlagColour == 7u)
                {
                    pluginDateModel.flag = 1;
                }

                pluginDateModel.GamePaused = _sharedMedel.GamePaused;
                // Republishes the model once the plugin fields are done. The lines since the first
                // publication only read _sharedMedel.
                ShareMedelData.SharedMedel = _sharedMedel;
                // Hands the completed plugin model on. This is the last step, so it is skipped
                // whenever anything above throws.
                MSGActionDel.SetRegionMSG(pluginDateModel);
                #endregion
            }
            catch (Exception ex) { _logger.Error("AS2数据解析出现异常，ex:" + ex.Message + ex.Source);  }
            

        }
        /// <summary>
        /// Converts integer milliseconds to a TimeSpan, returning TimeSpan.MaxValue when the input
        /// exceeds its millisecond total. For example, 61500 gives 1 minute 1.5 seconds.
        /// </summary>
        protected TimeSpan TimeSpanFromMilliseconds(int milliseconds)
        {
            if (milliseconds > TimeSpan.MaxValue.TotalMilliseconds)
            {
                return TimeSpan.MaxValue;
            }
            return TimeSpan.FromMilliseconds(milliseconds);
        }
    }
}
