using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The info block after a font pack's header, in host order: font ID (32 bits), font height
    /// and block character width (16 bits each), the sizes of the unicode-to-glyph table and of
    /// the glyph data, the language-font ID and the device ID (32 bits each).
    /// </summary>
    [Serializable]
    public class fp_font_pack_info_t
    {
        public uint font_id;
        public ushort font_height;
        public ushort blk_char_width;
        public uint unicode_to_glyph_data_size;
        public uint glyph_data_size;
        public uint lang_font_id;
        public uint device_id;

        /// <summary>
        /// Reads the block at address in raw.
        /// </summary>
        public void GetDatafromRaw(byte[] raw, uint address)
        {
            int at = (int)address;
            font_id = BitConverter.ToUInt32(raw, at);
            font_height = BitConverter.ToUInt16(raw, at + 4);
            blk_char_width = BitConverter.ToUInt16(raw, at + 6);
            unicode_to_glyph_data_size = BitConverter.ToUInt32(raw, at + 8);
            glyph_data_size = BitConverter.ToUInt32(raw, at + 12);
            lang_font_id = BitConverter.ToUInt32(raw, at + 16);
            device_id = BitConverter.ToUInt32(raw, at + 20);
        }
    }
}
