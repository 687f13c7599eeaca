using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The 16-byte header at the start of every flash pack: the checksum and the pack size as
    /// 32-bit words, then one byte each for the pack type, product platform, release number,
    /// revision, sub-revision and header version, and two reserved bytes. The words are read in
    /// host order; FPBase.HeaderByteReverse swaps them for a big-endian pack.
    /// </summary>
    [Serializable]
    public class fp_header_t
    {
        public const int HEADER_SIZE = 16;

        public uint checksum;
        public uint pack_size;
        public uint pack_type;
        public uint pack_product_platform;
        public uint pack_release_number;
        public uint pack_revision_number;
        public uint pack_sub_revision_num;
        public uint header_version;

        public fp_header_t()
        {
        }

        public fp_header_t(fp_header_t other)
        {
            checksum = other.checksum;
            pack_size = other.pack_size;
            pack_type = other.pack_type;
            pack_product_platform = other.pack_product_platform;
            pack_release_number = other.pack_release_number;
            pack_revision_number = other.pack_revision_number;
            pack_sub_revision_num = other.pack_sub_revision_num;
            header_version = other.header_version;
        }

        /// <summary>
        /// Reads the header from the first 16 bytes of a pack.
        /// </summary>
        public void GetHeaderfromRawData(byte[] raw)
        {
            checksum = BitConverter.ToUInt32(raw, 0);
            pack_size = BitConverter.ToUInt32(raw, 4);
            pack_type = raw[8];
            pack_product_platform = raw[9];
            pack_release_number = raw[10];
            pack_revision_number = raw[11];
            pack_sub_revision_num = raw[12];
            header_version = raw[13];
        }

        /// <summary>
        /// Writes the header back into its 16-byte form, the words in host order.
        /// </summary>
        public byte[] GeneratellpHeaderData()
        {
            byte[] raw = new byte[HEADER_SIZE];
            Array.Copy(BitConverter.GetBytes(checksum), 0, raw, 0, 4);
            Array.Copy(BitConverter.GetBytes(pack_size), 0, raw, 4, 4);
            raw[8] = (byte)pack_type;
            raw[9] = (byte)pack_product_platform;
            raw[10] = (byte)pack_release_number;
            raw[11] = (byte)pack_revision_number;
            raw[12] = (byte)pack_sub_revision_num;
            raw[13] = (byte)header_version;
            return raw;
        }
    }
}
