/*
 * Polls the HID device list every two seconds on a background thread until a device matches vid[0]
 * and any entry of pid, or CloseFind is set, keeping the matches in hidDevices.
 */
using HidLibrary;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GameTelemetering.DeviceHelpers
{
	class USBConnect
	{
		public int[] vid;
		public int[] pid;
		public bool GetUsb = false;
		public bool AddEvent = false;
		public bool CloseFind = false;
		private string deviceName;

		public void UsbConnect(string deviceNames)
		{
			deviceName = deviceNames;
			Thread thread = new Thread(FindUSB);
			thread.IsBackground = true;
			thread.Start();
		}

		public List<string> path = new List<string>();

		public List<HidDevice> hidDevices = new List<HidDevice>();

		public void FindUSB()
		{
			while (!GetUsb && !CloseFind)
			{
				path.Clear();
				var devices = HidDevices.Enumerate().ToList();
				for (int i = 0; i < devices.Count; i++)
				{
					if (devices[i].Attributes.VendorId == 1155 && devices[i].Attributes.ProductId == 22352)
					{
						path.Add(devices[i].DevicePath);
					}
				}
				hidDevices.Clear();
				// Only the first vid entry is used as vendor, so vid and pid must be assigned
				// before UsbConnect starts the thread.
				hidDevices = HidDevices.Enumerate(vid[0], pid).ToList();
				if (hidDevices.Count >= 1)
				{
					GetUsb = true;
				}
				Thread.Sleep(2000);
			}
		}
	}
}
