using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The info block after a language pack's header: the language ID byte (three bytes of
    /// padding follow), then the sizes of the prompt data, decode table and prompt table, the
    /// checksum and the language-font ID as 32-bit words in host order.
    /// </summary>
    [Serializable]
    public class fp_language_pack_info_t
    {
        public byte language_id;
        public uint size_prompt_data;
        public uint size_decode_table;
        public uint size_prompt_table;
        public uint checksum;
        public uint lang_font_id;

        /// <summary>
        /// Reads the block at address in raw.
        /// </summary>
        public void GetDatafromRaw(byte[] raw, uint address)
        {
            int at = (int)address;
            language_id = raw[at];
            size_prompt_data = BitConverter.ToUInt32(raw, at + 4);
            size_decode_table = BitConverter.ToUInt32(raw, at + 8);
            size_prompt_table = BitConverter.ToUInt32(raw, at + 12);
            checksum = BitConverter.ToUInt32(raw, at + 16);
            lang_font_id = BitConverter.ToUInt32(raw, at + 20);
        }
    }
}
