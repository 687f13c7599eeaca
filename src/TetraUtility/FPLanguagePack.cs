/*
 * Wraps a language pack image. InitData rejects empty data, any pack type other than TYPE_LPRI and
 * a failing checksum. It then reads the language info block from the offset
 * FPBase.GetByteAlignedAddress(0, 16, 4) gives, and for big-endian packs it byte-swaps the size,
 * checksum and font fields. CompareID, LanguageID, LanguageFontID, the image name and the "L<id>"
 * description all come from that info block, so they only hold parsed values after InitData
 * returns true. Two language packs conflict when they share both pack type and language ID.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// 语言包
    /// </summary>
    [Serializable]
    public class FPLanguagePack : FPBase
    {
        #region Private Member
        /// <summary>
        /// 语言包描述符
        /// </summary>
        protected string _lpDesc;
        /// <summary>
        /// 语言header信息
        /// </summary>
        protected fp_language_pack_info_t _lpInfo = new fp_language_pack_info_t();
        #endregion

        #region Public Propery
        /// <summary>
        /// 压缩ID
        /// </summary>
        public override uint CompareID
        {
            get
            {
                return _lpInfo.language_id;
            }
        }
        /// <summary>
        /// 描述符
        /// </summary>
        public override string Description
        {
            get
            {
                return _lpDesc;
            }
        }
        /// <summary>
        /// 语言ID
        /// </summary>
        public uint LanguageID
        {
            get
            {
                return _lpInfo.language_id;
            }
        }

        /// <summary>
        /// 字体ID
        /// </summary>
        public override uint LanguageFontID
        {
            get
            {
                return _lpInfo.lang_font_id;
            }
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="lpData">语言包数据</param>
        /// <param name="lpSize">语言包大小</param>
        /// <param name="order">字节序</param>
        public FPLanguagePack(byte[] lpData, uint lpSize, ByteOrder order)
            :base(lpData, lpSize, order)
        {
        }
        #endregion

        #region Override Method
        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <returns>true表示初始化数据成功</returns>
        public override bool InitData()
        {
            if (_data == null || _size == 0)
            {
                return false;
            }

            if (!IsCorrectType()
                ||
                !IsChecksumCorrect())
            {
                return false;
            }

            uint offset = FPBase.GetByteAlignedAddress(0, 16, 4);
            // The fields are filled in the pack's own byte order and stay that way until
            // InfoByteReverse runs below.
            _lpInfo.GetDatafromRaw(_data, offset);

            if (_byteOrder == ByteOrder.BigEndian)
            {
                InfoByteReverse();
            }

            // The language ID is written in decimal, so a language_id of 5 gives "L5".
            string desc = string.Format("L{0:D}", _lpInfo.language_id);
            _lpDesc = desc;

            return true;
        }
        /// <summary>
        /// 判断数据类型是否正确
        /// </summary>
        /// <returns>返回true表示正确</returns>
        public override bool IsCorrectType()
        {
            if (_header.pack_type == (byte)fp_pack_type_t.TYPE_LPRI
                )
            {
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// 得到image名称
        /// </summary>
        /// <returns>image名称</returns>
        public override string GetImageName()
        {
            return GetImageName(_header, _lpInfo);
        }

        /// <summary>
        /// A null pack counts as a conflict. The cast to FPLanguagePack is evaluated only after the
        /// pack types match, so packs of the same type but a different language can coexist.
        /// </summary>
        public override bool IsConflict(FPBase pack)
        {
            if (pack == null)
            {
                return true;
            }

            bool bRes = false;
            if (_header.pack_type == pack.PackType &&
                this._lpInfo.language_id == ((FPLanguagePack)pack)._lpInfo.language_id
                )
            {
                bRes = true;
            }

            return bRes;
        }
        #endregion

        /// <summary>
        /// Swaps the three section sizes, the checksum and the font ID, and leaves language_id as
        /// read. ReverseBytesRaw only changes anything on a little-endian host, which is where this
        /// turns big-endian fields into host order.
        /// </summary>
        public static void InfoByteReverse(fp_language_pack_info_t infoHeader)
        {
            if (infoHeader == null)
            {
                return;
            }

            ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_prompt_data);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_decode_table);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_prompt_table);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.checksum);
            ByteOrderOp.ReverseBytesRaw(ref infoHeader.lang_font_id);
        }

        /// <summary>
        /// Builds "FL" followed by platform, release, language ID, revision and sub-revision, each
        /// as at least two uppercase hex digits. For example, 0x20, 1, 3, 2, 0 gives
        /// "FL2001030200". A null argument gives an empty string.
        /// </summary>
        public static string GetImageName(fp_header_t header, fp_language_pack_info_t lpInfo)
        {
            if (header == null || lpInfo == null)
            {
                return "";
            }
            return string.Format("FL{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}",
                header.pack_product_platform, header.pack_release_number,
                lpInfo.language_id, header.pack_revision_number,
                header.pack_sub_revision_num);
        }

        #region Private/protected Method
        /// <summary>
        /// 字节顺序反转
        /// </summary>
        protected override bool InfoByteReverse()
        {
            InfoByteReverse(this._lpInfo);

            return true;
        }

        #endregion

    }
}
