/*
 * Reads and writes one fixed-size struct T in a named shared-memory map. Connect must run before
 * any get or put, and Disconnect releases the map and forgets the last accepted version.
 * GetMappedData copies the first Marshal.SizeOf(T) bytes and checks that the two leading 32-bit
 * counters match. Only then does it convert the bytes to T through a pinned handle, while the
 * unsynchronized read and PutMappedData skip that check. lastVersion and hasData carry state
 * between calls so unchanged data can be skipped.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace GameTelemetering.GameLogic.rF2
{
    /// <summary>
    /// 一个 rF2 共享内存缓冲区。缓冲区以 mVersionUpdateBegin / mVersionUpdateEnd 开头，游戏写入时先改 Begin 后改 End，
    /// 两者不等说明读到了写了一半的数据。整块读取；partial 为 true 表示游戏可能只更新前面一部分。
    /// </summary>
    public class MappedBuffer<T>
    {
        /// <summary>
        /// Bounds the torn-read retries; after ten mismatched reads the caller's value is left as
        /// it was.
        /// </summary>
        private const int MaxRetries = 10;

        private readonly string name;
        private readonly bool skipUnchanged;
        /// <summary>
        /// Number of bytes copied per read or write, taken from T's marshalled size.
        /// </summary>
        private readonly int size = Marshal.SizeOf(typeof(T));
        private MemoryMappedFile file;
        private uint lastVersion;
        private bool hasData;

        public MappedBuffer(string name, bool partial, bool skipUnchanged)
        {
            this.name = name;
            this.skipUnchanged = skipUnchanged;
        }

        public MappedBuffer(string name) : this(name, false, false)
        {
        }

        /// <summary>
        /// 打开共享内存，不存在时抛出异常
        /// </summary>
        public void Connect()
        {
            file = MemoryMappedFile.OpenExisting(name);
        }

        public void Disconnect()
        {
            file?.Dispose();
            file = null;
            hasData = false;
        }

        /// <summary>
        /// 读到 Begin 与 End 相等的完整数据才写入 mappedData；多次重试仍不完整时保留原值。
        /// skipUnchanged 时版本未变也保留原值。
        /// </summary>
        public void GetMappedData(ref T mappedData)
        {
            for (int i = 0; i < MaxRetries; i++)
            {
                var bytes = Read();
                uint begin = BitConverter.ToUInt32(bytes, 0);
                // Example: counters 41 and 42 mean a write in progress, so the read is retried,
                // while 42 and 42 passes.
                if (begin != BitConverter.ToUInt32(bytes, 4))
                {
                    continue;
                }
                // With skipUnchanged, a counter equal to the last accepted one leaves mappedData
                // alone. The first read after construction or Disconnect always converts, because
                // hasData is false.
                if (!(skipUnchanged && hasData && begin == lastVersion))
                {
                    mappedData = ToStruct(bytes);
                    lastVersion = begin;
                    hasData = true;
                }
                return;
            }
        }

        public void GetMappedDataUnsynchronized(ref T mappedData)
        {
            // No counter check, so this can return a half-written snapshot, and lastVersion is not
            // updated.
            mappedData = ToStruct(Read());
        }

        public void PutMappedData(ref T mappedData)
        {
            // T is marshalled into a pinned array and then copied to the start of the map without
            // touching the counters.
            var bytes = new byte[size];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(mappedData, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            using (var stream = file.CreateViewStream(0, size))
            {
                stream.Write(bytes, 0, size);
            }
        }

        private byte[] Read()
        {
            var bytes = new byte[size];
            using (var stream = file.CreateViewStream(0, size))
            {
                stream.Read(bytes, 0, size);
            }
            return bytes;
        }

        private static T ToStruct(byte[] bytes)
        {
            // Pinning keeps the array from moving while PtrToStructure reads from its address, and
            // the handle is freed even if conversion throws.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
