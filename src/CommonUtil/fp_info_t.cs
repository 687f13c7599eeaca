using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The flash pack part of a release ID: the start and end address of the flash pack area
    /// (32-bit words in host order; ReleaseID swaps them for a big-endian radio), a count byte and
    /// that many fp_version_t entries of the packs the firmware accepts.
    /// </summary>
    public class fp_info_t
    {
        public uint pFPStartAdd;
        public uint pFPEndAdd;
        public fp_version_t[] fp_packs = new fp_version_t[0];

        /// <summary>
        /// Reads the block at address in raw.
        /// </summary>
        public void GetDatafromRaw(byte[] raw, uint address)
        {
            pFPStartAdd = BitConverter.ToUInt32(raw, (int)address);
            pFPEndAdd = BitConverter.ToUInt32(raw, (int)address + 4);
            int count = raw[address + 8];
            fp_packs = new fp_version_t[count];
            for (int i = 0; i < count; i++)
            {
                fp_packs[i] = new fp_version_t();
                fp_packs[i].GetDatafromRaw(raw, (uint)(address + 9 + i * fp_version_t.ENTRY_SIZE));
            }
        }
    }
}
