using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// One entry of the release ID's flash pack table: the type, product platform, release,
    /// revision and sub-revision of a pack the firmware accepts, one byte each.
    /// </summary>
    [Serializable]
    public class fp_version_t
    {
        public const int ENTRY_SIZE = 5;

        public byte pack_type;
        public byte fp_product_platform;
        public byte fp_release_num;
        public byte fp_revision_num;
        public byte fp_sub_revision_num;

        /// <summary>
        /// Reads the entry at address in raw.
        /// </summary>
        public void GetDatafromRaw(byte[] raw, uint address)
        {
            pack_type = raw[address];
            fp_product_platform = raw[address + 1];
            fp_release_num = raw[address + 2];
            fp_revision_num = raw[address + 3];
            fp_sub_revision_num = raw[address + 4];
        }
    }
}
