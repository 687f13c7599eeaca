using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The 24-byte info block after a local language pack's header: the sizes of the prompt data,
    /// decode table, prompt table and prompt string IDs table as 32-bit words in host order, the
    /// ID of the language the pack is based on, and seven reserved bytes.
    /// </summary>
    [Serializable]
    public class fp_lls_pack_info_t
    {
        public const int INFO_SIZE = 24;

        public uint size_prompt_data;
        public uint size_decode_table;
        public uint size_prompt_table;
        public uint size_prompt_string_ids_table;
        public byte pack_based_language;

        public fp_lls_pack_info_t()
        {
        }

        public fp_lls_pack_info_t(fp_lls_pack_info_t other)
        {
            size_prompt_data = other.size_prompt_data;
            size_decode_table = other.size_decode_table;
            size_prompt_table = other.size_prompt_table;
            size_prompt_string_ids_table = other.size_prompt_string_ids_table;
            pack_based_language = other.pack_based_language;
        }

        /// <summary>
        /// Reads the block at address in raw.
        /// </summary>
        public void GetDatafromRaw(byte[] raw, uint address)
        {
            int at = (int)address;
            size_prompt_data = BitConverter.ToUInt32(raw, at);
            size_decode_table = BitConverter.ToUInt32(raw, at + 4);
            size_prompt_table = BitConverter.ToUInt32(raw, at + 8);
            size_prompt_string_ids_table = BitConverter.ToUInt32(raw, at + 12);
            pack_based_language = raw[at + 16];
        }

        /// <summary>
        /// Writes the block back into its 24-byte form.
        /// </summary>
        public byte[] GenerateRawData()
        {
            byte[] raw = new byte[INFO_SIZE];
            Array.Copy(BitConverter.GetBytes(size_prompt_data), 0, raw, 0, 4);
            Array.Copy(BitConverter.GetBytes(size_decode_table), 0, raw, 4, 4);
            Array.Copy(BitConverter.GetBytes(size_prompt_table), 0, raw, 8, 4);
            Array.Copy(BitConverter.GetBytes(size_prompt_string_ids_table), 0, raw, 12, 4);
            raw[16] = pack_based_language;
            return raw;
        }
    }
}
