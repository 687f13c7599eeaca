/*
 * Wraps a mandatory pack image of one of six pack types. InitData only rejects empty data, any
 * other pack type and a failing checksum. There is no info block to parse, so InfoByteReverse has
 * nothing to swap. The compare ID and font ID are fixed at 0, the description is a fixed list of
 * the six kinds, and two mandatory packs conflict whenever they share a pack type.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// 必须包
    /// </summary>
    [Serializable]
    public class FPMandatoryPack : FPBase
    {
        #region Protected member
        /// <summary>
        /// mandatory描述符
        /// </summary>
        protected const string _mandatoryPackName = "icon,config,picture,statusarea,palette,theme";
        #endregion

        #region Public Property
        /// <summary>
        /// 压缩ID
        /// </summary>
        public override uint CompareID
        {
            // Every mandatory pack has the same compare key, 0.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 描述符
        /// </summary>
        public override string Description
        {
            get
            {
               return _mandatoryPackName;
            }
        }
        /// <summary>
        /// 字体ID
        /// </summary>
        public override uint LanguageFontID
        {
            get
            {
                return 0;
            }
        }
        #endregion
        #region Construction and Destruction
        /// <summary>
        /// Mandatory包
        /// </summary>
        /// <param name="fpData">数据</param>
        /// <param name="fpSize">数据大小</param>
        /// <param name="order">字节序</param>
        public FPMandatoryPack(byte[] fpData, uint fpSize, ByteOrder order)
            : base(fpData, fpSize, order)
        {
        }
        #endregion
        /// <summary>
        /// 得到image名称
        /// </summary>
        /// <returns>image名称</returns>
        public override string GetImageName()
        {
            return GetImageName(_header);
        }

        /// <summary>
        /// Builds "FM" followed by platform, release, revision and sub-revision, each as at least
        /// two uppercase hex digits, with no language field. For example, 0x20, 1, 2, 0 gives
        /// "FM20010200". A null header gives an empty string.
        /// </summary>
        public static string GetImageName(fp_header_t header)
        {
            if (header == null)
            {
                return "";
            }
            return string.Format("FM{0:X2}{1:X2}{2:X2}{3:X2}",
                header.pack_product_platform, header.pack_release_number,
                header.pack_revision_number ,
                header.pack_sub_revision_num);
        }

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

            // No further parsing happens, so true only means the type and checksum checks passed.
            return true;
        }
        /// <summary>
        /// 判断数据类型是否正确
        /// </summary>
        /// <returns>返回true表示正确</returns>
        public override bool IsCorrectType()
        {
            // The accepted types are TINI, TPAL, TPIC, TSTA, TTHE and TICO; any other type byte,
            // including a language type, fails.
            if (_header.pack_type == (byte)fp_pack_type_t.TYPE_TINI
                ||
                _header.pack_type == (byte)fp_pack_type_t.TYPE_TPAL
                ||
                _header.pack_type == (byte)fp_pack_type_t.TYPE_TPIC
                ||
                _header.pack_type == (byte)fp_pack_type_t.TYPE_TSTA
                ||
                _header.pack_type == (byte)fp_pack_type_t.TYPE_TTHE
                ||
                _header.pack_type == (byte)fp_pack_type_t.TYPE_TICO
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Conflict depends only on pack type, so two packs of the same type conflict whatever
        /// their revisions. A null pack also counts as a conflict.
        /// </summary>
        public override bool IsConflict(FPBase pack)
        {
            if (pack == null)
            {
                return true;
            }

            bool bRes = false;
            if (_header.pack_type == pack.PackType)
            {
                bRes = true;
            }

            return bRes;
        }
        #endregion

        #region Protected Method
        /// <summary>
        /// 字节顺序反转
        /// </summary>
        protected override bool InfoByteReverse()
        {
            // Returns true without touching any field, since this pack has no info block of its
            // own.
            return true;
        }
        #endregion

    }
}
