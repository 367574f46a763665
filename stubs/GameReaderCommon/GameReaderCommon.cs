// Stand-in for the GameReaderCommon SDK (SimHub-style game reader pieces): only the members this library calls.
using System;
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    public static class PacketUtilities
    {
        /// <summary>Marshals the bytes into a T; a shorter input is zero-padded to the struct's size.</summary>
        public static T ConvertToPacket<T>(byte[] bytes)
        {
            var buffer = new byte[Math.Max(bytes.Length, Marshal.SizeOf(typeof(T)))];
            Array.Copy(bytes, buffer, bytes.Length);
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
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

    /// <summary>Marks a member that is not published as a property.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoNotExposeAttribute : Attribute
    {
    }

    /// <summary>Publishes a member under another name; nothing reads it.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExposeNameAttribute : Attribute
    {
        public ExposeNameAttribute(string name)
        {
        }
    }

    /// <summary>Forwards received datagrams to other programs; nothing is forwarded unless targets are set.</summary>
    public class UDPFordarder
    {
    }
}
