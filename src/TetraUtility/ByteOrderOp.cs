/*
 * Byte-swap helpers that rebuild a value from BitConverter's host-order bytes, reading the most
 * significant byte first. On a little-endian host this reverses the bytes, so 0x11223344 becomes
 * 0x44332211; on a big-endian host the value is unchanged.
 */
using System;

namespace Pritatro.Common.Communication.TetraUtility
{
    public static class ByteOrderOp
    {
        public static void ReverseBytesRaw(ref uint value)
        {
            byte[] tmp = null;

            tmp = BitConverter.GetBytes(value);
            uint idx = 0;
            //按转换的字节序转换
            value = ((uint)tmp[idx] << 24) + ((uint)tmp[idx + 1] << 16) + ((uint)tmp[idx + 2] << 8) + (uint)tmp[idx + 3];
        }

        public static void ReverseBytesRaw(ref ushort value)
        {
            byte[] tmp = null;

            tmp = BitConverter.GetBytes(value);
            uint idx = 0;
            //按转换的字节序转换
            value = (ushort)((tmp[idx] << 8) + tmp[idx + 1]);
        }

    }
}
