/*
 * Finds a running game process whose name matches one of four executable names, and returns the
 * folder of its executable. Process searches are throttled to one every two seconds and cached
 * until the process exits. The folder is looked up through WMI Win32_Process once, then cached
 * until no process is found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;

namespace GameTelemetering.GameLogic.AC
{
    public class ACHelper
    {
		/// <summary>
		/// Names are tried in this order, and the first one found among running processes wins.
		/// </summary>
		static string[] acProcessNames = new[]
		{
			"acs", "acs_x86", "acs_pro", "acs_dmm"
		};

		public static string GetAsettoCorsaPath()
		{
			var p = GetGameProcess();

			if (p == null)
			{
				lastpath = null;
			}
			else if (lastpath==null)
			{
				lastpath = Path.GetDirectoryName(FindProcessPath(p.Id));
			}

			return lastpath;
		}

		// this helps to avoid pointless search for game process on each frame
		public static Process lastprocess;
		static DateTime lastCheck;

		public static Process GetGameProcess()
		{
			// lastCheck is updated even when nothing is found, so a missing game costs at most one
			// full process scan per 2000 ms.
			if (lastprocess == null && DateTime.UtcNow > lastCheck.AddMilliseconds(2000))
			{
				var processes = Process.GetProcesses();

				foreach (var n in acProcessNames)
				{
					lastprocess = GetProcess(processes, n);
					if (lastprocess != null)
					{
						// Exited only fires with this set, and clearing the cache there makes the
						// next call search again.
						lastprocess.EnableRaisingEvents = true;
						lastprocess.Exited += (sender, e) =>
						{
							lastprocess = null;
						};
						break;
					}
				}
				lastCheck = DateTime.UtcNow;
			}
			return lastprocess;
		}

		static Process GetProcess(IEnumerable<Process> processes, string name)
		{
			return processes.FirstOrDefault(i => i.ProcessName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
		}

		static string lastpath = null;

        static string FindProcessPath(int pid)
        {
			// string.Intern returns one shared instance, so every caller locks the same object.
			lock (string.Intern("path"))
			using (var searcher = new ManagementObjectSearcher(
			   "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
			using (var results = searcher.Get())
			{
				return Process.GetProcesses().Join(
					results.Cast<ManagementObject>(),
					p => p.Id,
					mo => (int)(uint)mo["ProcessId"],
					(p, mo) => new
					{
						Process = p,
						Path = (string)mo["ExecutablePath"],
						CommandLine = (string)mo["CommandLine"],
					})
					.Where(x => x.Process.Id == pid)
					.Select(x => x.Path ?? x.CommandLine)
					.FirstOrDefault();
			}
		}
    }
}
