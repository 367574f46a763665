// Stand-in for the AC/ACC shared-memory reader library: polls one named map on a timer and reports each change.
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace AssettoCorsaSharedMemory
{
    internal class MapPoller<T> where T : struct
    {
        private readonly string name;
        private readonly Action<T> changed;
        private readonly System.Timers.Timer timer;
        private readonly object polling = new object();
        private MemoryMappedFile map;
        private byte[] last;

        public MapPoller(string name, double interval, Action<T> changed)
        {
            this.name = name;
            this.changed = changed;
            timer = new System.Timers.Timer(interval);
            timer.Elapsed += (sender, e) => Poll();
        }

        public double Interval
        {
            set => timer.Interval = value;
        }

        public void Start() => timer.Start();

        public void Stop()
        {
            timer.Stop();
            lock (polling)
            {
                map?.Dispose();
                map = null;
                last = null;
            }
        }

        /// <summary>Opens the map once the game has made it; reports the content when it differs from the last read.</summary>
        private void Poll()
        {
            if (!Monitor.TryEnter(polling)) return;
            try
            {
                if (map == null) map = MemoryMappedFile.OpenExisting(name);
                var bytes = new byte[Marshal.SizeOf(typeof(T))];
                using (var stream = map.CreateViewStream(0, bytes.Length)) stream.Read(bytes, 0, bytes.Length);
                // Content equal to the previous read raises no event in this stub. The published
                // reader differs: it raises its update events on every timer tick.
                if (last != null && bytes.SequenceEqual(last)) return;
                last = bytes;
                var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                T data;
                try
                {
                    data = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
                }
                finally
                {
                    handle.Free();
                }
                changed(data);
            }
            catch (FileNotFoundException)
            {
            }
            finally
            {
                Monitor.Exit(polling);
            }
        }
    }
}
