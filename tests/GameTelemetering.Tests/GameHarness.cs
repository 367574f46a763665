using CyneMex.Models.ChannelData;
using CyneMexTool;
using GameTelemetering.DeviceHelpers;
using GameTelemetering.ShareMedelInterface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace GameTelemetering.Tests
{
    /// <summary>
    /// An old-protocol pedal whose channels 1 to 4 play lock, WheelSlip, ABS and TC, and the dashboard records a reader publishes.
    /// </summary>
    public class GameHarness : IDisposable
    {
        private static readonly Dictionary<string, string> CueNames = new Dictionary<string, string>
        {
            ["led1"] = "lock", ["ledz"] = "WheelSlip", ["ledy"] = "ABS", ["ledx"] = "TC",
        };

        protected readonly HidFolder hid = new HidFolder("3514 0003 pedal");
        protected readonly USBConnectHelper helper;
        protected readonly List<PluginDateModel> dashboard = new List<PluginDateModel>();

        public GameHarness()
        {
            ShareMedelData.SharedMedel = default;
            helper = PedalTests.NewPedal();
            AllChannel.SetChannelDdata(1, 4);
            AllChannel.SetChannelDdata(2, 3);
            AllChannel.SetChannelDdata(3, 2);
            AllChannel.SetChannelDdata(4, 1);
            MSGActionDel.RegionMSG += Record;
        }

        private void Record(PluginDateModel model)
        {
            var copy = JsonConvert.DeserializeObject<PluginDateModel>(JsonConvert.SerializeObject(model));
            lock (dashboard) dashboard.Add(copy);
        }

        /// <summary>The cues the pedal got so far, as "lock on", "ABS off", ...</summary>
        protected string[] Cues() => hid.Output().Select(l => l.Substring(l.Length - 8))
            .Select(c => CueNames[c.Substring(0, 4)] + (c.EndsWith("open") ? " on" : " off")).ToArray();

        protected void WaitCues(params string[] cues)
        {
            var until = DateTime.Now.AddSeconds(5);
            while (!Cues().SequenceEqual(cues) && DateTime.Now < until) System.Threading.Thread.Sleep(20);
            Assert.Equal(cues, Cues());
        }

        protected PluginDateModel WaitDashboard(Func<PluginDateModel, bool> condition)
        {
            PluginDateModel found = null;
            HidFolder.WaitFor(() => { lock (dashboard) return (found = dashboard.LastOrDefault(condition)) != null; });
            return found;
        }

        protected static void Send(int port, byte[] datagram)
        {
            using (var client = new UdpClient())
            {
                client.Send(datagram, datagram.Length, "127.0.0.1", port);
            }
        }

        /// <summary>A datagram of little-endian floats, zero but where given as (index, value).</summary>
        protected static byte[] Floats(int count, params (int index, float value)[] values)
        {
            var floats = new float[count];
            foreach (var (index, value) in values) floats[index] = value;
            return floats.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>A stand-in for the game's process: a copy of the system's sleep program under the game's name.</summary>
        protected static Process StartGame(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            if (!File.Exists(path)) File.Copy("/bin/sleep", path);
            return Process.Start(new ProcessStartInfo(path, "600") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        }

        /// <summary>A block of the given size, zero but where given as (byte offset, int or float value).</summary>
        protected static byte[] Block(int size, params (int offset, object value)[] values)
        {
            var bytes = new byte[size];
            foreach (var (offset, value) in values) (value is int i ? BitConverter.GetBytes(i) : BitConverter.GetBytes((float)value)).CopyTo(bytes, offset);
            return bytes;
        }

        /// <summary>Publishes the game's shared memory under its name, as the game does.</summary>
        protected static MemoryMappedFile Map<T>(string name, T data)
        {
            var map = MemoryMappedFile.CreateNew(name, Bytes(data).Length);
            Write(map, data);
            return map;
        }

        protected static void Write<T>(MemoryMappedFile map, T data)
        {
            var bytes = Bytes(data);
            using (var stream = map.CreateViewStream()) stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The bytes given, or the struct's bytes as marshalled.</summary>
        private static byte[] Bytes<T>(T data)
        {
            if (data is byte[] given) return given;
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(data, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }

        public virtual void Dispose()
        {
            MSGActionDel.RegionMSG -= Record;
            helper.CloseUSB();
            AllChannel.channel1 = AllChannel.channel2 = AllChannel.channel3 = AllChannel.channel4 = AllChannel.channel5 = new ChannelData();
        }
    }
}
