// Stand-in for the HidLibrary package (the USB HID layer): a device host kept in the folder that HIDLIBRARY_DIR names (files devices, output, input; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace HidLibrary
{
    public delegate void InsertedEventHandler();
    public delegate void RemovedEventHandler();
    public delegate void ReadReportCallback(HidReport report);

    public class HidReport
    {
        public byte ReportId { get; set; }
        public byte[] Data { get; set; } = new byte[0];
    }

    public class HidDeviceAttributes
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string VendorHexId => "0x" + VendorId.ToString("X4");
        public string ProductHexId => "0x" + ProductId.ToString("X4");
    }

    public class HidDeviceCapabilities
    {
        /// <summary>
        /// This stub fixes the input report length at 64, while HidLibrary reads it from the
        /// device's capabilities.
        /// </summary>
        public short InputReportByteLength { get; set; } = 64;
    }

    public static class HidDevices
    {
        private static readonly object _fileLock = new object();
        private static readonly Dictionary<string, int> _linesRead = new Dictionary<string, int>();

        private static string FilePath(string name)
        {
            var folder = Environment.GetEnvironmentVariable("HIDLIBRARY_DIR");
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, name);
        }

        private static string[] ReadLines(string name)
        {
            var file = FilePath(name);
            lock (_fileLock)
            {
                if (file == null || !File.Exists(file)) return new string[0];
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
                }
            }
        }

        /// <summary>
        /// This stub lists devices from the lines of the devices file, not from the system's HID
        /// devices as HidLibrary does.
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate()
        {
            foreach (var line in ReadLines("devices"))
            {
                var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3)
                {
                    yield return new HidDevice(Convert.ToInt32(parts[0], 16), Convert.ToInt32(parts[1], 16), parts[2].Trim());
                }
            }
        }

        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            return Enumerate().Where(d => d.Attributes.VendorId == vendorId && productIds.Contains(d.Attributes.ProductId)).ToList();
        }

        internal static bool IsConnected(string devicePath)
        {
            return Enumerate().Any(d => d.DevicePath == devicePath);
        }

        internal static void Write(string devicePath, HidReport report)
        {
            var file = FilePath("output");
            if (file == null) return;
            lock (_fileLock)
            {
                using (var writer = new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)))
                {
                    writer.Write($"{devicePath}\t{report.ReportId}\t{BitConverter.ToString(report.Data ?? new byte[0]).Replace("-", "")}\n");
                }
            }
        }

        /// <summary>The next line of input for the device that no read has taken yet, or null.</summary>
        internal static HidReport TakeInput(string devicePath)
        {
            var file = FilePath("input");
            if (file == null) return null;
            lock (_fileLock)
            {
                var key = file + "|" + devicePath;
                _linesRead.TryGetValue(key, out var taken);
                var mine = ReadLines("input").Select(l => l.Split('\t')).Where(p => p.Length == 2 && p[0] == devicePath).ToList();
                if (mine.Count <= taken) return null;
                _linesRead[key] = taken + 1;
                var bytes = Enumerable.Range(0, mine[taken][1].Trim().Length / 2).Select(i => Convert.ToByte(mine[taken][1].Trim().Substring(i * 2, 2), 16)).ToArray();
                return new HidReport { ReportId = bytes.Length > 0 ? bytes[0] : (byte)0, Data = bytes.Skip(1).ToArray() };
            }
        }
    }

    public class HidDevice : IDisposable
    {
        private Thread _monitor;

        internal HidDevice(int vendorId, int productId, string devicePath)
        {
            Attributes = new HidDeviceAttributes { VendorId = vendorId, ProductId = productId };
            DevicePath = devicePath;
        }

        public string DevicePath { get; }
        public HidDeviceAttributes Attributes { get; }
        public HidDeviceCapabilities Capabilities { get; } = new HidDeviceCapabilities();
        public bool IsOpen { get; private set; }
        public bool IsConnected => HidDevices.IsConnected(DevicePath);

        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;

        /// <summary>While true, a background thread checks the devices file twice a second and raises Removed/Inserted.</summary>
        public bool MonitorDeviceEvents
        {
            get => _monitor != null;
            set
            {
                if (value == (_monitor != null)) return;
                if (!value) { _monitor = null; return; }
                var monitor = new Thread(() =>
                {
                    var connected = IsConnected;
                    while (_monitor == Thread.CurrentThread)
                    {
                        Thread.Sleep(500);
                        var now = IsConnected;
                        if (now == connected) continue;
                        connected = now;
                        if (now) Inserted?.Invoke(); else Removed?.Invoke();
                    }
                }) { IsBackground = true };
                _monitor = monitor;
                monitor.Start();
            }
        }

        /// <summary>
        /// This stub only sets the flag and cannot fail, while HidLibrary opens a handle to the
        /// device.
        /// </summary>
        public void OpenDevice() => IsOpen = true;

        public void CloseDevice() => IsOpen = false;

        public void Dispose()
        {
            MonitorDeviceEvents = false;
            CloseDevice();
        }

        public HidReport CreateReport() => new HidReport();

        /// <summary>
        /// This stub ignores the timeout and always returns true after appending a line to the
        /// output file, while HidLibrary writes to the device and returns false when the write
        /// fails.
        /// </summary>
        public bool WriteReport(HidReport report, int timeout)
        {
            HidDevices.Write(DevicePath, report);
            return true;
        }

        public void ReadReport(ReadReportCallback callback) => ReadReport(callback, Timeout.Infinite);

        /// <summary>Returns at once; the callback gets the next input line on a worker thread, or an empty report after the timeout. Closing the device ends the wait.</summary>
        public void ReadReport(ReadReportCallback callback, int timeout)
        {
            new Thread(() =>
            {
                var until = DateTime.Now.AddMilliseconds(timeout);
                while (IsOpen)
                {
                    var report = HidDevices.TakeInput(DevicePath);
                    if (report == null && timeout != Timeout.Infinite && DateTime.Now >= until) report = new HidReport();
                    if (report != null)
                    {
                        callback(report);
                        return;
                    }
                    Thread.Sleep(10);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
