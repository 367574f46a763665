/*
 * Joins two byte arrays into a new array and leaves both inputs unchanged.
 */
namespace CyneMexTool
{
    public static class USBBytes
    {
        /// <summary>
        /// 拼接：先 a 后 b
        /// </summary>
        public static byte[] addBytes(byte[] a, byte[] b)
        {
            // A null argument throws when its Length is read.
            var result = new byte[a.Length + b.Length];
            a.CopyTo(result, 0);
            b.CopyTo(result, a.Length);
            return result;
        }
    }
}
