using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// CRC-32 (IEEE 802.3: reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF), the checksum of .cmp files and of their compressed fragments.
    /// </summary>
    public static class CheckSumCrc32
    {
        private static readonly uint[] Table = CreateTable();

        /// <summary>
        /// Returns the CRC-32 of all bytes of data
        /// </summary>
        public static uint GetCrc32CheckSum(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }
                table[i] = value;
            }
            return table;
        }
    }
}
