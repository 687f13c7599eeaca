/*
 * Font flash pack built on FPBase. The base constructor reads the header, and InitData then
 * validates the pack and reads the font info block that follows it. Until InitData succeeds, the
 * font ID, language font ID, description and image name come from a default info block. For
 * big-endian packs, each info field goes through ByteOrderOp.ReverseBytesRaw after reading, as the
 * base does for the header.
 */
using System;
using Pritatro.Common.LogUtility;
using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class FPFontPack : FPBase
    {
        #region Members
        protected CommonUtil.fp_font_pack_info_t _fpInfo = new CommonUtil.fp_font_pack_info_t();
        protected string _fpDesc;
        #endregion

        public override uint CompareID
        {
            get
            {
                return _fpInfo.font_id;
            }
        }


        public override string Description
        {
            get
            {
                return _fpDesc;
            }
        }


        /// <summary>
        /// Font ID
        /// </summary>
        public uint FontID
        {
            get
            {
                return _fpInfo.font_id;
            }
        }

        /// <summary>
        /// Language Font ID
        /// </summary>
        public override uint LanguageFontID
        {
            get
            {
                return _fpInfo.lang_font_id;
            }
        }

        public FPFontPack(byte[] fpData, uint fpSize, ByteOrder order)
            : base(fpData, fpSize, order)
        {
        }

        #region FPBase members

        public override bool InitData()
        {
            // A null buffer or a declared size of zero cannot hold a pack.
            if (_data == null || _size == 0)
            {
                return false;
            }

            // The type is tested first, so the checksum is computed only for type 2 packs.
            if (!IsCorrectType() || !IsChecksumCorrect())
            {
                return false;
            }

            // The info block starts after the 16-byte header rounded up to 4 bytes; 0 + 16 is
            // already aligned, so the address is 16.
            uint fpinfoAddress = FPBase.GetByteAlignedAddress(0, sizeof(uint) * 4, FPBase.ALIGN_4);
            _fpInfo.GetDatafromRaw(_data, fpinfoAddress);

            if (_byteOrder == ByteOrder.BigEndian)
            {
                this.InfoByteReverse();
            }

            // e.g. font_id 17 gives "F17".
            string desc = String.Format("F{0:D}", _fpInfo.font_id);
            _fpDesc = desc;

            return true;
        }

        public override bool IsCorrectType()
        {
            if (_header.pack_type == 2)
            {
                return true;
            }
            return false;
        }

        public override string GetImageName()
        {
            return GetImageName(_header, _fpInfo);
        }

        public override bool IsConflict(FPBase pack)
        {
            if (pack == null)
            {
                // A missing pack is treated as a conflict.
                return true;
            }

            bool isConflict = false;

            // The cast runs only once the pack types match, so a pack of the same type must be an
            // FPFontPack or the cast throws InvalidCastException.
            if (this._header.pack_type == pack.PackType
                 && this._fpInfo.font_id == ((FPFontPack)pack)._fpInfo.font_id)
            {
                isConflict = true;
            }

            return isConflict;
        }

        #endregion

        public static void InfoByteReverse(CommonUtil.fp_font_pack_info_t infoHeader)
        {
            if (infoHeader == null)
            {
                return;
            }

            ByteOrderOp.ReverseBytesRaw(ref infoHeader.font_id);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.font_height);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.blk_char_width);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.unicode_to_glyph_data_size);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.glyph_data_size);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.lang_font_id);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.device_id);
        }

        public static string GetImageName(CommonUtil.fp_header_t header, CommonUtil.fp_font_pack_info_t fpInfo)
        {
            if (header == null || fpInfo == null)
            {
                return "";
            }

            // X2 sets a minimum of two hex digits. Platform 0x14, release 1, font 17, revision 2
            // and sub-revision 3 give "FF1401110203"; a value above 0xFF adds digits and shifts
            // the rest.
            return String.Format("FF{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}",
                header.pack_product_platform,
                header.pack_release_number,
                fpInfo.font_id,
                header.pack_revision_number,
                header.pack_sub_revision_num
                );
        }

        protected override bool InfoByteReverse()
        {
            InfoByteReverse(_fpInfo);
            return true;
        }
    }
}
