using System;
using Pritatro.Common.LogUtility;
using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public abstract class FPBase
    {
        #region Constants for byte align
        /// <summary>
        /// 4 bytes align
        /// </summary>
        public const byte ALIGN_4 = 4;
        /// <summary>
        /// 2 bytes align
        /// </summary>
        public const byte ALIGN_2 = 2;
        /// <summary>
        /// 1 bytes align
        /// </summary>
        public const byte ALIGN_1 = 1;
        /// <summary>
        /// NGCH platform number
        /// </summary>
        public const byte NGCH_PLATFORM_NUMBER = 0x14;
        /// <summary>
        /// BOROMIR platform number
        /// </summary>
        public const byte BOROMIR_PLATFORM_NUMBER = 0x34;
        /// <summary>
        /// ALIGN_4 platform number
        /// </summary>
        public const byte ALIGN_4_PATFORM_NUMBER = 0x42;
        #endregion

        #region Members

        /// <summary>
        /// FP header
        /// </summary>
        protected Pritatro.Common.Communication.CommonUtil.fp_header_t _header = new Pritatro.Common.Communication.CommonUtil.fp_header_t();
        /// <summary>
        /// Flash pack data
        /// </summary>
        protected byte[] _data;
        /// <summary>
        /// Flash pack size, not including header
        /// </summary>
        protected UInt32 _size;
        /// <summary>
        /// The original byte order of binary data
        /// </summary>
        protected ByteOrder _byteOrder = ByteOrder.BigEndian;
        #endregion

        #region Interface

        public virtual byte[] Data
        {
            get
            {
                // When the stored data length differs from _size, the buffer is resized once:
                // copied and then truncated, or zero-padded, so later reads see exactly _size
                // bytes.
                if (_data.Length != _size)
                {
                    LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Debug("FP size and data not match! size:{0},data size:{1},description:{2}",_size, _data.Length,Description);

                    byte[] tmp = _data;

                    _data = new byte[_size];

                    //------The pack may be smaller than required,
                    //------so make the data array the required size
                    Array.Copy(tmp, 0, _data, 0, Math.Min(tmp.Length, _data.Length));
                }
                return _data;
            }
        }

        /// <summary>
        /// Original byte order of the image
        /// </summary>
        public ByteOrder ByteOrder
        {
            get
            {
                return _byteOrder;
            }
        }

        /// <summary>
        /// Pack header size
        /// </summary>
        public UInt32 HeaderSize
        {
            get
            {
                // The header is four 32-bit fields, 16 bytes.
                return (UInt32)(sizeof(UInt32) * 4);
            }
        }

        public UInt32 RevisionNumber
        {
            get
            {
                return _header.pack_revision_number;
            }
        }

        public UInt32 SubRevisionNumber
        {
            get
            {
                return _header.pack_sub_revision_num;
            }
        }

        public UInt32 ReleaseNumber
        {
            get
            {
                return _header.pack_release_number;
            }
        }

        public UInt32 HeaderVersion
        {
            get
            {
                return _header.header_version;
            }
        }

        /// <summary>
        /// Product platfrom
        /// </summary>
        public UInt32 ProductPlatform
        {
            get
            {
                return _header.pack_product_platform;
            }
        }

        /// <summary>
        /// Flash pack type
        /// </summary>
        public uint PackType
        {
            get
            {
                return _header.pack_type;
            }
        }

        /// <summary>
        /// Pack size
        /// </summary>
        public UInt32 PackSize
        {
            get
            {
                return _header.pack_size;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The class used to manager flash pack.
        /// </summary>
        /// <param name="fpData">Flash pack raw data</param>
        /// <param name="fpSize">Flash pack size without header</param>
        protected FPBase(byte[] fpData, uint fpSize, ByteOrder order)
        {
            _data = fpData;
            _size = fpSize;
            _byteOrder = order;
            // The header is parsed during construction, so derived classes can rely on _header
            // before InitData runs.
            this.HeaderByteReverse();
        }
        #endregion

        #region Interface

        /// <summary>
        /// Init the class FPBase, parse FP from raw data
        /// </summary>
        /// <returns></returns>
        public abstract bool InitData();

        /// <summary>
        /// Is Correct FP type
        /// </summary>
        /// <returns></returns>
        public abstract bool IsCorrectType();

        /// <summary>
        /// Provide a unique ID for comparition. 
        /// </summary>
        public abstract UInt32 CompareID { get; }

        /// <summary>
        /// Get pack name, like "T6 0.2.3.1", or "F17 0.0"
        /// Pack description
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Is the Flash Pack matched with current Flash Pack, has same type and pack.
        /// </summary>
        /// <param name="pack"></param>
        /// <returns></returns>
        public abstract bool IsConflict(FPBase pack);

        /// <summary>
        /// Generate image file name by FP header.
        /// </summary>
        /// <returns></returns>
        public abstract string GetImageName();

        public abstract UInt32 LanguageFontID { get; }
        /// <summary>
        /// Flash pack checksum 4 bytes right, so change the order to write.
        /// </summary>
        /// <returns></returns>
        public bool IsChecksumCorrect()
        {
            // Compares against the checksum from _data as stored, not against the resized Data.
            if (_header.checksum == ComputePackChecksum(_data))
            {
                return true;
            }
            return false;
        }

        protected abstract bool InfoByteReverse(); 

        /// <summary>
        /// Update checksum for the image data assuming data is not converted to ngch (big endian) yet
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public bool UpdateImageChecksum(byte[] rawData)
        {
            if (rawData == null || rawData.Length == 0)
            {
                return false;
            }

            UInt32 checksum = ComputePackChecksum(rawData);
            // For big-endian packs the sum is byte-reversed before it is written, so it lands in
            // the pack's own order.
            if (_byteOrder == ByteOrder.BigEndian)
            {
                ByteOrderOp.ReverseBytesRaw(ref checksum);
            }
            byte[] tmp = BitConverter.GetBytes(checksum); //the checksum generated is little endian so no conversion needed
            // The checksum is written over the first 4 bytes of rawData, where the header checksum
            // is stored.
            Array.Copy(tmp, rawData, tmp.Length);
            return true;
        }

        /// <summary>
        /// Check this pack is the same build as input parameter.
        /// </summary>
        /// <param name="pack"></param>
        /// <returns></returns>
        public bool IsSameBuild(FPBase pack)
        {
            // Compares release, platform, header version, revision and sub-revision, but not pack
            // type or size.
            if (pack == null
                || _header == null)
            {
                return false;
            }

            if (_header.pack_release_number == pack._header.pack_release_number &&
                _header.pack_product_platform == pack._header.pack_product_platform &&
                _header.header_version == pack._header.header_version &&
                _header.pack_revision_number == pack._header.pack_revision_number &&
                _header.pack_sub_revision_num == pack._header.pack_sub_revision_num)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Init header and revert byte order
        /// </summary>
        /// <returns></returns>
        public bool HeaderByteReverse()
        {
            if (_data == null || _data.Length == 0)
            {
                return false;
            }

            _header.GetHeaderfromRawData(_data);

            // An NGCH platform number overrides the order given in the constructor and forces
            // little-endian.
            if (_header.pack_product_platform == NGCH_PLATFORM_NUMBER)
            {
                _byteOrder = ByteOrder.LittleEndian;
            }

            HeaderByteReverse(_header, _byteOrder);
            return true;
        }

        public static void HeaderByteReverse(CommonUtil.fp_header_t headerData, ByteOrder order)
        {
            if (headerData == null)
            {
                return;
            }
            else if (order == ByteOrder.LittleEndian)
            {
                return;
            }

            // Only checksum and pack_size are swapped here; other header fields are left as
            // parsed.
            ByteOrderOp.ReverseBytesRaw(ref headerData.checksum);
            ByteOrderOp.ReverseBytesRaw(ref headerData.pack_size);
        }
        #endregion

        #region Static Help

        /// <summary>
        /// Returns an empty string when no record has this ID, using an exact, case-sensitive
        /// match.
        /// </summary>
        public static string GetPackDescription(string packKey)
        {
            foreach (var record in CommConfigManager.Instance.FlashPackNamesTable.RecordsList)
            {
                if (String.Equals(record.PackID, packKey, StringComparison.Ordinal))
                {
                    return record.PackName;
                }
            }

            return "";
        }
        /// <summary>
        /// A static help function for getting address pointer which byte aligned with specified align requirement
        /// Okay, this function is simply for calculating address pointer from the pack start address
        /// to block start address.
        /// Algorithm:
        /// 1. OffsetCalculate = Current pointer address + Current struct size
        /// 2. BytesToAlign = ByteAlign - OffsetCalculate % ByteAlign
        /// 3. Next pointer address = Current pointer address + Current struct size + BytesToAlign
        /// </summary>
        /// <param name="currentPtr"></param>
        /// <param name="structSize"></param>
        /// <param name="byteAlignment"></param>
        /// <returns></returns>
        public static uint GetByteAlignedAddress(uint currentPtr, uint structSize, byte byteAlignment)
        {
            // For example, ptr 0, size 16 and align 4 give 16, while ptr 3, size 6 and align 4
            // give 12. The byte cast assumes the alignment is below 256.
            byte BytesToAlign = 0;
            byte CalculateBeforeAlign = 0;
            CalculateBeforeAlign = (byte)((currentPtr + structSize) % byteAlignment);
            if (CalculateBeforeAlign == 0)
            {
                BytesToAlign = 0;
            }
            else
            {
                BytesToAlign = (byte)(byteAlignment - CalculateBeforeAlign);
            }

            return (uint)(currentPtr + structSize + BytesToAlign);
        }
        #endregion

        #region Protected Help

        /// <summary>
        /// Compute Pack checksum
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        protected UInt32 ComputePackChecksum(byte[] rawData)
        {
            // Sums the first _size bytes; bytes past the end of a shorter rawData count as zero. Null or empty
            // input returns 0.
            UInt32 realChecksum = 0;
            UInt32 headerChecksum = 0;
            UInt32 copyNumberOfTimes = 0;

            if (rawData != null && rawData.Length != 0)
            {
                //
                //check if checksum is same as that computed from binary file
                //
                for (int i = 0; i < _size && i < rawData.Length; i++)
                {
                    realChecksum = realChecksum + rawData[i];
                }

                headerChecksum = _header.checksum;

                //to address endian automatic change issue that would also change crc over the endianity 
                for (int i = 0; i < sizeof(UInt32); i++)
                {
                    // The checksum bytes stored in the data were included in the sum, so their
                    // byte sum is subtracted. This works the same in either byte order because it
                    // adds individual bytes rather than the 32-bit value.
                    copyNumberOfTimes += (headerChecksum >> (i * 8)) & 0xFF;
                }

                //we need a reliable way to exclude checksum since it might have carries that spill into higher order bytes
                //for example crc = 0x7f3b feab, when we compute crc we should exclude crc = 0x7f3aD2F0
                realChecksum = realChecksum - copyNumberOfTimes;
            }
            return realChecksum;
        }
        #endregion
    }
}
