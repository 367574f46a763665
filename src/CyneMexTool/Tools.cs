/*
 * Turns an integer into a four-digit uppercase hex field as ASCII bytes.
 */
using System.Text;

namespace CyneMexTool
{
    public static class Tools
    {
        /// <summary>
        /// 数值转成四位大写十六进制的ASCII字节，如 200 -> "00C8"
        /// </summary>
        public static byte[] StrIntToHexLengh(int value)
        {
            // Values above 0xFFFF give more digits, for example 65536 gives "10000"; -1 gives
            // "FFFFFFFF".
            return Encoding.ASCII.GetBytes(value.ToString("X4"));
        }
    }
}
