/*
 * Finds the running game process by name and resolves the folder of its executable, caching both
 * in static fields. GetGameProcess scans the process list at most once every two seconds while
 * nothing is cached, and clears the cache when the found process exits. GetAsettoCorsaPath then
 * asks WMI for that process's executable path once and reuses it until no process is found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using WoteverCommon.Extensions;

namespace GameTelemetering.GameLogic.ACC
{
    public class ACCHelper
    {
        /// <summary>
        /// Tried in this order and compared without regard to case; the first name with a running
        /// process wins.
        /// </summary>
        private static string[] acProcessNames = new string[] { "AC2", "AC2-Win64-Shipping" };

        private static string lastpath = null;

        public static Process lastprocess = null;
        /// <summary>
        /// Starting at MinValue lets the very first call scan at once.
        /// </summary>
        private static DateTime lastCheck = DateTime.MinValue;
        public static string GetAsettoCorsaPath()
        {
            var process = GetGameProcess();
            if (process == null)
            {
                // Clearing here makes a later process, such as a restarted game, get its path
                // resolved again.
                lastpath = null;
                return lastpath;
            }

            if (lastpath == null)
            {
                lastpath = Path.GetDirectoryName(FindProcessPath(process.Id));
            }
            return lastpath;
        }

        /// <summary>
        /// 获取游戏识别
        /// </summary>
        /// <returns></returns>
        public static Process GetGameProcess()
        {
            // With no cached process and a scan less than two seconds ago, null is returned
            // without reading the process list.
            if (lastprocess == null && DateTime.UtcNow > lastCheck.AddMilliseconds(2000))
            {
                Process[] processes = Process.GetProcesses();
                foreach (string name in acProcessNames)
                {
                    lastprocess = GetProcess(processes, name);
                    if (lastprocess != null)
                    {
                        lastprocess.EnableRaisingEvents = true;
                        // Resetting the cache on exit makes the next call scan again.
                        lastprocess.Exited += (object sender, EventArgs e) => { lastprocess = null; };
                        break;
                    }
                }
                lastCheck = DateTime.UtcNow;
            }

            return lastprocess;
        }

        /// <summary>
        /// 获取进程
        /// </summary>
        /// <param name="processes"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static Process GetProcess(IEnumerable<Process> processes, string name)
        {
            return processes.FirstOrDefault(i => i.ProcessName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// 获取进程文件地址
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private static string FindProcessPath(int pid)
        {
            lock (String.Intern("path"))
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // Joins live processes with WMI rows by id; the command line stands in when
                    // ExecutablePath is null, and null is returned if the id is not found.
                    foreach (var item in Process.GetProcesses().Join(collection.Cast<ManagementObject>(), p => p.Id, mo => (int)(uint)mo["ProcessId"], (p, mo) => new { Process = p, Path = (string)mo["ExecutablePath"], CommandLine = (string)mo["CommandLine"] }))
                    {
                        if (item.Process.Id == pid)
                        {
                            return item.Path ?? item.CommandLine;
                        }
                    }
                }
                return null;
            }
        }

    }
}
