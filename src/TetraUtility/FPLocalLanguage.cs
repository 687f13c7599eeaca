/*
 * Parses and rebuilds a user-defined local language pack (TYPE_LLP). After the header and info
 * block, its body holds Huffman prompt data, a decode table, a prompt offset table and a
 * space-separated ASCII ID list. InitData must run first: it picks the layout variant from the
 * product platform, reads the info sizes and caches the start of each section, and every size and
 * alignment helper depends on that variant. ParseLLPData then decodes a copy of the buffer into
 * one prompt per ID. BuildLLPData Huffman-encodes new prompts, lays the sections out again under
 * the same alignment rules, keeps the old ID list and rewrites the checksum.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using System.Collections.Generic;
using System.Text;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// 用户自定义语言
    /// </summary>
    [Serializable]
    public class FPLocalLanguage : FPBase
    {
        #region public member
        /// <summary>
        /// 提示数据数据类型大小
        /// </summary>
        public const uint TYPE_SIZE_PROMPT_DATA = 1;
        /// <summary>
        /// 解码表数据类型大小
        /// </summary>
        public const uint TYPE_SIZE_DECODE_TABLE = 6;  //在本项目中固定为：6, 因为codeWord数组类型为uint16_t

        /// <summary>
        /// 解码表数据类型大小（NGCH类型）
        /// </summary>
        public const uint TYPE_SIZE_DECODE_TABLE_NGCH = 8;  //在本项目中固定为：8, 因为codeWord数组类型为uint16_t, 为了对齐4字节
        /// <summary>
        /// Prompt表数据数据类型大小
        /// </summary>
        public const uint TYPE_SIZE_PROMPT_TABLE = 2;

        public const uint TYPE_SIZE_STRING_IDS_TABLE = 1;

        /// <summary>
        /// 用户自定义语言名称
        /// </summary>
        public const string UDL_NAME = "Language User Defined";

        /// <summary>
        /// Layout variant chosen in InitData from the product platform: P20 gives NGCHLLP, P52
        /// gives GemstoneBMPLLP, PA gives FourByteAlignmentLLP, and any other platform gives
        /// NormalLLP. The variant sets the decode entry size (6 or 8 bytes) and the alignment of
        /// each section.
        /// </summary>
        public enum LLPType
        {
            NormalLLP,      //0
            NGCHLLP,        //1
            GemstoneBMPLLP, //2
            FourByteAlignmentLLP    //3
        };

        #endregion

        #region private Member
        /// <summary>
        /// Prompt数据指针
        /// </summary>
        private uint _promptDataPtr = 0;
        /// <summary>
        /// Decode table指针
        /// </summary>
        private uint _decodeTablePtr = 0;
        /// <summary>
        /// prompt表指针
        /// </summary>
        private uint _promptTablePtr = 0;
        /// <summary>
        /// ids表指针
        /// </summary>
        private uint _idsTablePtr = 0;
        /// <summary>
        /// packSize
        /// </summary>
        private uint _reserved = 0;

        /// <summary>
        /// Holds the enum default, NormalLLP, until InitData assigns it, so any layout helper
        /// called earlier applies the normal rules.
        /// </summary>
        private LLPType _llpType;
        /// <summary>
        /// lls header信息
        /// </summary>
        private fp_lls_pack_info_t _llpInfo = new fp_lls_pack_info_t();
        //原始llp文件的头部信息备份
        private fp_header_t _llpHeader = new fp_header_t();
        #endregion

        #region public Property

        /// <summary>
        /// On first read this grows the buffer to TetraCommConstants.LocalLanguagePackSize by
        /// copying the existing bytes into a zero-filled array that replaces _data. Later reads,
        /// the clone in ParseLLPData and the image built in BuildLLPData therefore all use the
        /// full-size buffer. A buffer that is already that long is returned unchanged.
        /// </summary>
        public override byte[] Data
        {
            get
            {
                if (_data.Length < TetraCommConstants.LocalLanguagePackSize)
                {
                    byte[] tempdata = _data;
                    _data = new byte[TetraCommConstants.LocalLanguagePackSize];
                    Array.Copy(tempdata, 0, _data, 0, tempdata.Length);
                }

                return _data;
            }
        }

        /// <summary>
        /// compare id
        /// </summary>
        public override uint CompareID
        {
            get
            {
                // The based-on language from the info block is the compare key.
                return _llpInfo.pack_based_language; 
            }
        }
        /// <summary>
        /// 描述符
        /// </summary>
        public override string Description
        {
            get
            {
                return UDL_NAME;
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


        /// <summary>
        /// promptDataPtr
        /// </summary>
        public uint PromptDataPtr
        {
            get
            {
                return _promptDataPtr;
            }
        }
        /// <summary>
        /// decodeTablePtr
        /// </summary>
        public uint DecodeTablePtr
        {
            get
            {
                return _decodeTablePtr;
            }
        }
        /// <summary>
        /// promptTablePtr
        /// </summary>
        public uint PromptTablePtr
        {
            get
            {
                return _promptTablePtr;
            }
        }
        /// <summary>
        /// idsTablePtr
        /// </summary>
        public uint IdsTablePtr
        {
            get
            {
                return _idsTablePtr;
            }
        }
        /// <summary>
        /// PackHeader
        /// </summary>
        public PackHeader PackHeader
        {
            get
            {
                // Builds a new snapshot on each read. The pack ID is always UDL_NAME and the font
                // ID is always 0.
                PackHeader ph = new PackHeader
                {
                    type = (fp_pack_type_t)this.PackType,
                    size = this.PackSize,
                    productPlatform = this.ProductPlatform,
                    releaseNumber = this.ReleaseNumber,
                    revision = this.RevisionNumber,
                    subRevision = this.SubRevisionNumber,
                    imageName = this.GetImageName(),
                    packid = UDL_NAME,
                    compareID = this.CompareID,
                    languageFontID = this.LanguageFontID
                };

                return ph;
            }
        }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="llpData">用户定义语言文件数据</param>
        /// <param name="llpSize">数据大小</param>
        /// <param name="order">字节序</param>
        public FPLocalLanguage(byte[] llpData, uint llpSize, ByteOrder order)
            :base(llpData, llpSize, order)
        {
        }
        #endregion


        #region Public Method
        /// <summary>
        /// 计算promptData数据大小
        /// </summary>
        /// <returns>prompt数据大小（单位 byte）</returns>
        public uint GetPromptDataSize()
        {
            // These byte sizes are the gaps between pointers cached by InitData, so they include
            // any alignment padding before the next section. Checked arithmetic throws
            // OverflowException if a later pointer lies below an earlier one.
            return checked(_decodeTablePtr - _promptDataPtr);
        }
        /// <summary>
        /// 计算decode数据大小
        /// </summary>
        /// <returns>decode数据大小（单位 byte）</returns>
        public uint GetDecodeTableSize()
        {
            return checked(_promptTablePtr - _decodeTablePtr);
        }
        /// <summary>
        /// 计算prompt表数据大小
        /// </summary>
        /// <returns>prompt表数据大小（单位 byte）</returns>
        public uint GetPromptTableSize()
        {
            return checked(_idsTablePtr - _promptTablePtr);
        }
        /// <summary>
        /// 计算ids表数据大小
        /// </summary>
        /// <returns>计算ids表数据大小（单位 byte）</returns>
        public uint GetIdsTableSize()
        {
            // _reserved holds the end of the ID table as computed by InitData.
            return checked(_reserved - _idsTablePtr);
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

            //根据产品平台确定llp类型
            fp_header_t tmpHeader = new fp_header_t();
            // The platform is read from a fresh parse of the raw header, not from _header.
            tmpHeader.GetHeaderfromRawData(_data);

            if (tmpHeader.pack_product_platform == (int)eProductPlatform.P20)
            {
                _llpType = LLPType.NGCHLLP;
            }
            else if (tmpHeader.pack_product_platform == (int)eProductPlatform.P52)
            {
                _llpType = LLPType.GemstoneBMPLLP;
            }
            else if (tmpHeader.pack_product_platform == (int)eProductPlatform.PA)
            {
                _llpType = LLPType.FourByteAlignmentLLP;
            }
            else
            {
                _llpType = LLPType.NormalLLP;
            }


            // This is the info block offset, and the same value starts the section pointer walk
            // below.
            uint offset = FPBase.GetByteAlignedAddress(0, 16, 4);  //使用这种写法是为了处理时统一写法
            _llpInfo.GetDatafromRaw(_data, offset);
            
            // The swap has to come before the pointer walk, because the walk reads the info sizes.
            if (_byteOrder == ByteOrder.BigEndian)
            {
                InfoByteReverse();
            }

            //计算指针, 计算指针在BigEndian和LittleEndian都应该一样
            offset = FPBase.GetByteAlignedAddress(0, 16, 4);  //使用这种写法是为了处理时统一写法
            // Each step takes the previous section's start and its entry count from the info block
            // and returns the next section's start. Prompt data comes first and is derived from
            // the info offset with a 24-byte span and 1-byte alignment, followed by the decode
            // table, the prompt table and the ID table.
            offset = GetPrpmptDataAlignAddr(offset);
            _promptDataPtr = offset;
            // For a NormalLLP with size_prompt_data 100, the decode table starts at
            // GetByteAlignedAddress(_promptDataPtr, 100, 2). NGCHLLP and FourByteAlignmentLLP use
            // alignment 4 instead.
            offset = GetDecodeTableAlignedAddr(offset, _llpInfo.size_prompt_data);
            _decodeTablePtr = offset;
            // size_decode_table counts entries, so 10 entries span 60 bytes for NormalLLP and
            // GemstoneBMPLLP and 80 bytes for the other two variants.
            offset = GetPromptTableAlignedAddr(offset, _llpInfo.size_decode_table);
            _promptTablePtr = offset;
            offset = GetIdsTableAlignedAddr(offset, _llpInfo.size_prompt_table);
            _idsTablePtr = offset;
            // The end of the ID table is 4-byte aligned only for FourByteAlignmentLLP. That end
            // becomes _reserved, the bound GetIdsTableSize uses.
            if(_llpType == LLPType.FourByteAlignmentLLP)
            {
                offset = FPBase.GetByteAlignedAddress(offset, _llpInfo.size_prompt_string_ids_table, 4);
            }
            else
            {
                offset = FPBase.GetByteAlignedAddress(offset, _llpInfo.size_prompt_string_ids_table, 1);
            }
            _reserved = offset;

            return true;
        }
        /// <summary>
        /// 判断数据类型是否正确
        /// </summary>
        /// <returns>返回true表示正确</returns>
        public override bool IsCorrectType()
        {
            if (_header.pack_type == (byte)fp_pack_type_t.TYPE_LLP)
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
            return GetImageName(_header, _llpInfo);
        }

        /// <summary>
        /// Decodes as ASCII every byte from _idsTablePtr to the end of _data, not just up to
        /// _reserved. It trims spaces and NULs from both ends and splits on spaces, dropping empty
        /// pieces, so "12 34  56\0\0" gives "12", "34" and "56". If the decoded text is empty, the
        /// list is left untouched rather than cleared. The resulting count sets how many prompts
        /// ParseLLPData decodes.
        /// </summary>
        public void GetIds(List<string> arrIds)
        {
            byte[] dataArrIds = new byte[this._data.Length - this._idsTablePtr];
            Array.Copy(this._data, this._idsTablePtr, dataArrIds, 0, this._data.Length - this._idsTablePtr);

            string ids = Encoding.ASCII.GetString(dataArrIds);
            if (string.IsNullOrEmpty(ids))
            {
                //说明错误了
                return;
            }

            arrIds.Clear();
            ids = ids.Trim(new char[] { ' ', '\0' });
            string[] splitIds = ids.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            arrIds.AddRange(splitIds);           
        }

        /// <summary>
        /// Prompt data uses one byte per entry, so the entry count is already the byte size.
        /// </summary>
        public uint GetPromptDataSize(uint size)
        {
            return size;
        }

        /// <summary>
        /// Passes a span of 24 and an alignment of 1 from the given pointer.
        /// </summary>
        public uint GetPrpmptDataAlignAddr(uint currPtr)
        {
            return FPBase.GetByteAlignedAddress(currPtr, 24, 1);
        }

        /// <summary>
        /// Converts a decode entry count to bytes: 6 per entry for NormalLLP and GemstoneBMPLLP,
        /// and 8 for NGCHLLP and FourByteAlignmentLLP, whose entries carry a trailing 2-byte pad
        /// word.
        /// </summary>
        public uint GetDecodeTableSize(uint size)
        {
            if(_llpType == LLPType.NormalLLP)
            {
                return size * 6; 
            }

            if (_llpType == LLPType.GemstoneBMPLLP)
            {
                return size * 6;
            }

            return size * 8;
        }

        /// <summary>
        /// Takes the start and entry count of the preceding prompt data section and returns the
        /// decode table start. Alignment is 2 for NormalLLP and GemstoneBMPLLP and 4 for the other
        /// variants.
        /// </summary>
        public uint GetDecodeTableAlignedAddr(uint currPtr, uint size)
        {
            if(_llpType == LLPType.NormalLLP)
            {
                return FPBase.GetByteAlignedAddress(currPtr, GetPromptDataSize(size), 2);
            }

            if (_llpType == LLPType.GemstoneBMPLLP)
            {
                return FPBase.GetByteAlignedAddress(currPtr, GetPromptDataSize(size), 2);
            }

            return FPBase.GetByteAlignedAddress(currPtr, GetPromptDataSize(size), 4);
        }

        /// <summary>
        /// Prompt table entries are 2 bytes each.
        /// </summary>
        public uint GetPromptTableSize(uint size)
        {
            return size * 2;
        }

        /// <summary>
        /// Takes the decode table start and its entry count. The prompt table is 4-byte aligned
        /// only for FourByteAlignmentLLP, and 2-byte aligned otherwise.
        /// </summary>
        public uint GetPromptTableAlignedAddr(uint currPtr, uint size)
        {
            if (_llpType == LLPType.FourByteAlignmentLLP)
            {
                return FPBase.GetByteAlignedAddress(currPtr, GetDecodeTableSize(size), 4);
            }

            return FPBase.GetByteAlignedAddress(currPtr, GetDecodeTableSize(size), 2); ;
        }

        /// <summary>
        /// Takes the prompt table start and its entry count. The ID table is aligned to 2 for
        /// NormalLLP and GemstoneBMPLLP, 4 for FourByteAlignmentLLP, and 1 for NGCHLLP, the only
        /// variant that reaches the last return.
        /// </summary>
        public uint GetIdsTableAlignedAddr(uint currPtr, uint size)
        {
            if (_llpType == LLPType.NormalLLP)
            {
                return FPBase.GetByteAlignedAddress(currPtr, GetPromptTableSize(size), 2);
            }

            if (_llpType == LLPType.GemstoneBMPLLP)
            {
                return FPBase.GetByteAlignedAddress(currPtr, GetPromptTableSize(size), 2);
            }

            if (_llpType == LLPType.FourByteAlignmentLLP)
            {
                return FPBase.GetByteAlignedAddress(currPtr, GetPromptTableSize(size), 4);
            }

            return FPBase.GetByteAlignedAddress(currPtr, GetPromptTableSize(size), 1); 
        }

        /// <summary>
        /// These return the info block values as stored after any swap, which are entry counts. The
        /// argument-free Get...Size methods instead return byte spans between pointers.
        /// </summary>
        public uint GetInfoPromptDataSize()
        {
            return _llpInfo.size_prompt_data;
        }

         public uint GetInfoDecodeTableSize()
         {
             return _llpInfo.size_decode_table;
         }

         public uint GetInfoPromptTableSize()
         {
            return _llpInfo.size_prompt_table;
         }

         /// <summary>
         /// Any two packs of the same type conflict, whatever language they are based on. A null
         /// pack also counts as a conflict.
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

         /// <summary>
         /// Swaps the four section sizes and leaves pack_based_language as read. As with
         /// ReverseBytesRaw, the swap only changes anything on a little-endian host.
         /// </summary>
         public static void InfoByteReverse(fp_lls_pack_info_t infoHeader)
         {
             if (infoHeader == null)
             {
                 return;
             }

             ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_prompt_data);
             ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_decode_table);
             ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_prompt_table);
             ByteOrderOp.ReverseBytesRaw(ref infoHeader.size_prompt_string_ids_table);
         }

         /// <summary>
         /// Swaps only the checksum and pack size; all other header fields keep their raw byte
         /// order.
         /// </summary>
         public static void InfoByteReverse(fp_header_t header)
         {
             if (header == null)
             {
                 return;
             }

             ByteOrderOp.ReverseBytesRaw(ref header.checksum);
             ByteOrderOp.ReverseBytesRaw(ref header.pack_size);
         }

         /// <summary>
         /// Uses the same layout as the language pack name, but with prefix "FU" and the based-on
         /// language in third place. For example, 0x20, 1, 3, 2, 0 gives "FU2001030200".
         /// </summary>
         public static string GetImageName(fp_header_t header, fp_lls_pack_info_t llpInfo)
         {
             if (header == null || llpInfo == null)
             {
                 return "";
             }
             return string.Format("FU{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}",
                 header.pack_product_platform, header.pack_release_number,
                 llpInfo.pack_based_language, header.pack_revision_number,
                 header.pack_sub_revision_num);
         }

         /// <summary>
         /// 解析LLP
         /// </summary>
         /// <param name="arrIDs">ids容器</param>
         /// <param name="prompts">提示字符集</param>
         public void ParseLLPData(out List<string> arrIDs, out string[] prompts)
         {
             try
             {
                 //得到ids
                 //得到prompt数量
                 arrIDs = new List<string>();
                 GetIds(arrIDs);

                 unsafe
                 {
                     // Works on a clone of the padded buffer, so the swaps and rearrangement below
                     // leave _data unchanged.
                     byte[] data = Data.Clone() as byte[];
                     HuffedStructCS huffData = new HuffedStructCS();
                     huffData.huffData = data;
                     huffData.huffPromptDataPtr = this.PromptDataPtr;
                     // For little-endian packs the byte pairs of the prompt table are swapped.
                     // BuildLLPData applies the same swap when writing, so a parse followed by a
                     // build keeps the stored order.
                     if (this._byteOrder == ByteOrder.LittleEndian)
                     {
                         ReverseLLPDataTable(data, this.PromptTablePtr, GetPromptTableSize());
                     }

                    // For the 8-byte-entry variants, the pad word of each entry is squeezed out so
                    // the decoder sees packed 6-byte entries, with zeros left at the end of the
                    // span.
                    if(IsNGCHControlHeadLLP() || Is4ByteAlignmentLLP())
                    {
                        RearrangeLLPDecodeTable(data, this.DecodeTablePtr, GetDecodeTableSize()); 
                    }

                    if (this._byteOrder == ByteOrder.LittleEndian)
                    {
                        ReverseLLPDataTable(data, this.DecodeTablePtr, GetDecodeTableSize());
                    }

                     //对于再生成LLP文件时需要作反向处理
                     huffData.huffDecodeTablePtr = this.DecodeTablePtr;
                     huffData.huffOffsetTablePtr = this.PromptTablePtr;
                     // The sizes passed here are pointer gaps. They include alignment padding and,
                     // for the compacted decode table, the zeroed tail.
                     huffData.huffPromptDataTableSize = GetPromptDataSize();
                     huffData.huffDecodeTableSize = GetDecodeTableSize();
                     huffData.huffOffsetTableSize = GetPromptTableSize();

                     //处理Prompt table
                     if (!Huffman.UnhuffCS(huffData, (uint)arrIDs.Count, out prompts))
                     {
                         // One prompt is requested per ID, and a decode failure is reported with
                         // the Huffman-specific error code.
                         throw new CCustomException(CommRC.FailParseHuffmanLLPErrCode.ToString(), "failed parse huffman!");
                     }
                 }
             }
             catch (CCustomException)
             {
                 // Custom exceptions pass through unchanged. Anything else, such as an index error
                 // from a malformed layout, is wrapped with the LLP parse error code.
                 throw;
             }
             catch (Exception ex)
             {
                 throw new CCustomException(CommRC.FailParseLLPFileErrCode.ToString(), "parse llp fail!", ex);
             }
         }

         /// <summary>
         /// BuildLLPData
         /// </summary>
         public unsafe void BuildLLPData(string[] prompts)
         {
             // Huff allocates the encoded tables that FreeHuff releases in the finally block. If
             // encoding fails, the method throws before the try, so FreeHuff is not reached.
             HuffedStruct huffData;
             if (!Huffman.Huff(prompts, (uint)prompts.Length, out huffData))
             {
                 throw new CCustomException(CommRC.FailParseHuffmanFileErrCode.ToString(), "failed parse huffman!");
             }

             try
             {
                    // The new image has the same length as the padded buffer, and any bytes not
                    // written below stay zero.
                    byte[] buildData = new byte[Data.Length];
                    Array.Clear(buildData, 0, buildData.Length);

                    //准备数据
                    _llpHeader.GetHeaderfromRawData(Data);
                    // The header copy stays in host order while it is edited;
                    // GenerateLLPHeaderRawData swaps a copy back for big-endian packs.
                    if (_byteOrder == ByteOrder.BigEndian) InfoByteReverse(_llpHeader);

                    // The written pack size is never less than LocalLanguagePackSize, the length
                    // the Data getter pads to.
                    if (_llpHeader.pack_size < TetraCommConstants.LocalLanguagePackSize)
                    {
                        _llpHeader.pack_size = TetraCommConstants.LocalLanguagePackSize;
                    }

                    //生成新的LLP
                    //header
                    //由于intPtr操作的Endian转换的问题，Write a converted less or bigendian LLP file.
                    byte[] arrheaderBytes = GenerateLLPHeaderRawData();
                    Array.Copy(arrheaderBytes, 0, buildData, 0, arrheaderBytes.Length);

                    // The info block is written directly after HeaderSize bytes of header.
                    uint headerSize = HeaderSize;

                    // Only the three Huffman sizes change. The ID table size stays as parsed
                    // because the old ID list is carried over.
                    _llpInfo.size_prompt_data = huffData.nHuffPromptDataTableSize;
                    _llpInfo.size_decode_table = huffData.nHuffDecodeTableSize;
                    _llpInfo.size_prompt_table = huffData.nHuffOffsetTableSize;

                    //info
                    byte[] infoBytes = GenerateLLPInforRawData();
                    Array.Copy(infoBytes, 0, buildData, headerSize, infoBytes.Length);

                    // Prompt data keeps its old start, because its position depends only on fixed
                    // offsets.
                    uint promptDataPtr = this.PromptDataPtr;
                    uint promptDataSize = GetPromptDataSize(huffData.nHuffPromptDataTableSize);
                    CopyData(huffData.pHuffPromptDataTable, buildData, promptDataPtr, promptDataSize); //先写入

                    // From here on, each section start is recomputed from the new counts using the
                    // same helpers InitData uses.
                    uint newDecodeTablePtr = GetDecodeTableAlignedAddr(promptDataPtr, huffData.nHuffPromptDataTableSize);
                    uint rawDecodeTableSize = GetDecodeTableSize(huffData.nHuffDecodeTableSize);
                     
                    // This holds the prompt table's byte size (2 per entry), not an address.
                    uint newPromptTablePtr = GetPromptTableSize(huffData.nHuffOffsetTableSize);

                    byte[] tempBytes;
                    // For the 8-byte-entry variants, the Huffman decode table is read as packed
                    // 6-byte entries from a buffer sized for 8-byte entries. It is then spread out
                    // with a zero pad word after every three words, the inverse of the compaction
                    // in ParseLLPData.
                    if (IsNGCHControlHeadLLP() || Is4ByteAlignmentLLP())
                    {
                        
                        tempBytes = new byte[Math.Max(rawDecodeTableSize, newPromptTablePtr)];
                        byte[] decodeData = new byte[rawDecodeTableSize];
                        CopyData(huffData.pHuffDecodeTable, decodeData, 0, rawDecodeTableSize);

                        AddPadToLLPWhenSave(tempBytes, decodeData);
                    }
                    else
                    {
                        tempBytes = new byte[rawDecodeTableSize];
                        CopyData(huffData.pHuffDecodeTable, tempBytes, 0, rawDecodeTableSize);

                    }


                    // Applies the same 2-byte swap as ParseLLPData to the whole temporary buffer,
                    // but only rawDecodeTableSize bytes are copied out.
                    if(this._byteOrder == ByteOrder.LittleEndian)
                    {
                        ReverseLLPDataTable(tempBytes);
                    }
                    

                    Array.Copy(tempBytes, 0, buildData, newDecodeTablePtr, rawDecodeTableSize);

                    // The prompt table starts after the decode table, 4-byte aligned for
                    // FourByteAlignmentLLP and 2-byte aligned otherwise.
                    uint newPromptTablePtrAlignWith4 = GetPromptTableAlignedAddr(newDecodeTablePtr, huffData.nHuffDecodeTableSize);
                    byte[] tempPromptData = new byte[newPromptTablePtr];    
                    CopyData(huffData.pHuffOffsetTable, tempPromptData, 0, newPromptTablePtr);


                    if (this._byteOrder == ByteOrder.LittleEndian)
                    {
                        ReverseLLPDataTable(tempPromptData);
                    }

                    Array.Copy(tempPromptData, 0, buildData, newPromptTablePtrAlignWith4, newPromptTablePtr);

                    //handle ids
                    //注意ids的处理，ids的顺序很关键

                    uint newIds = GetIdsTableAlignedAddr(newPromptTablePtrAlignWith4, huffData.nHuffOffsetTableSize);
            
                    // The old ID table is copied unchanged from the pre-build layout. Its size and
                    // IdsTablePtr come from pointers cached by InitData, which this method does
                    // not update, and Data still holds the old bytes until the copy below.
                    uint sizeids = GetIdsTableSize();

                    Array.Copy(Data, IdsTablePtr, buildData, newIds, sizeids);

                    // Overwrites the existing buffer in place rather than replacing the array.
                    Array.Copy(buildData, Data, buildData.Length);


                    //处理image的CRC问题 必须再写完之后才计算校验和！
                    UpdateImageChecksum(Data);
                }
                catch (CCustomException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                throw new CCustomException(CommRC.FailBuildLLPFileErrCode.ToString(), "build llp fail!", ex);
                }
                finally
                {
                    Huffman.FreeHuff(huffData);
                }
             }

        #endregion

        #region Private/protected Method

        /// <summary>
        /// 字节顺序反转
        /// </summary>
        protected override bool InfoByteReverse()
        {
            InfoByteReverse(_llpInfo);

            return true;
        }

        /// <summary>
        /// 生成info数据
        /// </summary>
        /// <returns>info数据</returns>
        private byte[] GenerateLLPInforRawData()
        {
            // Works on a copy, so _llpInfo stays in host order for later layout calculations.
            fp_lls_pack_info_t lpInfo = new fp_lls_pack_info_t(_llpInfo);
            if (_byteOrder == ByteOrder.BigEndian)
            {
                InfoByteReverse(lpInfo);
            }

            return lpInfo.GenerateRawData();
        }

        /// <summary>
        /// 生成header数据
        /// </summary>
        /// <returns>header数据</returns>
        private byte[] GenerateLLPHeaderRawData()
        {
            fp_header_t header = new fp_header_t(_llpHeader);
            if (_byteOrder == ByteOrder.BigEndian)
            {
                InfoByteReverse(header);
            }

            return header.GeneratellpHeaderData();
        }

        /// <summary>
        /// Copies length bytes from native memory into des starting at desStartIndex. Any exception
        /// is caught and ignored, so an out-of-range index ends the copy with only the bytes
        /// written up to that point.
        /// </summary>
        private static unsafe void CopyData(byte* source, byte[] des, uint desStartIndex, uint length)
        {
            try
            {
                for (int i = 0; i < length; i++)
                {
                    des[i + desStartIndex] = source[i];
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Extracts the decode table span, compacts it, and writes it back at the same place.
        /// </summary>
        private static void RearrangeLLPDecodeTable(byte[] data, uint decodeTableIndex, uint byteSizeDecodeTab)
        {
            byte[] decodeTable = new byte[byteSizeDecodeTab];
            Array.Copy(data, decodeTableIndex, decodeTable, 0, byteSizeDecodeTab);

            RearrangeLLPDecodeTable(decodeTable);

            Array.Copy((Array)decodeTable, 0, (Array)data, (long)decodeTableIndex, (long)byteSizeDecodeTab);
        }

        /// <summary>
        /// Keeps three of every four 16-bit words and drops the fourth, packing the kept words to
        /// the front with zeros after them. For example, words a b c p d e f q become a b c d e f 0
        /// 0. A trailing odd byte is dropped.
        /// </summary>
        private static void RearrangeLLPDecodeTable(byte[] dataWithPad)
        {
            byte[] tempData = new byte[dataWithPad.Length];

            int idx = 0;
            for (int i = 0; i < dataWithPad.Length / 2; i++)   //因为复制的是short类型, 此时文件只含decodeTable数据
            {
                if ((i % 4) != 3)
                {
                    tempData[idx++] = dataWithPad[2 * i];
                    tempData[idx++] = dataWithPad[2 * i + 1];
                }
            }

            tempData.CopyTo(dataWithPad, 0);
        }


        /// <summary>
        /// Fills dataWithPad word by word, taking the next word from decodeTable for three slots
        /// and writing zero into every fourth. For example, a b c d e f becomes a b c 0 d e f 0.
        /// Only decodeTable.Length bytes of dataWithPad are written, so it must be at least that
        /// long.
        /// </summary>
        private static void AddPadToLLPWhenSave(byte[] dataWithPad, byte[] decodeTable)
        {
            if(dataWithPad == null)
            {
                throw new ArgumentNullException("dataWithPad");
            }

            int decodeSize = decodeTable.Length;

            int idx = 0;
            for(int i = 0; i < decodeSize / 2; i++)//因为复制的是short类型, 此时文件只含decodeTable数据
            {
                if( (i % 4) != 3)
                {
                    dataWithPad[2 * i] = decodeTable[idx++];
                    dataWithPad[2 * i + 1] = decodeTable[idx++];  
                }
                else
                {
                    dataWithPad[2 * i] = 0;
                    dataWithPad[2 * i + 1] = 0;   
                }
            }
        }

        private static void ReverseLLPDataTable(byte[] data)
        {

            ReverseLLPDataTable(data, 0, (uint)data.Length);
        }

        private static void ReverseLLPDataTable(byte[] data, uint size)
        {
            ReverseLLPDataTable(data, 0, size);
        }

        /// <summary>
        /// Swaps the two bytes of each pair over size/2 pairs from startIdx, leaving an odd final
        /// byte alone, so 12 34 56 becomes 34 12 56. The swap happens regardless of host byte
        /// order.
        /// </summary>
        private static void ReverseLLPDataTable(byte[] data, uint startIdx, uint size)
        {
            for (int i = 2, j = 0; j < (uint)size / i; j++)
            {
                long currIdx = j * i + startIdx;
                byte temp = data[currIdx];
                data[currIdx] = data[currIdx + 1];
                data[currIdx + 1] = temp;
            }
        }

        /// <summary>
        /// Splits a prompt entry at the first '|' into message and abbreviation, so "Hello|Hi"
        /// gives "Hello" and "Hi". Without a '|', both get the whole line.
        /// </summary>
        private static void GetLLPMsgAbbrFromPromptTableEntry(string line, out string msg, out string abbr)
        {
            int index = line.IndexOf('|');
            if (index >= 0)
            {
                msg = line.Substring(0, index);
                abbr = line.Substring(index + 1, line.Length - index - 1);
            }
            else
            {
                msg = line;
                abbr = line;
            }          
        }

        private bool IsNGCHControlHeadLLP()
        {
            return (_llpType == LLPType.NGCHLLP); 
        }
        private bool IsGemstoneBMPLLP()
        {
            return (_llpType == LLPType.GemstoneBMPLLP);
        }

        private bool Is4ByteAlignmentLLP()
        {
            return (_llpType == LLPType.FourByteAlignmentLLP);
        }
        #endregion
    }
}
