/*
 * Polls HID devices on a background thread until one matches the vid and pid fields, then keeps it
 * in _hidDeviceMain and sets GetUsb.
 */
using HidLibrary;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GameTelemetering.DeviceHelpers
{
	/// <summary>
	/// 手刹设备查找：每 2000 ms 查找一次 vid/pid，找到后 _hidDeviceMain 为该设备。
	/// </summary>
	class USBShouSha
	{
		/// <summary>
		/// Set vid and pid before UsbConnect starts the thread, because each polling pass reads
		/// them.
		/// </summary>
		public int vid;
		public int pid;
		public bool GetUsb = false;
		public bool AddEvent = false;
		public List<string> path = new List<string>();
		public HidDevice _hidDeviceMain;

		public void UsbConnect(string deviceNames)
		{
			Thread thread = new Thread(FindUSB);
			thread.IsBackground = true;
			thread.Start();
		}

		public void FindUSB()
		{
			while (!GetUsb)
			{
				var devices = HidDevices.Enumerate().ToList();
				// Rebuilt on each pass with the paths of devices that match a fixed vendor/product
				// pair, independent of vid and pid.
				path = devices.Where(d => d.Attributes.VendorId == 1155 && d.Attributes.ProductId == 22352).Select(d => d.DevicePath).ToList();
				_hidDeviceMain = devices.FirstOrDefault(d => d.Attributes.VendorId == vid && d.Attributes.ProductId == pid);
				if (_hidDeviceMain != null)
				{
					GetUsb = true;
				}
				// The sleep also runs after a match, so FindUSB returns about two seconds after
				// GetUsb is set.
				Thread.Sleep(2000);
			}
		}
	}
}
