/*
 * Tests that drive the handbrake, stand and wheel USB helpers against the HidLibrary device files
 * that HidFolder sets up, then check which reports were written and that fed input lines reach the
 * read callbacks. The last test checks how AllChannel turns channel roles into a mode and a code.
 * GetUSB, CurrentConnectDevice and the AllChannel channels are static, so tests close devices and
 * reset channels before they end.
 */
using CyneMex.Models.ChannelData;
using CyneMex.Utils;
using CyneMexTool.Model;
using GameTelemetering.DeviceHelpers;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Xunit;

namespace GameTelemetering.Tests
{
    /// <summary>
    /// The collection is shared with AssettoCorsaTests so that no two tests change the static
    /// device and channel state at once.
    /// </summary>
    [Collection("Shared state")]
    public class DeviceTests
    {
        /// <summary>
        /// Read callbacks run on worker threads, so every access to seen takes its lock.
        /// </summary>
        private readonly List<string> seen = new List<string>();

        private void See(string what)
        {
            lock (seen) seen.Add(what);
        }

        private void WaitSeen(int count) => HidFolder.WaitFor(() => { lock (seen) return seen.Count >= count; });

        [Fact]
        public void HandbrakeConnectsSendsReadsClosesAndRebuilds()
        {
            // Device line format: hex vendor id, hex product id and device path, as
            // HidDevices.Enumerate splits it.
            var hid = new HidFolder("3544 0002 brake");
            var brake = USBShoushaConnect.GetUSB();
            brake.Init();
            // A second Init on an already open device must still leave it open and connected.
            brake.Init();
            Assert.True(brake.IsOpen && brake.IsConnected);

            brake.SendMessage("hb");
            brake.GetMessage(r => See("GetMessage " + BitConverter.ToString(r.Data)));
            // Input "0155" becomes report id 0x01 with data { 0x55 }, so the callback records
            // "55".
            hid.Input("brake", "0155");
            WaitSeen(1);
            brake.CloseUSB();
            // Closing also ends pending reads, because the HID read thread polls only while the
            // device is open.
            Assert.False(brake.IsOpen || brake.GetUsb);

            // After ReBuild and Init the same helper works again, and a read through ReadReport
            // gets the next input line.
            brake.ReBuild();
            brake.Init();
            brake.ReadReport(r => See("ReadReport " + BitConverter.ToString(r.Data)));
            hid.Input("brake", "0166");
            WaitSeen(2);
            Assert.Equal(new[] { "GetMessage 55", "ReadReport 66" }, seen);
            // Each output entry lists path, report id and text. Only "hb" was written, once.
            Assert.Equal(new[] { "brake 1 hb" }, hid.Output());
            brake.CloseUSB();
        }

        [Fact]
        public void StandConnectsSendsQueuedCommandsAndReads()
        {
            var hid = new HidFolder("3544 0006 stand");
            var stand = USBSupportConnectHelper.GetUSB();
            stand.Init();
            Assert.Equal("M-DVF", CurrentConnectDevice.EVAType);

            stand.SendMessage("up");
            // The helper drains Dic_CMD in the background (the test waits for Count to reach 0),
            // so adding takes the same lock.
            lock (stand.Dic_CMD)
            {
                stand.Dic_CMD.Add(new byte[] { 1 }, Encoding.ASCII.GetBytes("queued"));
            }
            HidFolder.WaitFor(() => hid.Output().Length == 2);
            Assert.Equal(new[] { "stand 1 up", "stand 1 queued" }, hid.Output());
            HidFolder.WaitFor(() => { lock (stand.Dic_CMD) return stand.Dic_CMD.Count == 0; });

            stand.GetMessage(r => See(BitConverter.ToString(r.Data)));
            hid.Input("stand", "0177");
            WaitSeen(1);
            Assert.Equal("77", seen[0]);
            // Spaces between byte pairs are skipped.
            Assert.Equal(new byte[] { 0x0A, 0x1B }, stand.HexStringToByteArray("0A 1B"));
            // A trailing odd digit is dropped.
            Assert.Equal(new byte[] { 0xAB }, stand.HexStringToByteArray("ABC"));

            // a quick reconnect writes each queued command once
            stand.CloseUSB();
            stand.ReBuild();
            stand.Init();
            lock (stand.Dic_CMD)
            {
                // The 40 keys hold equal contents but are separate arrays, and the test expects
                // all 40 to be written.
                for (var i = 0; i < 40; i++) stand.Dic_CMD.Add(new byte[] { 2 }, Encoding.ASCII.GetBytes("q" + i));
            }
            HidFolder.WaitFor(() => { lock (stand.Dic_CMD) return stand.Dic_CMD.Count == 0; });
            // The pause lets any extra write arrive before counting. The 2 earlier lines are "up"
            // and "queued".
            Thread.Sleep(300);
            Assert.Equal(40, hid.Output().Length - 2);
            stand.CloseUSB();
        }

        [Fact]
        public void WheelReadsCol01AndSendsCuesOnCol02()
        {
            // One wheel shows up as two collections with the same ids: col01 is read, col02 is
            // written.
            var hid = new HidFolder("3514 0007 wheel&col01", "3514 0007 wheel&col02");
            var wheel = USBBimodalConnect.GetUSB();
            wheel.Init();
            Assert.Equal("H.AO", CurrentConnectDevice.WheelType);
            Assert.True(wheel.IsOpenRead && wheel.IsOpenWriteRead);

            wheel.SendDataByType("ABS", true);
            wheel.SendDataByType("TC", true);
            wheel.SendDataByType("ABS", false);
            // ABS on and off write led1open and led1clos with report id 2 on col02; TC writes
            // nothing for this wheel.
            Assert.Equal(new[] { "wheel&col02 2 led1open", "wheel&col02 2 led1clos" }, hid.Output());

            wheel.GetMessageRead(r => See(BitConverter.ToString(r.Data)));
            // Input fed to col01 must reach the GetMessageRead callback.
            hid.Input("wheel&col01", "0188");
            WaitSeen(1);
            Assert.Equal("88", seen[0]);
            wheel.CloseUSB();
            Assert.False(wheel.GetUsb);
        }

        [Fact]
        public void ChannelRolesReadBackAsModeAndCode()
        {
            try
            {
                AllChannel.SetChannelDdata(1, 1);
                AllChannel.SetChannelDdata(2, 8);
                AllChannel.SetChannelDdata(3, 6);
                AllChannel.SetChannelDdata(4, 9);
                AllChannel.SetChannelDdata(6, 1);
                AllChannel.SetChannelDdata(5, 0);
                // Role 1 reads back as mode 2 code 1, role 8 as 2, 6; role 6 as 1, 1; role 9 as 1,
                // 3. Role 0 gives null.
                Assert.Equal(new[] { 2, 1 }, AllChannel.GetDetailsData(1));
                Assert.Equal(new[] { 2, 6 }, AllChannel.GetDetailsData(2));
                Assert.Equal(new[] { 1, 1 }, AllChannel.GetDetailsData(3));
                Assert.Equal(new[] { 1, 3 }, AllChannel.GetDetailsData(4));
                Assert.Null(AllChannel.GetDetailsData(5));
                Assert.Null(AllChannel.GetDetailsData(6));
                Assert.True(AllChannel.channel1.IsTc && !AllChannel.channel1.IsAbs);
            }
            finally
            {
                // The channels are static, so they are reset even after a failed assertion.
                AllChannel.channel1 = AllChannel.channel2 = AllChannel.channel3 = AllChannel.channel4 = AllChannel.channel5 = new ChannelData();
            }
        }
    }
}
