/*
 * Polls until the game process is found, opens its existing named shared-memory block, and then,
 * roughly every 100 ms plus processing time, copies the block into an R3E.Data.Shared struct and
 * acts on it. Each successful read first sets the lock, TC and ABS signals on the USBConnectHelper
 * from car speed, wheel speeds and aid levels. It then copies the struct member by member into
 * sharedMedel, publishes that to ShareMedelData.SharedMedel, and hands a formatted pluginDateModel
 * to CyneMexTool.MSGActionDel.SetRegionMSG. ReadStart runs the loop on the calling thread until
 * ReadStop clears _canRun, so the two calls belong on different threads. The loop and those entry
 * points share _file, _data and the two flags, and the mapping stays open until ReadStop disposes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.ShareMedelInterface;
using NLog;

namespace GameTelemetering.GameLogic.RRRE64
{
    /// <summary>
    /// After ReadStart, all the work happens on the thread that called it: _print and GetDataParser
    /// run inside that loop. GetDataParser is public and reads whatever _data the last successful
    /// read left.
    /// </summary>
    public class RaceroomPacket
    {
        /// <summary>
        /// Open mapping; null means unmapped. _map sets it, and only ReadStop disposes and clears
        /// it. _mapped is just a null test on it, so a non-null value keeps the loop from mapping
        /// again.
        /// </summary>
        private MemoryMappedFile _file;
        /// <summary>
        /// Latest snapshot of the shared block. Each successful _read replaces it whole, and _print
        /// and GetDataParser only read it, so until the first read it holds the struct's default
        /// values.
        /// </summary>
        private R3E.Data.Shared _data;
        /// <summary>
        /// Raw bytes of the last read. The array sized in _run after mapping is replaced by the
        /// array ReadBytes returns on each _read, and it is pinned only while PtrToStructure copies
        /// out of it.
        /// </summary>
        private byte[] _buffer;
        /// <summary>
        /// Loop condition of _run. ReadStart sets it true, ReadStop sets it false, and the loop
        /// tests it once per pass, so stopping can take up to one full pass of sleeping, reading
        /// and sending.
        /// </summary>
        private bool _canRun;
        /// <summary>
        /// True from just before the loop starts until just after it ends. ReadStop polls it to
        /// learn that the mapping is no longer being read.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Receives the lock, TC and ABS signals chosen in _print; only the constructor sets it.
        /// </summary>
        private USBConnectHelper _helper;
        /// <summary>
        /// Filled member by member in GetDataParser on every tick and then handed to
        /// ShareMedelData.SharedMedel. A member the copy does not reach in a tick keeps its earlier
        /// value.
        /// </summary>
        private SharedMedel sharedMedel;

        /// <summary>
        /// Derived from _file, so it cannot disagree with the mapping: it is true from a successful
        /// _map until ReadStop nulls _file.
        /// </summary>
        private bool _mapped
        {
            get { return _file != null; }
        }

        /// <summary>
        /// Ten-minute window measured from loop start or from the last successful mapping; the
        /// check at the top of the loop shows what happens when it runs out.
        /// </summary>
        private readonly TimeSpan _timeAlive = TimeSpan.FromMinutes(10d);
        /// <summary>
        /// Minimum spacing between ticks. While unmapped, a tick is only a process check, so checks
        /// come about every 100 ms. Once mapped, the 100 ms sleep before each read means the next
        /// pass already finds 100 ms elapsed, giving one read per roughly 100 ms plus read and send
        /// time.
        /// </summary>
        private readonly TimeSpan _timeInterval = TimeSpan.FromMilliseconds(100d);
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fixed en-US culture, so numbers formatted with it always use '.' as the decimal
        /// separator whatever the machine locale: 0.876 with "0.00" gives "0.88", never "0,88".
        /// </summary>
        private static readonly CultureInfo _culture = new CultureInfo("en-US");
        private double MyLookDiff3RE = Convert.ToDouble(GetAppConfig("MyLookDiff3RE"), new CultureInfo("en-US"));
        /// <summary>
        /// One instance reused for the object's whole life. GetDataParser overwrites its members
        /// each tick before passing it on; a tick that throws partway sends nothing and leaves the
        /// members it reached updated.
        /// </summary>
        private CyneMexTool.PluginDateModel pluginDateModel = new CyneMexTool.PluginDateModel();

        /// <summary>
        /// Only stores the helper; nothing is mapped or read until ReadStart.
        /// </summary>
        public RaceroomPacket(USBConnectHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// Blocks: it runs the polling loop on the calling thread and returns when the loop ends.
        /// Any exception escaping the loop is logged rather than rethrown.
        /// </summary>
        public void ReadStart()
        {
            _logger.Trace("RaceroomPacket 启动");
            try
            {
                // Set before entering the loop, because _run tests it first and would exit at once
                // if it were still false from an earlier ReadStop.
                _canRun = true;
                _run();
            }
            catch (Exception ex)
            {
                _logger.Error("RaceroomPacket 启动出错：" + ex?.ToString());
            }
        }

        /// <summary>
        /// If the loop never started, _isRunning is false, so the wait ends at once and the
        /// null-conditional skips the missing mapping.
        /// </summary>
        public void ReadStop()
        {
            try
            {
                _canRun = false;
                // Waits while the loop runs: _run sets _isRunning true on entry and false once
                // its loop exits, so the mapping is disposed only after the last read.
                while (_isRunning)
                {
                    Thread.Sleep(100);
                }
                // Disposing and nulling after the wait makes _mapped false, so a later ReadStart
                // maps the block again from scratch rather than reusing a disposed mapping.
                _file?.Dispose();
                _file = null;
                // Full collection, then a wait for pending finalizers, then another collection, so
                // objects released by those finalizers are also reclaimed before ReadStop returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception ex)
            {
                _logger.Error("游戏进程结束异常，ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Each pass waits for the 100 ms spacing and maps the block if the game process is up and
        /// nothing is mapped yet. Once mapped, it sleeps 100 ms and runs _print. Every failure
        /// inside a pass is logged at Debug level and the loop carries on, so only _canRun going
        /// false ends it.
        /// </summary>
        private void _run()
        {
            // Both clocks start at loop entry, so the first tick comes about 100 ms after
            // ReadStart. UtcNow is not shifted by daylight-saving changes, so the interval tests
            // cannot jump.
            DateTime aliveStart = DateTime.UtcNow;
            DateTime lastTick = aliveStart;
            _logger.Trace("Looking for RRRE.exe...");
            _isRunning = true;
            while (_canRun)
            {
                DateTime now = DateTime.UtcNow;
                try
                {
                    // The alive window starts with the loop and restarts on each successful
                    // mapping. Once ten minutes pass, the window restarts. Polling and reading
                    // carry on, because only _canRun ends the loop.
                    if (now.Subtract(aliveStart) > _timeAlive)
                    {
                        aliveStart = DateTime.UtcNow;
                        continue;
                    }
                    // Waits in 1 ms sleeps until 100 ms have passed since lastTick. For example,
                    // with lastTick at 0 ms and now at 40 ms it sleeps and re-checks; at 100 ms or
                    // later it goes on.
                    if (now.Subtract(lastTick) < _timeInterval)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    // lastTick takes the instant read at the start of this pass, not the time
                    // after the read, so the sleep and read time count toward the next 100 ms gap.
                    lastTick = now;
                    // The process check gates mapping only. Once _file is set, later passes skip
                    // this block and keep reading the same mapping even if the process check would
                    // now fail, until ReadStop clears it.
                    if (raceroom.Utilities.IsRrreRunning() && !_mapped)
                    {
                        _logger.Trace("Found RRRE.exe, mapping shared memory...");
                        try
                        {
                            // _map returns false when the named block does not exist yet, so the
                            // next pass tries again. Any other exception from opening it is caught
                            // just below and also leads to a retry on the next pass.
                            if (_map())
                            {
                                _logger.Trace("Memory mapped successfully");
                                aliveStart = DateTime.UtcNow;
                                _buffer = new byte[Marshal.SizeOf(typeof(R3E.Data.Shared))];
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug("RRRe64共享内存读取异常,ex:" + ex.Message + ex.StackTrace);
                        }
                    }
                    try
                    {
                        // Tested separately from the mapping step, so the tick that maps the block
                        // also reads it.
                        if (_mapped)
                        {
                            // This sleep is part of every mapped tick, and it is why the 100 ms
                            // spacing test passes at once on the next pass.
                            Thread.Sleep(100);
                            // A failed read makes _print return early without sending any signal
                            // or model.
                            _print();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("RRRe64共享内存读取异常,ex:" + ex.Message + ex.StackTrace);
                    }
                }
                catch (Exception ex)
                {
                    // Sleeps before logging, so a failure that repeats on every pass still waits
                    // 100 ms each time instead of spinning.
                    Thread.Sleep(100);
                    _logger.Debug("RRRe64共享内存读取异常,ex:" + ex.Message + ex.StackTrace);
                }
            }
            _isRunning = false;
            _logger.Trace("All done!");
        }

        /// <summary>
        /// Opens an existing mapping by its fixed name and never creates one, so it succeeds only
        /// once the game has created the block. A missing block throws FileNotFoundException, which
        /// is logged and turned into false; other exceptions propagate to the caller in _run.
        /// </summary>
        private bool _map()
        {
            try
            {
                _file = MemoryMappedFile.OpenExisting("$R3E");
                return true;
            }
            catch (FileNotFoundException ex)
            {
                _logger.Error("打开共享内存失败");
                _logger.Error<FileNotFoundException>(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false when nothing is mapped or when any step throws. In either case _data keeps
        /// the previous snapshot, because it is assigned only after the bytes are read and
        /// converted.
        /// </summary>
        private bool _read()
        {
            try
            {
                if (_file != null)
                {
                    // A view over the whole mapping from its start, opened fresh on each read and
                    // disposed at the end of that read.
                    MemoryMappedViewStream stream = _file.CreateViewStream();
                    BinaryReader reader = new BinaryReader(stream);
                    _buffer = reader.ReadBytes(Marshal.SizeOf(typeof(R3E.Data.Shared)));
                    // Pinned so the garbage collector cannot move the array while PtrToStructure
                    // reads from its address. The handle is freed right after the copy, because
                    // _data then holds its own values.
                    GCHandle handle = GCHandle.Alloc(_buffer, GCHandleType.Pinned);
                    // PtrToStructure builds a new struct from the pinned bytes using the struct's
                    // marshaling layout, so the member order and sizes of R3E.Data.Shared must
                    // match the block's byte layout.
                    _data = (R3E.Data.Shared)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(R3E.Data.Shared));
                    handle.Free();
                    stream.Dispose();
                    reader.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error("读取共享内存数据失败");
                _logger.Error<Exception>(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs on each mapped tick. After a successful read, it decides the lock, TC and ABS
        /// signals inside its own try, then calls GetDataParser outside that try. A failure in the
        /// signal logic is logged and the data copy still runs; a failed read skips both.
        /// </summary>
        private void _print()
        {
            if (!_read())
            {
                return;
            }
            try
            {
                _logger.Trace(string.Format("_data.Gear:{0},_data.EngineRps：{1}", _data.Gear, _data.EngineRps));
                if (_data.EngineRps > -1f)
                {
                    _logger.Trace("Speed: {0}", raceroom.Utilities.MpsToKph(_data.CarSpeed));
                }
                // Converted once and reused by every speed test below; the 20 cut-off in all the
                // branches applies to this converted value.
                float speedKph = raceroom.Utilities.MpsToKph(_data.CarSpeed);
                _logger.Trace(string.Format("speed:{0}", speedKph));
                _logger.Trace(string.Format("============ _data.TireSpeed.RearLeft:{0},_data.TireSpeed.RearRight:{1},data.TireSpeed.FrontLeft:{2},_data.TireSpeed.FrontRight:{3}============",
                    _data.TireSpeed.RearLeft, _data.TireSpeed.RearRight, _data.TireSpeed.FrontLeft, _data.TireSpeed.FrontRight));

                // Absolute values are taken first, so a wheel turning backwards is compared by its
                // size; a raw -4 becomes 4 before conversion.
                float rearLeftKph = raceroom.Utilities.MpsToKph(Math.Abs(_data.TireSpeed.RearLeft));
                float rearRightKph = raceroom.Utilities.MpsToKph(Math.Abs(_data.TireSpeed.RearRight));
                float frontLeftKph = raceroom.Utilities.MpsToKph(Math.Abs(_data.TireSpeed.FrontLeft));
                float frontRightKph = raceroom.Utilities.MpsToKph(Math.Abs(_data.TireSpeed.FrontRight));

                // Lock is chosen in order. Above 20, any wheel below MyLookDiff3RE sends true;
                // otherwise, above 20 with every wheel above 1 sends false; below 20 sends false.
                // With threshold 5 and speed 60, wheels 3, 40, 40, 40 give true and 40 on all give
                // false. No lock call is made when speed is exactly 20, or when a wheel sits
                // between the threshold and 1, as with threshold 0.5 and a wheel at 0.8.
                if (speedKph > 20f && (rearLeftKph < MyLookDiff3RE || rearRightKph < MyLookDiff3RE || frontLeftKph < MyLookDiff3RE || frontRightKph < MyLookDiff3RE))
                {
                    _helper.SendDataByType("lock", true);
                }
                else if (speedKph > 20f && rearLeftKph > 1f && rearRightKph > 1f && frontLeftKph > 1f && frontRightKph > 1f)
                {
                    // Reached only when the first test failed, so at this point no wheel is below
                    // MyLookDiff3RE.
                    _helper.SendDataByType("lock", false);
                }
                else if (speedKph < 20f)
                {
                    _helper.SendDataByType("lock", false);
                }

                _logger.Trace(string.Format("============_data.AidSettings.Tc:{0},_data.CarSpeed :{1},_data.AidSettings.Abs：{2}============", _data.AidSettings.Tc, _data.CarSpeed, _data.AidSettings.Abs));
                // Tc 0 skips the whole block. Tc 5 sends true only above 20, and any other
                // non-zero level sends false at any speed. Tc 5 at 20 or below sends nothing here;
                // below 20 the step further down sends false, and at exactly 20 nothing is sent.
                if (_data.AidSettings.Tc != 0)
                {
                    if (speedKph > 20f && _data.AidSettings.Tc == 5)
                    {
                        _logger.Trace("22222222222222222222222222222");
                        _helper.SendDataByType("TC", true);
                    }
                    else if (_data.AidSettings.Tc != 5)
                    {
                        _logger.Trace("111111111111111111111111111111");
                        _helper.SendDataByType("TC", false);
                    }
                }
                // Same rule as TC, applied to Abs: 0 skips, 5 above 20 sends true, and other
                // non-zero levels send false.
                if (_data.AidSettings.Abs != 0)
                {
                    if (speedKph > 20f && _data.AidSettings.Abs == 5)
                    {
                        _helper.SendDataByType("ABS", true);
                    }
                    else if (_data.AidSettings.Abs != 5)
                    {
                        _helper.SendDataByType("ABS", false);
                    }
                }
                // Below 20, both are sent false on every tick. A true needs speed above 20, so
                // this never undoes one from the same tick, though a non-5 level gets false sent
                // twice.
                if (speedKph < 20f)
                {
                    _helper.SendDataByType("TC", false);
                    _helper.SendDataByType("ABS", false);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("RRRe64数据解析异常：" + ex.ToString() + "," + ex.StackTrace);
            }
            GetDataParser();
        }

        /// <summary>
        /// Returns the appSettings value for key: null when the key is absent, and "" when reading
        /// the configuration throws, with that error written to the console rather than the logger.
        /// Being static lets the MyLookDiff3RE field initializer call it.
        /// </summary>
        public static string GetAppConfig(string key)
        {
            string value = "";
            try
            {
                value = ConfigurationManager.AppSettings[key];
            }
            catch (Exception ex)
            {
                Console.WriteLine("读取配置文件失败：" + ex?.ToString());
            }
            return value;
        }

        /// <summary>
        /// Formats as minutes:seconds:milliseconds from the TimeSpan components, padded to 2, 2 and
        /// 3 digits. Hours are dropped: 75.5 s gives "01:15:500", while 3725 s (1 h 2 min 5 s)
        /// gives "02:05:000".
        /// </summary>
        private static string FormatLapTime(TimeSpan time)
        {
            return time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0') + ":" + time.Milliseconds.ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// Turns the current _data into the two outgoing models. It copies members into
        /// sharedMedel, converting speed and maximum engine speed, publishes sharedMedel, then
        /// formats the plugin values and passes the plugin model to SetRegionMSG. Everything runs
        /// inside one try, so a throw skips the rest of the tick and leaves earlier assignments in
        /// place.
        /// </summary>
        public void GetDataParser()
        {
            try
            {
                // Members copy straight across unless noted. GamePaused copied here is overwritten
                // further down by the driving test.
                sharedMedel.VersionMajor = _data.VersionMajor;
                sharedMedel.VersionMinor = _data.VersionMinor;
                sharedMedel.AllDriversOffset = _data.AllDriversOffset;
                sharedMedel.DriverDataSize = _data.DriverDataSize;
                sharedMedel.GamePaused = _data.GamePaused;
                sharedMedel.GameInMenus = _data.GameInMenus;
                sharedMedel.GameInReplay = _data.GameInReplay;
                sharedMedel.GameUsingVr = _data.GameUsingVr;
                sharedMedel.GameUnused1 = _data.GameUnused1;

                // Starts from default, so any PlayerData member not copied below ends up at its
                // default value rather than the previous tick's value.
                PlayerData player = default(PlayerData);
                player.GameSimulationTicks = _data.Player.GameSimulationTicks;
                player.GameSimulationTime = _data.Player.GameSimulationTime;
                player.Position = _data.Player.Position;
                player.Velocity = _data.Player.Velocity;
                player.LocalVelocity = _data.Player.LocalVelocity;
                player.Acceleration = _data.Player.Acceleration;
                player.LocalAcceleration = _data.Player.LocalAcceleration;
                player.Orientation = _data.Player.Orientation;
                player.Rotation = _data.Player.Rotation;
                player.AngularAcceleration = _data.Player.AngularAcceleration;
                player.AngularVelocity = _data.Player.AngularVelocity;
                player.LocalAngularVelocity = _data.Player.LocalAngularVelocity;
                player.LocalGforce = _data.Player.LocalGforce;
                player.SteeringForce = _data.Player.SteeringForce;
                player.SteeringForcePercentage = _data.Player.SteeringForcePercentage;
                player.EngineTorque = _data.Player.EngineTorque;
                player.CurrentDownforce = _data.Player.CurrentDownforce;
                player.Voltage = _data.Player.Voltage;
                player.ErsLevel = _data.Player.ErsLevel;
                player.PowerMguH = _data.Player.PowerMguH;
                player.PowerMguK = _data.Player.PowerMguK;
                player.TorqueMguK = _data.Player.TorqueMguK;
                player.SuspensionDeflection.RearLeft = _data.Player.SuspensionDeflection.RearLeft;
                player.SuspensionDeflection.RearRight = _data.Player.SuspensionDeflection.RearRight;
                player.SuspensionDeflection.FrontRight = _data.Player.SuspensionDeflection.FrontRight;
                player.SuspensionDeflection.FrontLeft = _data.Player.SuspensionDeflection.FrontLeft;
                player.SuspensionVelocity.RearLeft = _data.Player.SuspensionVelocity.RearLeft;
                player.SuspensionVelocity.RearRight = _data.Player.SuspensionVelocity.RearRight;
                player.SuspensionVelocity.FrontRight = _data.Player.SuspensionVelocity.FrontRight;
                player.SuspensionVelocity.FrontLeft = _data.Player.SuspensionVelocity.FrontLeft;
                player.Camber.RearLeft = _data.Player.Camber.RearLeft;
                player.Camber.RearRight = _data.Player.Camber.RearRight;
                player.Camber.FrontRight = _data.Player.Camber.FrontRight;
                player.Camber.FrontLeft = _data.Player.Camber.FrontLeft;
                player.RideHeight.RearLeft = _data.Player.RideHeight.RearLeft;
                player.RideHeight.RearRight = _data.Player.RideHeight.RearRight;
                player.RideHeight.FrontRight = _data.Player.RideHeight.FrontRight;
                player.RideHeight.FrontLeft = _data.Player.RideHeight.FrontLeft;
                player.FrontWingHeight = _data.Player.FrontWingHeight;
                player.FrontRollAngle = _data.Player.FrontRollAngle;
                player.RearRollAngle = _data.Player.RearRollAngle;
                player.ThirdSpringSuspensionDeflectionFront = _data.Player.ThirdSpringSuspensionDeflectionFront;
                player.ThirdSpringSuspensionVelocityFront = _data.Player.ThirdSpringSuspensionVelocityFront;
                player.ThirdSpringSuspensionDeflectionRear = _data.Player.ThirdSpringSuspensionDeflectionRear;
                player.ThirdSpringSuspensionVelocityRear = _data.Player.ThirdSpringSuspensionVelocityRear;
                player.Unused1 = _data.Player.Unused1;
                sharedMedel.Player = player;

                sharedMedel.TrackName = _data.TrackName;
                // MapName is the TrackName bytes decoded as ASCII with every NUL removed. Bytes
                // 'A', 'B', 0, 0 give "AB"; non-NUL bytes after the first NUL would be kept.
                sharedMedel.MapName = Encoding.ASCII.GetString(sharedMedel.TrackName).Replace("\0", "");
                sharedMedel.LayoutName = _data.LayoutName;
                sharedMedel.TrackId = _data.TrackId;
                sharedMedel.LayoutId = _data.LayoutId;
                sharedMedel.LayoutLength = _data.LayoutLength;
                sharedMedel.SectorStartFactors.Sector1 = _data.SectorStartFactors.Sector1;
                sharedMedel.SectorStartFactors.Sector2 = _data.SectorStartFactors.Sector2;
                sharedMedel.SectorStartFactors.Sector3 = _data.SectorStartFactors.Sector3;
                sharedMedel.RaceSessionLaps.Race1 = _data.RaceSessionLaps.Race1;
                sharedMedel.RaceSessionLaps.Race2 = _data.RaceSessionLaps.Race2;
                sharedMedel.RaceSessionLaps.Race3 = _data.RaceSessionLaps.Race3;
                sharedMedel.RaceSessionMinutes.Race1 = _data.RaceSessionMinutes.Race1;
                sharedMedel.RaceSessionMinutes.Race2 = _data.RaceSessionMinutes.Race2;
                sharedMedel.RaceSessionMinutes.Race3 = _data.RaceSessionMinutes.Race3;
                sharedMedel.EventIndex = _data.EventIndex;
                sharedMedel.SessionType = _data.SessionType;
                sharedMedel.SessionIteration = _data.SessionIteration;
                sharedMedel.SessionLengthFormat = _data.SessionLengthFormat;
                sharedMedel.SessionPitSpeedLimit = _data.SessionPitSpeedLimit;
                sharedMedel.SessionPhase = _data.SessionPhase;
                sharedMedel.StartLights = _data.StartLights;
                sharedMedel.TireWearActive = _data.TireWearActive;
                sharedMedel.FuelUseActive = _data.FuelUseActive;
                sharedMedel.NumberOfLaps = _data.NumberOfLaps;
                sharedMedel.SessionTimeDuration = _data.SessionTimeDuration;
                sharedMedel.SessionTimeRemaining = _data.SessionTimeRemaining;
                sharedMedel.MaxIncidentPoints = _data.MaxIncidentPoints;
                sharedMedel.EventUnused2 = _data.EventUnused2;
                sharedMedel.PitWindowStatus = _data.PitWindowStatus;
                sharedMedel.PitWindowStart = _data.PitWindowStart;
                sharedMedel.PitWindowEnd = _data.PitWindowEnd;
                sharedMedel.InPitlane = _data.InPitlane;
                sharedMedel.PitMenuSelection = _data.PitMenuSelection;

                // Also built from default, so the pit menu state carries nothing over from the
                // previous tick.
                PitMenuState pitMenuState = default(PitMenuState);
                pitMenuState.ButtonBottom = _data.PitMenuState.ButtonBottom;
                pitMenuState.ButtonTop = _data.PitMenuState.ButtonTop;
                pitMenuState.Suspension = _data.PitMenuState.Suspension;
                pitMenuState.RearWing = _data.PitMenuState.RearWing;
                pitMenuState.FrontWing = _data.PitMenuState.FrontWing;
                pitMenuState.RearTires = _data.PitMenuState.RearTires;
                pitMenuState.FrontTires = _data.PitMenuState.FrontTires;
                pitMenuState.Fuel = _data.PitMenuState.Fuel;
                pitMenuState.Driverchange = _data.PitMenuState.Driverchange;
                pitMenuState.Penalty = _data.PitMenuState.Penalty;
                pitMenuState.Preset = _data.PitMenuState.Preset;
                sharedMedel.PitMenuState = pitMenuState;

                sharedMedel.PitState = _data.PitState;
                sharedMedel.PitTotalDuration = _data.PitTotalDuration;
                sharedMedel.PitElapsedTime = _data.PitElapsedTime;
                sharedMedel.PitAction = _data.PitAction;
                sharedMedel.NumPitstopsPerformed = _data.NumPitstopsPerformed;
                sharedMedel.PitMinDurationTotal = _data.PitMinDurationTotal;
                sharedMedel.PitMinDurationLeft = _data.PitMinDurationLeft;
                sharedMedel.Flags.White = _data.Flags.White;
                sharedMedel.Flags.Black = _data.Flags.Black;
                sharedMedel.Flags.BlackAndWhite = _data.Flags.BlackAndWhite;
                sharedMedel.Flags.SectorYellow.Sector1 = _data.Flags.SectorYellow.Sector1;
                sharedMedel.Flags.SectorYellow.Sector2 = _data.Flags.SectorYellow.Sector2;
                sharedMedel.Flags.SectorYellow.Sector3 = _data.Flags.SectorYellow.Sector3;
                sharedMedel.Flags.Checkered = _data.Flags.Checkered;
                sharedMedel.Position = _data.Position;
                sharedMedel.PositionClass = _data.PositionClass;
                sharedMedel.FinishStatus = _data.FinishStatus;
                sharedMedel.CutTrackWarnings = _data.CutTrackWarnings;
                sharedMedel.Penalties.PitStop = _data.Penalties.PitStop;
                sharedMedel.Penalties.TimeDeduction = _data.Penalties.TimeDeduction;
                sharedMedel.Penalties.DriveThrough = _data.Penalties.DriveThrough;
                sharedMedel.Penalties.SlowDown = _data.Penalties.SlowDown;
                sharedMedel.Penalties.StopAndGo = _data.Penalties.StopAndGo;
                sharedMedel.NumPenalties = _data.NumPenalties;
                sharedMedel.CompletedLaps = _data.CompletedLaps;
                sharedMedel.CurrentLapValid = _data.CurrentLapValid;
                sharedMedel.TrackSector = _data.TrackSector;
                sharedMedel.LapDistance = _data.LapDistance;
                sharedMedel.LapDistanceFraction = _data.LapDistanceFraction;
                sharedMedel.LapTimeBestLeader = _data.LapTimeBestLeader;
                sharedMedel.LapTimeBestLeaderClass = _data.LapTimeBestLeaderClass;
                sharedMedel.SectorTimesSessionBestLap.Sector1 = _data.SectorTimesSessionBestLap.Sector1;
                sharedMedel.SectorTimesSessionBestLap.Sector2 = _data.SectorTimesSessionBestLap.Sector2;
                sharedMedel.SectorTimesSessionBestLap.Sector3 = _data.SectorTimesSessionBestLap.Sector3;
                sharedMedel.LapTimeBestSelf = _data.LapTimeBestSelf;
                sharedMedel.SectorTimesBestSelf.Sector1 = _data.SectorTimesBestSelf.Sector1;
                sharedMedel.SectorTimesBestSelf.Sector2 = _data.SectorTimesBestSelf.Sector2;
                sharedMedel.SectorTimesBestSelf.Sector3 = _data.SectorTimesBestSelf.Sector3;
                sharedMedel.LapTimePreviousSelf = _data.LapTimePreviousSelf;
                sharedMedel.SectorTimesPreviousSelf.Sector1 = _data.SectorTimesPreviousSelf.Sector1;
                sharedMedel.SectorTimesPreviousSelf.Sector2 = _data.SectorTimesPreviousSelf.Sector2;
                sharedMedel.SectorTimesPreviousSelf.Sector3 = _data.SectorTimesPreviousSelf.Sector3;
                sharedMedel.LapTimeCurrentSelf = _data.LapTimeCurrentSelf;
                sharedMedel.SectorTimesCurrentSelf.Sector1 = _data.SectorTimesCurrentSelf.Sector1;
                sharedMedel.SectorTimesCurrentSelf.Sector2 = _data.SectorTimesCurrentSelf.Sector2;
                sharedMedel.SectorTimesCurrentSelf.Sector3 = _data.SectorTimesCurrentSelf.Sector3;
                sharedMedel.LapTimeDeltaLeader = _data.LapTimeDeltaLeader;
                sharedMedel.LapTimeDeltaLeaderClass = _data.LapTimeDeltaLeaderClass;
                sharedMedel.TimeDeltaFront = _data.TimeDeltaFront;
                sharedMedel.TimeDeltaBehind = _data.TimeDeltaBehind;
                sharedMedel.TimeDeltaBestSelf = _data.TimeDeltaBestSelf;
                sharedMedel.BestIndividualSectorTimeSelf.Sector1 = _data.BestIndividualSectorTimeSelf.Sector1;
                sharedMedel.BestIndividualSectorTimeSelf.Sector2 = _data.BestIndividualSectorTimeSelf.Sector2;
                sharedMedel.BestIndividualSectorTimeSelf.Sector3 = _data.BestIndividualSectorTimeSelf.Sector3;
                sharedMedel.BestIndividualSectorTimeLeader.Sector1 = _data.BestIndividualSectorTimeLeader.Sector1;
                sharedMedel.BestIndividualSectorTimeLeader.Sector2 = _data.BestIndividualSectorTimeLeader.Sector2;
                sharedMedel.BestIndividualSectorTimeLeader.Sector3 = _data.BestIndividualSectorTimeLeader.Sector3;
                sharedMedel.BestIndividualSectorTimeLeaderClass.Sector1 = _data.BestIndividualSectorTimeLeaderClass.Sector1;
                sharedMedel.BestIndividualSectorTimeLeaderClass.Sector2 = _data.BestIndividualSectorTimeLeaderClass.Sector2;
                sharedMedel.BestIndividualSectorTimeLeaderClass.Sector3 = _data.BestIndividualSectorTimeLeaderClass.Sector3;
                sharedMedel.IncidentPoints = _data.IncidentPoints;
                sharedMedel.LapValidState = _data.LapValidState;
                sharedMedel.ScoreUnused1 = _data.ScoreUnused1;
                sharedMedel.ScoreUnused2 = _data.ScoreUnused2;
                sharedMedel.VehicleInfo.CarNumber = _data.VehicleInfo.CarNumber;
                sharedMedel.VehicleInfo.SlotId = _data.VehicleInfo.SlotId;
                sharedMedel.VehicleInfo.ModelId = _data.VehicleInfo.ModelId;
                sharedMedel.VehicleInfo.Name = _data.VehicleInfo.Name;
                sharedMedel.VehicleInfo.ClassPerformanceIndex = _data.VehicleInfo.ClassPerformanceIndex;
                sharedMedel.VehicleInfo.ClassId = _data.VehicleInfo.ClassId;
                sharedMedel.VehicleInfo.EngineType = _data.VehicleInfo.EngineType;
                sharedMedel.VehicleInfo.LiveryId = _data.VehicleInfo.LiveryId;
                sharedMedel.VehicleInfo.ManufacturerId = _data.VehicleInfo.ManufacturerId;
                sharedMedel.VehicleInfo.TeamId = _data.VehicleInfo.TeamId;
                sharedMedel.VehicleInfo.UserId = _data.VehicleInfo.UserId;
                sharedMedel.PlayerName = _data.PlayerName;
                sharedMedel.ControlType = _data.ControlType;
                // Unlike EngineRps, these two are stored converted: CarSpeed goes through MpsToKph
                // and MaxEngineRps through RpsToRpm. sharedMedel.MaxEngineRps therefore holds the
                // RpsToRpm result, and the driving test below uses that value.
                sharedMedel.CarSpeed = raceroom.Utilities.MpsToKph(_data.CarSpeed);
                sharedMedel.EngineRps = _data.EngineRps;
                sharedMedel.MaxEngineRps = raceroom.Utilities.RpsToRpm(_data.MaxEngineRps);
                sharedMedel.UpshiftRps = _data.UpshiftRps;
                sharedMedel.Gear = _data.Gear;
                sharedMedel.NumGears = _data.NumGears;
                sharedMedel.CarCgLocation = _data.CarCgLocation;
                sharedMedel.LocalAcceleration = _data.LocalAcceleration;
                sharedMedel.TotalMass = _data.TotalMass;
                sharedMedel.FuelLeft = _data.FuelLeft;
                sharedMedel.FuelCapacity = _data.FuelCapacity;
                sharedMedel.FuelPerLap = _data.FuelPerLap;
                sharedMedel.EngineWaterTemp = _data.EngineWaterTemp;
                sharedMedel.EngineOilTemp = _data.EngineOilTemp;
                sharedMedel.FuelPressure = _data.FuelPressure;
                sharedMedel.EngineOilPressure = _data.EngineOilPressure;
                sharedMedel.TurboPressure = _data.TurboPressure;
                sharedMedel.Throttle = _data.Throttle;
                sharedMedel.ThrottleRaw = _data.ThrottleRaw;
                sharedMedel.Brake = _data.Brake;
                sharedMedel.BrakeRaw = _data.BrakeRaw;
                sharedMedel.Clutch = _data.Clutch;
                sharedMedel.ClutchRaw = _data.ClutchRaw;
                sharedMedel.SteerInputRaw = _data.SteerInputRaw;
                sharedMedel.SteerLockDegrees = _data.SteerLockDegrees;
                sharedMedel.SteerWheelRangeDegrees = _data.SteerWheelRangeDegrees;
                sharedMedel.AidSettings.Tc = _data.AidSettings.Tc;
                sharedMedel.AidSettings.Esp = _data.AidSettings.Esp;
                sharedMedel.AidSettings.Countersteer = _data.AidSettings.Countersteer;
                sharedMedel.AidSettings.Cornering = _data.AidSettings.Cornering;
                sharedMedel.AidSettings.Abs = _data.AidSettings.Abs;
                sharedMedel.Drs.Available = _data.Drs.Available;
                sharedMedel.Drs.NumActivationsLeft = _data.Drs.NumActivationsLeft;
                sharedMedel.Drs.Equipped = _data.Drs.Equipped;
                sharedMedel.Drs.Engaged = _data.Drs.Engaged;
                sharedMedel.PitLimiter = _data.PitLimiter;
                sharedMedel.PushToPass.EngagedTimeLeft = _data.PushToPass.EngagedTimeLeft;
                sharedMedel.PushToPass.Engaged = _data.PushToPass.Engaged;
                sharedMedel.PushToPass.WaitTimeLeft = _data.PushToPass.WaitTimeLeft;
                sharedMedel.PushToPass.AmountLeft = _data.PushToPass.AmountLeft;
                sharedMedel.PushToPass.Available = _data.PushToPass.Available;
                sharedMedel.BrakeBias = _data.BrakeBias;
                sharedMedel.DrsNumActivationsTotal = _data.DrsNumActivationsTotal;
                sharedMedel.PtpNumActivationsTotal = _data.PtpNumActivationsTotal;
                sharedMedel.VehicleUnused1 = _data.VehicleUnused1;
                sharedMedel.VehicleUnused2 = _data.VehicleUnused2;
                sharedMedel.TireType = _data.TireType;
                sharedMedel.TireRps.RearRight = _data.TireRps.RearRight;
                sharedMedel.TireRps.FrontRight = _data.TireRps.FrontRight;
                sharedMedel.TireRps.RearLeft = _data.TireRps.RearLeft;
                sharedMedel.TireRps.FrontLeft = _data.TireRps.FrontLeft;
                sharedMedel.TireSpeed.RearLeft = _data.TireSpeed.RearLeft;
                sharedMedel.TireSpeed.RearRight = _data.TireSpeed.RearRight;
                sharedMedel.TireSpeed.FrontLeft = _data.TireSpeed.FrontLeft;
                sharedMedel.TireSpeed.FrontRight = _data.TireSpeed.FrontRight;
                sharedMedel.TireGrip.RearRight = _data.TireGrip.RearRight;
                sharedMedel.TireGrip.RearLeft = _data.TireGrip.RearLeft;
                sharedMedel.TireGrip.FrontLeft = _data.TireGrip.FrontLeft;
                sharedMedel.TireGrip.FrontRight = _data.TireGrip.FrontRight;
                sharedMedel.TireWear.RearRight = _data.TireWear.RearRight;
                sharedMedel.TireWear.RearLeft = _data.TireWear.RearLeft;
                sharedMedel.TireWear.FrontLeft = _data.TireWear.FrontLeft;
                sharedMedel.TireWear.FrontRight = _data.TireWear.FrontRight;
                sharedMedel.TireFlatspot.RearLeft = _data.TireFlatspot.RearLeft;
                sharedMedel.TireFlatspot.RearRight = _data.TireFlatspot.RearRight;
                sharedMedel.TireFlatspot.FrontLeft = _data.TireFlatspot.FrontLeft;
                sharedMedel.TireFlatspot.FrontRight = _data.TireFlatspot.FrontRight;
                sharedMedel.TirePressure.RearLeft = _data.TirePressure.RearLeft;
                sharedMedel.TirePressure.RearRight = _data.TirePressure.RearRight;
                sharedMedel.TirePressure.FrontLeft = _data.TirePressure.FrontLeft;
                sharedMedel.TirePressure.FrontRight = _data.TirePressure.FrontRight;
                sharedMedel.TireDirt.RearLeft = _data.TireDirt.RearLeft;
                sharedMedel.TireDirt.RearRight = _data.TireDirt.RearRight;
                sharedMedel.TireDirt.FrontLeft = _data.TireDirt.FrontLeft;
                sharedMedel.TireDirt.FrontRight = _data.TireDirt.FrontRight;
                sharedMedel.TireTemp.RearRight.OptimalTemp = _data.TireTemp.RearRight.OptimalTemp;
                sharedMedel.TireTemp.RearRight.HotTemp = _data.TireTemp.RearRight.HotTemp;
                sharedMedel.TireTemp.RearRight.CurrentTemp.Right = _data.TireTemp.RearRight.CurrentTemp.Right;
                sharedMedel.TireTemp.RearRight.CurrentTemp.Left = _data.TireTemp.RearRight.CurrentTemp.Left;
                sharedMedel.TireTemp.RearRight.CurrentTemp.Center = _data.TireTemp.RearRight.CurrentTemp.Center;
                sharedMedel.TireTemp.RearRight.ColdTemp = _data.TireTemp.RearRight.ColdTemp;
                sharedMedel.TireTemp.RearLeft.HotTemp = _data.TireTemp.RearLeft.HotTemp;
                sharedMedel.TireTemp.RearLeft.OptimalTemp = _data.TireTemp.RearLeft.OptimalTemp;
                sharedMedel.TireTemp.RearLeft.CurrentTemp.Right = _data.TireTemp.RearLeft.CurrentTemp.Right;
                sharedMedel.TireTemp.RearLeft.CurrentTemp.Left = _data.TireTemp.RearLeft.CurrentTemp.Left;
                sharedMedel.TireTemp.RearLeft.CurrentTemp.Center = _data.TireTemp.RearLeft.CurrentTemp.Center;
                sharedMedel.TireTemp.RearLeft.ColdTemp = _data.TireTemp.RearLeft.ColdTemp;
                sharedMedel.TireTemp.FrontLeft.HotTemp = _data.TireTemp.FrontLeft.HotTemp;
                sharedMedel.TireTemp.FrontLeft.OptimalTemp = _data.TireTemp.FrontLeft.OptimalTemp;
                sharedMedel.TireTemp.FrontLeft.CurrentTemp.Right = _data.TireTemp.FrontLeft.CurrentTemp.Right;
                sharedMedel.TireTemp.FrontLeft.CurrentTemp.Left = _data.TireTemp.FrontLeft.CurrentTemp.Left;
                sharedMedel.TireTemp.FrontLeft.CurrentTemp.Center = _data.TireTemp.FrontLeft.CurrentTemp.Center;
                sharedMedel.TireTemp.FrontLeft.ColdTemp = _data.TireTemp.FrontLeft.ColdTemp;
                sharedMedel.TireTemp.FrontRight.HotTemp = _data.TireTemp.FrontRight.HotTemp;
                sharedMedel.TireTemp.FrontRight.OptimalTemp = _data.TireTemp.FrontRight.OptimalTemp;
                sharedMedel.TireTemp.FrontRight.CurrentTemp.Right = _data.TireTemp.FrontRight.CurrentTemp.Right;
                sharedMedel.TireTemp.FrontRight.CurrentTemp.Left = _data.TireTemp.FrontRight.CurrentTemp.Left;
                sharedMedel.TireTemp.FrontRight.CurrentTemp.Center = _data.TireTemp.FrontRight.CurrentTemp.Center;
                sharedMedel.TireTemp.FrontRight.ColdTemp = _data.TireTemp.FrontRight.ColdTemp;
                sharedMedel.TireTypeFront = _data.TireTypeFront;
                sharedMedel.TireTypeRear = _data.TireTypeRear;
                sharedMedel.TireSubtypeFront = _data.TireSubtypeFront;
                sharedMedel.TireSubtypeRear = _data.TireSubtypeRear;
                sharedMedel.BrakeTemp.FrontRight.CurrentTemp = _data.BrakeTemp.FrontRight.CurrentTemp;
                sharedMedel.BrakeTemp.FrontRight.HotTemp = _data.BrakeTemp.FrontRight.HotTemp;
                sharedMedel.BrakeTemp.FrontRight.OptimalTemp = _data.BrakeTemp.FrontRight.OptimalTemp;
                sharedMedel.BrakeTemp.FrontRight.ColdTemp = _data.BrakeTemp.FrontRight.ColdTemp;
                sharedMedel.BrakePressure.RearRight = _data.BrakePressure.RearRight;
                sharedMedel.BrakePressure.FrontRight = _data.BrakePressure.FrontRight;
                sharedMedel.BrakePressure.RearLeft = _data.BrakePressure.RearLeft;
                sharedMedel.BrakePressure.FrontLeft = _data.BrakePressure.FrontLeft;
                sharedMedel.TractionControlSetting = _data.TractionControlSetting;
                sharedMedel.EngineMapSetting = _data.EngineMapSetting;
                sharedMedel.EngineBrakeSetting = _data.EngineBrakeSetting;
                sharedMedel.TractionControlPercent = _data.TractionControlPercent;
                sharedMedel.TireOnMtrl.FrontLeft = _data.TireOnMtrl.FrontLeft;
                sharedMedel.TireOnMtrl.RearLeft = _data.TireOnMtrl.RearLeft;
                sharedMedel.TireOnMtrl.FrontRight = _data.TireOnMtrl.FrontRight;
                sharedMedel.TireOnMtrl.RearRight = _data.TireOnMtrl.RearRight;
                sharedMedel.TireLoad.RearLeft = _data.TireLoad.RearLeft;
                sharedMedel.TireLoad.RearRight = _data.TireLoad.RearRight;
                sharedMedel.TireLoad.FrontLeft = _data.TireLoad.FrontLeft;
                sharedMedel.TireLoad.FrontRight = _data.TireLoad.FrontRight;

                // Built from default like the player and pit-menu blocks, then assigned whole.
                CarDamage carDamage = default(CarDamage);
                carDamage.Engine = _data.CarDamage.Engine;
                carDamage.Transmission = _data.CarDamage.Transmission;
                carDamage.Aerodynamics = _data.CarDamage.Aerodynamics;
                carDamage.Suspension = _data.CarDamage.Suspension;
                carDamage.Unused1 = _data.CarDamage.Unused1;
                carDamage.Unused2 = _data.CarDamage.Unused2;
                sharedMedel.CarDamage = carDamage;

                sharedMedel.NumCars = _data.NumCars;

                // A new list each tick with one entry per element of _data.DriverData; the entry
                // count follows the array length, not NumCars.
                List<DriverData> drivers = new List<DriverData>();
                foreach (R3E.Data.DriverData source in _data.DriverData)
                {
                    // Each driver starts from default, so members not listed here come out at
                    // their default values.
                    DriverData driver = default(DriverData);
                    driver.AidPenaltyWeight = source.AidPenaltyWeight;
                    driver.BasePenaltyWeight = source.BasePenaltyWeight;
                    driver.CarSpeed = source.CarSpeed;
                    driver.CompletedLaps = source.CompletedLaps;
                    driver.CurrentLapValid = source.CurrentLapValid;
                    driver.TrackSector = source.TrackSector;
                    driver.SectorTimeCurrentSelf.Sector1 = source.SectorTimeCurrentSelf.Sector1;
                    driver.SectorTimeCurrentSelf.Sector2 = source.SectorTimeCurrentSelf.Sector2;
                    driver.SectorTimeCurrentSelf.Sector3 = source.SectorTimeCurrentSelf.Sector3;
                    driver.LapTimeCurrentSelf = source.LapTimeCurrentSelf;
                    driver.NumPitstops = source.NumPitstops;
                    driver.Unused1 = source.Unused1;
                    driver.Unused2 = source.Unused2;
                    driver.Unused3 = source.Unused3;
                    driver.InPitlane = source.InPitlane;
                    driver.DriverInfo = new DriverInfo
                    {
                        ManufacturerId = source.DriverInfo.ManufacturerId,
                        CarClassName = source.DriverInfo.Name,
                        Name = source.DriverInfo.Name,
                        CarNumber = source.DriverInfo.CarNumber,
                        ClassId = source.DriverInfo.ClassId,
                        UserId = source.DriverInfo.UserId,
                        ModelId = source.DriverInfo.ModelId,
                        ClassPerformanceIndex = source.DriverInfo.ClassPerformanceIndex,
                        EngineType = source.DriverInfo.EngineType,
                        LiveryId = source.DriverInfo.LiveryId,
                        SlotId = source.DriverInfo.SlotId,
                        TeamId = source.DriverInfo.TeamId,
                        Unused1 = source.DriverInfo.Unused1,
                        Unused2 = source.DriverInfo.Unused2
                    };
                    driver.DrsState = source.DrsState;
                    driver.EngineState = source.EngineState;
                    driver.LapDistance = source.LapDistance;
                    driver.Penalties.PitStop = source.Penalties.PitStop;
                    driver.Penalties.SlowDown = source.Penalties.SlowDown;
                    driver.Penalties.TimeDeduction = source.Penalties.TimeDeduction;
                    driver.Penalties.DriveThrough = source.Penalties.DriveThrough;
                    driver.Penalties.StopAndGo = source.Penalties.StopAndGo;
                    driver.PenaltyReason = source.PenaltyReason;
                    driver.PenaltyType = source.PenaltyType;
                    driver.PitStopStatus = source.PitStopStatus;
                    driver.Place = source.Place;
                    driver.PlaceClass = source.PlaceClass;
                    driver.Position = source.Position;
                    driver.PtpState = source.PtpState;
                    driver.SectorTimeBestSelf.Sector1 = source.SectorTimeBestSelf.Sector1;
                    driver.SectorTimeBestSelf.Sector2 = source.SectorTimeBestSelf.Sector2;
                    driver.SectorTimeBestSelf.Sector3 = source.SectorTimeBestSelf.Sector3;
                    driver.SectorTimePreviousSelf.Sector1 = source.SectorTimePreviousSelf.Sector1;
                    driver.SectorTimePreviousSelf.Sector2 = source.SectorTimePreviousSelf.Sector2;
                    driver.SectorTimePreviousSelf.Sector3 = source.SectorTimePreviousSelf.Sector3;
                    driver.TimeDeltaBehind = source.TimeDeltaBehind;
                    driver.TimeDeltaFront = source.TimeDeltaFront;
                    driver.TireSubtypeFront = source.TireSubtypeFront;
                    driver.TireSubtypeRear = source.TireSubtypeRear;
                    driver.TireTypeFront = source.TireTypeFront;
                    driver.TireTypeRear = source.TireTypeRear;
                    drivers.Add(driver);
                }
                // The array holds only this tick's drivers; an empty source array gives an empty
                // array.
                sharedMedel.DriverData = drivers.ToArray();

                // Replaces the GamePaused value copied from the game. A converted maximum engine
                // speed above 0 sets IsDriving true and GamePaused 1; 0 or less sets IsDriving
                // false and GamePaused 0.
                if (sharedMedel.MaxEngineRps > 0f)
                {
                    sharedMedel.IsDriving = true;
                    sharedMedel.GamePaused = 1;
                }
                else
                {
                    sharedMedel.GamePaused = 0;
                    sharedMedel.IsDriving = false;
                }
                // Published before the plugin model is built, so a failure in the formatting below
                // still leaves this tick's sharedMedel published.
                ShareMedelData.SharedMedel = sharedMedel;

                pluginDateModel.Gear = sharedMedel.Gear.ToString();
                // RPM is converted here from the raw EngineRps, because sharedMedel.EngineRps is
                // stored unconverted. "0" rounds to a whole number: 6543.6 gives "6544".
                pluginDateModel.RPM = raceroom.Utilities.RpsToRpm(sharedMedel.EngineRps).ToString("0", _culture);
                // UTF-8 with the NUL padding dropped, like MapName.
                pluginDateModel.Surname = Encoding.UTF8.GetString(sharedMedel.PlayerName).Replace("\0", "");
                // Pressures are rounded to whole numbers and wear to two decimals (0.876 gives
                // "0.88"), all with the en-US culture.
                pluginDateModel.LeftFontTirePressure = sharedMedel.TirePressure.FrontLeft.ToString("0", _culture);
                pluginDateModel.RightFontTirePressure = sharedMedel.TirePressure.FrontRight.ToString("0", _culture);
                pluginDateModel.LeftBackTirePressure = sharedMedel.TirePressure.RearLeft.ToString("0", _culture);
                pluginDateModel.RightBackTirePressure = sharedMedel.TirePressure.RearRight.ToString("0", _culture);
                // Uses the already converted sharedMedel.CarSpeed rounded to a whole number, so
                // 123.7 gives "124".
                pluginDateModel.Speed = sharedMedel.CarSpeed.ToString("0", _culture);
                pluginDateModel.LeftFontTireResidue = sharedMedel.TireWear.FrontLeft.ToString("0.00", _culture);
                pluginDateModel.RightFontTireResidue = sharedMedel.TireWear.FrontRight.ToString("0.00", _culture);
                pluginDateModel.LeftBackTireResidue = sharedMedel.TireWear.RearLeft.ToString("0.00", _culture);
                pluginDateModel.RightBackTireResidue = sharedMedel.TireWear.RearRight.ToString("0.00", _culture);

                // A new TireTemperature per wheel each tick, holding that wheel's left, centre and
                // right current temperatures.
                CyneMexTool.TireTemperature frontLeftTyre = new CyneMexTool.TireTemperature();
                frontLeftTyre.Left = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Left;
                frontLeftTyre.Center = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Center;
                frontLeftTyre.Right = sharedMedel.TireTemp.FrontLeft.CurrentTemp.Right;
                pluginDateModel.LeftFontTyre = frontLeftTyre;

                CyneMexTool.TireTemperature frontRightTyre = new CyneMexTool.TireTemperature();
                frontRightTyre.Left = sharedMedel.TireTemp.FrontRight.CurrentTemp.Left;
                frontRightTyre.Center = sharedMedel.TireTemp.FrontRight.CurrentTemp.Center;
                frontRightTyre.Right = sharedMedel.TireTemp.FrontRight.CurrentTemp.Right;
                pluginDateModel.RightFontTyre = frontRightTyre;

                CyneMexTool.TireTemperature rearLeftTyre = new CyneMexTool.TireTemperature();
                rearLeftTyre.Left = sharedMedel.TireTemp.RearLeft.CurrentTemp.Left;
                rearLeftTyre.Center = sharedMedel.TireTemp.RearLeft.CurrentTemp.Center;
                rearLeftTyre.Right = sharedMedel.TireTemp.RearLeft.CurrentTemp.Right;
                pluginDateModel.LeftBackTyre = rearLeftTyre;

                CyneMexTool.TireTemperature rearRightTyre = new CyneMexTool.TireTemperature();
                rearRightTyre.Left = sharedMedel.TireTemp.RearRight.CurrentTemp.Left;
                rearRightTyre.Center = sharedMedel.TireTemp.RearRight.CurrentTemp.Center;
                rearRightTyre.Right = sharedMedel.TireTemp.RearRight.CurrentTemp.Right;
                pluginDateModel.RightBackTyre = rearRightTyre;

                // EngineMode and TC1 use plain ToString with the current culture, while TC2 and
                // ABS are formatted with "0" and the en-US culture.
                pluginDateModel.EngineMode = sharedMedel.EngineMapSetting.ToString();
                pluginDateModel.TC1 = sharedMedel.TractionControlSetting.ToString();
                pluginDateModel.TC2 = sharedMedel.TractionControlPercent.ToString("0", _culture);
                pluginDateModel.ABS = sharedMedel.AidSettings.Abs.ToString("0", _culture);
                pluginDateModel.ABS = sharedMedel.AidSettings.Abs.ToString("0", _culture);
                pluginDateModel.TireWearLeftFont = sharedMedel.TireWear.FrontLeft.ToString("0.00", _culture);
                pluginDateModel.TireWearRightFont = sharedMedel.TireWear.FrontRight.ToString("0.00", _culture);
                pluginDateModel.TireWearLeftBack = sharedMedel.TireWear.RearLeft.ToString("0.00", _culture);
                pluginDateModel.TireWearRightBack = sharedMedel.TireWear.RearRight.ToString("0.00", _culture);

                // BestLapTime is taken from LapTimeBestLeader, not LapTimeBestSelf, and is
                // formatted by FormatLapTime like the other lap times.
                TimeSpan bestLap = raceroom.Utilities.TimeSpanFromSeconds(_data.LapTimeBestLeader, TimeSpan.Zero);
                pluginDateModel.BestLapTime = FormatLapTime(bestLap);

                // A zero bias is replaced with 0.0006 before the front share is computed as (1 -
                // bias) * 100: bias 0.56 gives 44, and bias 0 gives 99.94 rather than 100. The
                // change is made on sharedMedel after it was published above.
                sharedMedel.BrakeBias = sharedMedel.BrakeBias == 0f ? 0.0006f : sharedMedel.BrakeBias;
                pluginDateModel.frontBrakeBias = (1f - sharedMedel.BrakeBias) * 100f;
                // Rounds fuel to one decimal by formatting and parsing with the same culture:
                // 12.345 becomes "12.3" and then 12.3f.
                string fuelLeft = _data.FuelLeft.ToString("0.0", _culture);
                pluginDateModel.fuelRemaining = Convert.ToSingle(fuelLeft, _culture);
                pluginDateModel.FuelPerLap = sharedMedel.FuelPerLap;

                // Last and current lap times use the same seconds-to-TimeSpan conversion and
                // minutes:seconds:milliseconds format as BestLapTime.
                TimeSpan lastLap = raceroom.Utilities.TimeSpanFromSeconds(_data.LapTimePreviousSelf, TimeSpan.Zero);
                pluginDateModel.LastLapTime = FormatLapTime(lastLap);

                TimeSpan currentLap = raceroom.Utilities.TimeSpanFromSeconds(_data.LapTimeCurrentSelf, TimeSpan.Zero);
                pluginDateModel.CurrentLaptime = FormatLapTime(currentLap);

                // Delta to own best, two decimals with '.' separator: -0.456 gives "-0.46".
                pluginDateModel.LapSpeedDifference = _data.TimeDeltaBestSelf.ToString("0.00", _culture);
                // Both levels are the raw settings cast to float. TCLevel uses
                // TractionControlSetting, not the AidSettings.Tc that drives the TC signal.
                pluginDateModel.TCLevel = (float)_data.TractionControlSetting;
                pluginDateModel.ABSLevel = (float)_data.AidSettings.Abs;
                // flag is reset to 0 each tick and then chosen. Black at 1 gives 3 and ignores the
                // rest. Otherwise Yellow, Blue and Green are checked in that order with later ones
                // winning, so Yellow and Blue together give 2, and Green at 1 gives 0 whatever
                // else is set.
                pluginDateModel.flag = 0;
                pluginDateModel.PitLimiterOn = _data.PitLimiter;
                if (_data.Flags.Black == 1)
                {
                    pluginDateModel.flag = 3;
                }
                else
                {
                    if (_data.Flags.Yellow == 1)
                    {
                        pluginDateModel.flag = 1;
                    }
                    if (_data.Flags.Blue == 1)
                    {
                        pluginDateModel.flag = 2;
                    }
                    if (_data.Flags.Green == 1)
                    {
                        pluginDateModel.flag = 0;
                    }
                }
                // Sends the GamePaused recomputed by the driving test (1 while the converted
                // maximum engine speed is above 0), not the game's own value.
                pluginDateModel.GamePaused = sharedMedel.GamePaused;
                // Hands over the filled model once per successful tick; this step is skipped in
                // any tick where something above throws.
                CyneMexTool.MSGActionDel.SetRegionMSG(pluginDateModel);
            }
            catch (Exception ex)
            {
                _logger.Error("RRRE64数据解析异常，ex:" + ex.Message + ex.Source);
            }
        }
    }
}
