/*
 * Polls the HID device list on a background thread every two seconds until at least two devices
 * match vid[0] and any entry of pid, then sets GetUsb and leaves the loop. path, hidDevices and
 * GetUsb are public so that USBBimodalConnect can read the results and restart the poll.
 */
using CyneMexTool;
using HidLibrary;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CyneMex.Utils
{
    public class BimodalConnect
    {
        public int[] vid;
        public int[] pid;
        public bool AddEvent;

        public bool GetUsb;
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        public List<string> path = new List<string>();
        public List<HidDevice> hidDevices = new List<HidDevice>();

        public void UsbConnect()
        {
            new Thread(FindUSB) { IsBackground = true }.Start();
        }

        public void FindUSB()
        {
            while (!GetUsb)
            {
                // path is rebuilt on every pass from a fixed id pair.
                path.Clear();
                var devices = HidDevices.Enumerate().ToList();
                //获取了所有能枚举到的hid设备。再从列表里ge新建了方向盘的手持描述符路径：device_path  
                for (int i = 0; i < devices.Count; i++)
                {
                    if (devices[i].Attributes.VendorId == 1155 && devices[i].Attributes.ProductId == 22352)
                    {
                        path.Add(devices[i].DevicePath);
                    }
                }

                hidDevices.Clear();
                // vid must hold at least one entry before UsbConnect; only vid[0] counts, while
                // every pid entry is accepted.
                hidDevices = HidDevices.Enumerate(vid[0], pid).ToList(); //方向盘的deviceList只能能枚举到两个hid设备，一个是接收设备还有一个是发送设备

                if (hidDevices.Count > 1)
                {
                    GetUsb = true;
                }

                Thread.Sleep(2000);
            }
        }
    }
}
