/*
 * Tests USBConnectHelper against pedal devices declared through HidFolder: which pedal type and
 * protocol it detects from the device names, how input reports reach the subscribers, the removal
 * and insertion events, and the text it writes for each cue. The tests share static state: the
 * helper singleton, AllChannel, SystemParameter, CurrentConnectDevice and EventCenter. For this
 * reason the class is in the "Shared state" collection, which xUnit runs serially, and Dispose
 * resets the helper and channels after each test. The old protocol uses a single "pedal" device
 * and writes led commands. The new protocol reads "&col01" through PedalHidReport and uses
 * "&col02" for PedalHidReportReadWrite and for every write, sending $-prefixed commands.
 */
using CyneMex.Models.ChannelData;
using CyneMexTool;
using CyneMexTool.Model;
using GameTelemetering.DeviceHelpers;
using HidLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace GameTelemetering.Tests
{
    [Collection("Shared state")]
    public class PedalTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can close whichever helper the test opened.
        /// </summary>
        private USBConnectHelper helper;
        /// <summary>
        /// Callbacks arrive on the helper's read and watchdog threads, so every access to this list
        /// locks it.
        /// </summary>
        private readonly List<string> seen = new List<string>();

        /// <summary>A pedal helper as the program gets it (GetUSB, Init), made afresh for each test.</summary>
        public static USBConnectHelper NewPedal()
        {
            // Clearing the private static _helper makes GetUSB create a new instance, rather than
            // returning the one an earlier test left open.
            typeof(USBConnectHelper).GetField("_helper", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var pedal = USBConnectHelper.GetUSB();
            pedal.Init();
            return pedal;
        }

        private void See(string what)
        {
            lock (seen) seen.Add(what);
        }

        /// <summary>
        /// Blocks until the callbacks have recorded at least count entries.
        /// </summary>
        private void WaitSeen(int count) => HidFolder.WaitFor(() => { lock (seen) return seen.Count >= count; });

        /// <summary>
        /// Formats a report as its id, a colon, then the data bytes; for example, input "0107"
        /// becomes "1:07", with the first byte taken as the report id.
        /// </summary>
        private static string Hex(HidReport report) => report.ReportId + ":" + BitConverter.ToString(report.Data);

        public void Dispose()
        {
            helper?.CloseUSB();
            // The chained assignment gives all five channels one shared new ChannelData, undoing
            // the SetChannelDdata calls a test made.
            AllChannel.channel1 = AllChannel.channel2 = AllChannel.channel3 = AllChannel.channel4 = AllChannel.channel5 = new ChannelData();
        }

        [Fact]
        public void OldProtocolPedalIsReadWatchedAndRebuilt()
        {
            // A single old-protocol device: the asserts below show that 0005 is detected as
            // CPPLite with the display name CPP.
            var hid = new HidFolder("3514 0005 pedal");
            helper = NewPedal();
            Assert.Equal("CPPLite", CurrentConnectDevice.PadeType);
            Assert.Equal("CPP", CurrentConnectDevice.PadeTypeName);
            Assert.False(SystemParameter.IsNewAgreement);
            // a subscriber that throws does not end the read loop
            helper.PedalHidReportReadWrite = r => { See(Hex(r)); throw new InvalidOperationException(); };
            helper.Removed += () => See("removed");
            helper.Inserted += () => See("inserted");

            // Wait after each step so that the report, the removal (Devices with no names) and the
            // reinsertion are recorded in that order.
            hid.Input("pedal", "0107");
            WaitSeen(1);
            hid.Devices();
            WaitSeen(2);
            hid.Devices("3514 0005 pedal");
            WaitSeen(3);
            // The report still arrives once, even though the subscriber threw, and the removal and
            // insertion events follow it.
            Assert.Equal(new[] { "1:07", "removed", "inserted" }, seen);

            helper.CloseUSB();
            Assert.False(helper.IsOpen);
            // ReBuild followed by Init reopens the device, and the same subscriber goes on
            // receiving reports.
            helper.ReBuild();
            helper.Init();
            hid.Input("pedal", "0108");
            hid.Input("pedal", "0109");
            WaitSeen(5);
            Assert.Equal(new[] { "1:08", "1:09" }, seen.Skip(3));
        }

        [Fact]
        public void NewProtocolPedalReadsCol01AndWritesCol02InEitherOrder()
        {
            // col02 is listed before col01 to show that the read and write collections are matched
            // by name and not by order.
            var hid = new HidFolder("3514 0009 pedal&col02", "3514 0009 pedal&col01");
            helper = NewPedal();
            Assert.Equal("CPP-Pro", CurrentConnectDevice.PadeType);
            Assert.Equal("CPP-Pro", CurrentConnectDevice.PadeTypeName);
            Assert.True(SystemParameter.IsNewAgreement);
            Assert.True(helper.IsOpen && helper.ReadOnlyIsOpen);
            helper.PedalHidReport = r => See("read " + Hex(r));
            helper.PedalHidReportReadWrite = r => See("write " + Hex(r));
            helper.RemovedRead += () => See("removed read");
            helper.Removed += () => See("removed write");

            // A report on col01 reaches only PedalHidReport, and a report on col02 reaches only
            // PedalHidReportReadWrite.
            hid.Input("pedal&col01", "0301");
            WaitSeen(1);
            hid.Input("pedal&col02", "0402");
            WaitSeen(2);
            hid.Devices();
            // Removing both collections raises RemovedRead and Removed on separate paths, so their
            // order is not fixed and each is only checked for presence.
            WaitSeen(4);
            Assert.Equal(new[] { "read 3:01", "write 4:02" }, seen.Take(2));
            Assert.Contains("removed read", seen);
            Assert.Contains("removed write", seen);

            helper.SendMessage("hello");
            // Output lines read "device reportId text": the write went to col02 with report id 2.
            Assert.Equal(new[] { "pedal&col02 2 hello" }, hid.Output());
        }

        [Fact]
        public void OldProtocolCuesSwitchTheirChannelsOnlyWhenTheFlagChanges()
        {
            var hid = new HidFolder("3514 0003 pedal");
            helper = NewPedal();
            Assert.Equal("CPP", CurrentConnectDevice.PadeType);
            // Channels 1, 2, 3 and 5 are given the values 1 to 4, which the outputs show belong to
            // TC, ABS, WheelSlip and lock, so each cue drives its own channel.
            AllChannel.SetChannelDdata(1, 1);
            AllChannel.SetChannelDdata(2, 2);
            AllChannel.SetChannelDdata(3, 3);
            AllChannel.SetChannelDdata(5, 4);
            var events = new List<string>();
            Action<CMDModel> listener = m => events.Add(m.DataType + " " + m.flag + " " + m.CmdData);
            // EventCenter is static, so the listener is removed in finally to keep it from seeing
            // other tests' cues.
            EventCenter.AddListener(EventMSGType.SetACCAndTV, listener);
            try
            {
                helper.SendDataByType("TC", true);
                // A repeated TC on is dropped: neither a second led line nor a second event
                // appears.
                helper.SendDataByType("TC", true);
                helper.SendDataByType("ABS", true);
                helper.SendDataByType("WheelSlip", true);
                helper.SendDataByType("lock", true);
                // Turning a cue off sends the "clos" form of its channel's command and an event
                // whose CmdData is 0.
                helper.SendDataByType("TC", false);
            }
            finally
            {
                EventCenter.RemoveListener(EventMSGType.SetACCAndTV, listener);
            }
            Assert.Equal(new[] { "pedal 1 led1open", "pedal 1 ledzopen", "pedal 1 ledyopen", "pedal 1 led5open", "pedal 1 led1clos" }, hid.Output());
            Assert.Equal(new[] { "TC True 1", "ABS True 1", "WheelSlip True 1", "lock True 1", "TC False 0" }, events);
        }

        [Fact]
        public void NewProtocolCuesSendPwmValuesAndAbsSwitch()
        {
            var hid = new HidFolder("3514 0009 pedal&col01", "3514 0009 pedal&col02");
            helper = NewPedal();
            // Channels 1 and 4 both carry TC and channel 2 carries ABS, so TC on writes one PWM
            // line for each of channel 1 and channel 4.
            SystemParameter.PWMValue = 2.7;
            SystemParameter.PWMValue2 = SystemParameter.PWMValue4 = 3;
            AllChannel.SetChannelDdata(1, 1);
            AllChannel.SetChannelDdata(4, 1);
            AllChannel.SetChannelDdata(2, 2);

            helper.SendDataByType("TC", true);
            helper.SendDataByType("ABS", true);
            helper.SendDataByType("ABS", false);
            // ABS writes its PWM line and then $abson; ABS off writes a PWM line for channel 2
            // ending in zeros and then $absoff.
            Assert.Equal(new[] { "$ctrPWM100C8", "$ctrPWM4012C", "$ctrPWM2012C", "$abson", "$ctrPWM20000", "$absoff" },
                hid.Output().Select(l => l.Replace("pedal&col02 2 ", "")));
        }

        [Fact]
        public void CppLiteOnTheNewProtocolDrivesChannelsOneToThreeOnly()
        {
            // A new-protocol CPPLite: lock is assigned to channels 3, 4 and 5, yet only channel 3
            // gets a line.
            var hid = new HidFolder("3514 0005 pedal&col01", "3514 0005 pedal&col02");
            helper = NewPedal();
            Assert.Equal("CPPLite", CurrentConnectDevice.PadeTypeName);
            SystemParameter.PWMValue3 = 1;
            AllChannel.SetChannelDdata(3, 4);
            AllChannel.SetChannelDdata(4, 4);
            AllChannel.SetChannelDdata(5, 4);

            helper.SendDataByType("lock", true);
            Assert.Equal(new[] { "pedal&col02 2 $ctrPWM30064" }, hid.Output());
        }

        [Theory]
        [InlineData("3514 0003 pedal", "pedal 1 led1clos|pedal 1 ledzclos")]
        [InlineData("3514 0009 pedal&col01|3514 0009 pedal&col02", "pedal&col02 2 $ctrPWM10000|pedal&col02 2 $absoff|pedal&col02 2 $ctrPWM20000|pedal&col02 2 $absoff")]
        public void WatchdogStopsVibrationAboutTwoSecondsAfterTheLastChange(string devices, string stop)
        {
            var hid = new HidFolder(devices.Split('|'));
            helper = NewPedal();
            // Channels 1 and 2 both carry TC, so the stop sequence has to cover both channels.
            SystemParameter.PWMValue = SystemParameter.PWMValue2 = 1;
            AllChannel.SetChannelDdata(1, 1);
            AllChannel.SetChannelDdata(2, 1);
            var events = new List<string>();
            // The watchdog raises its TC False from its own thread, so the list is locked.
            Action<CMDModel> listener = m => { lock (events) events.Add(m.DataType + " " + m.flag); };
            EventCenter.AddListener(EventMSGType.SetACCAndTV, listener);
            try
            {
                helper.SendDataByType("TC", true);
                var sent = hid.Output().Length;
                Thread.Sleep(1500);
                // No extra output for 1.5 s after the change, which shows the stop is not sent
                // early.
                Assert.Equal(sent, hid.Output().Length);
                // Waits up to 3 s more for the expected stop lines and the TC False event.
                HidFolder.WaitFor(() => hid.Output().Length >= sent + stop.Split('|').Length && events.Count == 2, 3000);
                Assert.Equal(stop.Split('|'), hid.Output().Skip(sent));
                Assert.Equal(new[] { "TC True", "TC False" }, events);
            }
            finally
            {
                EventCenter.RemoveListener(EventMSGType.SetACCAndTV, listener);
            }
        }

        [Fact]
        public void CloseUsbEndsTheWatchdogAndReBuildStartsItAgain()
        {
            // No HidFolder reference is kept, because this test only checks events, not output.
            new HidFolder("3514 0003 pedal");
            helper = NewPedal();
            AllChannel.SetChannelDdata(1, 1);
            Action<CMDModel> listener = m => See(m.DataType + " " + m.flag);
            EventCenter.AddListener(EventMSGType.SetACCAndTV, listener);
            try
            {
                helper.SendDataByType("TC", true);
                helper.CloseUSB();
                // 3.5 s is well past the roughly two-second stop, so the missing TC False shows
                // that the watchdog ended with CloseUSB.
                Thread.Sleep(3500);
                Assert.Equal(new[] { "TC True" }, seen);
                helper.ReBuild();
                helper.Init();
                WaitSeen(2);
                // After reopening, the restarted watchdog still sees the cue that was left on and
                // switches it off.
                Assert.Equal(new[] { "TC True", "TC False" }, seen);
            }
            finally
            {
                EventCenter.RemoveListener(EventMSGType.SetACCAndTV, listener);
            }
        }

        [Fact]
        public void RawReadsWritesAndTheLifecycleCalls()
        {
            var hid = new HidFolder("3514 0009 pedal&col01", "3514 0009 pedal&col02");
            helper = NewPedal();
            // stop the read loops that Init started, so that the calls below get the reports
            helper.PedalHidReport = r => See("loop");
            helper.PedalHidReportReadWrite = r => See("loop");
            // Each loop still passes on the report fed to it next, giving two "loop" entries that
            // seen.Skip(2) drops later.
            helper.bl_Fist = helper.bl_Two = true;
            hid.Input("pedal&col01", "0100");
            hid.Input("pedal&col02", "0100");
            WaitSeen(2);

            // Each direct read is started before its input is fed: GetMessage and ReadReport read
            // col02, and NewReadReport reads col01.
            helper.GetMessage(r => See("GetMessage " + Hex(r)));
            hid.Input("pedal&col02", "0211");
            WaitSeen(3);
            helper.ReadReport(r => See("ReadReport " + Hex(r)));
            hid.Input("pedal&col02", "0222");
            WaitSeen(4);
            helper.NewReadReport(r => See("NewReadReport " + Hex(r)));
            hid.Input("pedal&col01", "0233");
            WaitSeen(5);
            // No input is fed here, and the call still returns a report with id 0 and no data.
            helper.NewGetMessage(r => See("NewGetMessage " + Hex(r)));
            WaitSeen(6);
            Assert.Equal(new[] { "GetMessage 2:11", "ReadReport 2:22", "NewReadReport 2:33", "NewGetMessage 0:" }, seen.Skip(2));

            helper.SendMessage("go", true);
            helper.SendMessage(new byte[] { 0x41 });
            // The true flag makes SendMessage write "clear" with report id 1 before the text, and
            // the byte overload writes 0x41, which shows as "A".
            Assert.Equal(new[] { "pedal&col02 1 clear", "pedal&col02 2 go", "pedal&col02 2 A" }, hid.Output());

            helper.CloseUSB();
            // CloseUSB clears every open, connected and found flag.
            Assert.False(helper.IsOpen || helper.ReadOnlyIsOpen || helper.ReadOnlyIsConnected || helper.GetUsb);
            helper.ReBuild();
            helper.Init();
            // A second Init on an open helper leaves it open.
            helper.Init();
            Assert.True(helper.IsOpen && helper.ReadOnlyIsOpen && helper.GetUsb);
            helper.SetGetUsbBool(false);
            Assert.False(helper.GetUsb);

            // CloseUSB disposes the read tasks, which throws while one of them is still starting
            HidFolder.WaitFor(() => helper.threadFist.IsCompleted && helper.threadTwo.IsCompleted);
            helper.CloseUSB();
            // After CloseFind, ReBuild leaves GetUsb false for at least the 500 ms waited.
            helper.CloseFind();
            helper.ReBuild();
            Thread.Sleep(500);
            Assert.False(helper.GetUsb);
        }
    }
}
