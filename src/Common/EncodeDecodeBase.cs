/*
 * Appends a 32-bit integer to a byte list as four bytes, low byte first, unless big-endian order
 * is asked for.
 */
using System.Collections.Generic;

namespace Common
{
    public static class EncodeDecodeBase
    {
        /// <summary>
        /// 把整数按4字节追加到报文
        /// </summary>
        /// <param name="list">报文</param>
        /// <param name="value">值</param>
        /// <param name="bBigEndian">true:高字节在前</param>
        public static void EncodeValue(List<byte> list, int value, bool bBigEndian)
        {
            // Example: 0x01020304 gives 04 03 02 01; reversed, it gives 01 02 03 04.
            byte[] bytes = new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
            if (bBigEndian)
                System.Array.Reverse(bytes);
            list.AddRange(bytes);
        }
    }
}
