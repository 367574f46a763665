using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace GameTelemetering.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time because they share static state, UDP ports and
    /// the HIDLIBRARY_DIR variable.
    /// </summary>
    [CollectionDefinition("Shared state", DisableParallelization = true)]
    public class SharedStateCollection { }

    /// <summary>A fresh HidLibrary stand-in folder, named by HIDLIBRARY_DIR while the test runs.</summary>
    public class HidFolder
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "hid-" + Guid.NewGuid().ToString("N"));

        public HidFolder(params string[] devices)
        {
            Directory.CreateDirectory(Dir);
            Devices(devices);
            // The variable is set last, so the folder and the devices file already exist when it
            // names them.
            Environment.SetEnvironmentVariable("HIDLIBRARY_DIR", Dir);
        }

        public void Devices(params string[] devices) => File.WriteAllLines(Path.Combine(Dir, "devices"), devices);

        public void Input(string path, string hex)
        {
            // Appends with FileShare.ReadWrite so it can write while another party holds the file
            // open.
            using (var writer = new StreamWriter(new FileStream(Path.Combine(Dir, "input"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                writer.Write(path + "\t" + hex + "\n");
            }
        }

        /// <summary>Each output line as "PATH REPORTID TEXT", the data decoded as ASCII.</summary>
        public string[] Output()
        {
            var file = Path.Combine(Dir, "output");
            if (!File.Exists(file)) return new string[0];
            string text;
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) text = reader.ReadToEnd();
            // Each line is PATH, REPORTID and hex data separated by tabs; the hex is decoded two
            // digits per byte into ASCII.
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('\t')).Select(p =>
                p[0] + " " + p[1] + " " + Encoding.ASCII.GetString(Enumerable.Range(0, p[2].Length / 2).Select(i => Convert.ToByte(p[2].Substring(i * 2, 2), 16)).ToArray())).ToArray();
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            // Polls every 20 ms, checking the condition before the deadline, so a condition that
            // turns true on the last poll still passes.
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
