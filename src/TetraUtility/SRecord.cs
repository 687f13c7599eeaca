/*
 * Converts between S-record (S19) text and a MemoryImage of FlashMemoryUnit blocks, optionally
 * through an encrypted and compressed file wrapper. Reading goes from LoadFromFile to
 * LoadFromStream, which detects and strips the wrapper, then to LoadFromPlainContentStream, which
 * parses each line into _rowList via TransformSRecord before RecordToImage merges contiguous data
 * rows into units. Writing runs the other way: LoadFromImage splits units into rows, and
 * WriteToS19 or WriteToS19WithCryptAndCompress format each row with RecordToString. Content lives
 * either as rows or as an image, since each conversion clears the other store, and the Image
 * getter and the writers rebuild whichever is missing. _previousRecordType carries the address
 * width of the last data row, which is used to choose or check the terminator type.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraSecurity;
using System.Linq;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// This S19 record class is not thread safe,
    /// </summary>
    public class SRecord
    {
        /// <summary>
        /// Type digit of the last record handled: 1, 2 or 3 for data rows, 0 after a header, and 7,
        /// 8 or 9 after writing a terminator; -1 before any record. Both parsing and formatting
        /// read it to pair a terminator with the width of the data row before it.
        /// </summary>
        protected int _previousRecordType = -1;
        protected string _signature = string.Empty;
        /// <summary>
        /// Data bytes per row used when the writers rebuild rows from _image; set by LoadFromImage.
        /// </summary>
        protected uint _maxRowLen = Pritatro.Common.Communication.TetraUtility.SRecordRow.Default_Max_SRecord_Len;
        /// <summary>
        /// Turned true by an S7, S8 or S9 whose width matches the last data row, and set back to
        /// false by any later header, data or unknown record.
        /// </summary>
        protected bool _dataTerminatorValid;
        /// <summary>
        /// Content as merged memory units; left empty by LoadFromImage and filled by RecordToImage.
        /// </summary>
        protected MemoryImage _image = new MemoryImage();
        /// <summary>
        /// Content as individual records; cleared by RecordToImage once the image is built from it.
        /// </summary>
        protected List<Pritatro.Common.Communication.TetraUtility.SRecordRow> _rowList = new List<Pritatro.Common.Communication.TetraUtility.SRecordRow>();

        /// <summary>
        /// Built lazily: if there is no image but rows exist, RecordToImage converts them and
        /// clears the rows, and a failed conversion yields an empty image. A non-empty image is
        /// compacted on every read.
        /// </summary>
        public MemoryImage Image
        {
            get
            {
                if (_image == null || _image.Count == 0)
                {
                    if (_rowList != null && _rowList.Count != 0)
                    {
                        if (!this.RecordToImage())
                        {
                            _image = new MemoryImage();
                        }
                    }
                }
                if ((_image != null) && (_image.Count > 0))
                {
                    _image.CompactUnits();
                }

                return _image;
            }
        }

        /// <summary>
        /// Text of the S0 header, either passed to LoadFromImage or rebuilt from the header bytes
        /// when parsing.
        /// </summary>
        public string Signature
        {
            get
            {
                return _signature;
            }
        }

        /// <summary>
        /// Load s19 data from an image.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="maxRowLen">Refer to <see cref="SRecordRow.Max_SRecord_Len"/> and <see cref="Pritatro.Common.Communication.TetraUtility.SRecordRow.Default_Max_SRecord_Len"/>, notice that this is just the length of DATA!</param>
        /// <returns></returns>
        public virtual bool LoadFromImage(MemoryImage image, string signature, uint maxRowLen)
        {
            //check input parameters.
            if (maxRowLen == 0 || maxRowLen >= SRecordRow.Max_SRecord_Len)
            {
                // A row size of 0, or one at or above Max_SRecord_Len, falls back to
                // Default_Max_SRecord_Len (28).
                maxRowLen = Pritatro.Common.Communication.TetraUtility.SRecordRow.Default_Max_SRecord_Len;
            }
            // Rows are cleared even when the input is rejected just below.
            _rowList.Clear();//clear rowlist.
            if (image == null || image.IsGood() == false || maxRowLen > SRecordRow.Max_SRecord_Len)
            {
                return false;
            }
            if (image.Count != 0)
            {
                // Only the first unit's type is checked; an empty image passes and yields just a
                // header row and a terminator row.
                if (image[0].GetType() != typeof(FlashMemoryUnit))
                {
                    return false;
                }
            }



            _image = image;
            _image.CompactUnits();
            // A null signature becomes an empty header.
            _signature = string.IsNullOrEmpty(signature) ? "" : signature;
            _maxRowLen = maxRowLen;

            //write header record
            SRecordRow headerRecord = new SRecordRow();
            headerRecord.Address = 0;
            headerRecord.Length = (uint)_signature.Length;
            headerRecord.RowType = S19Type.S_HEADER;
            headerRecord.Data = new byte[headerRecord.Length];

            for (int i = 0; i < _signature.Length; i++)
            {
                // Each signature char becomes one byte, and the cast keeps only its low 8 bits.
                headerRecord.Data[i] = (byte)_signature[i];
            }

            //add signature to rowList
            _rowList.Add(headerRecord);

            // Each unit is cut into rows of at most maxRowLen bytes at consecutive addresses; e.g.
            // 60 bytes at 0x1000 with 28 per row give rows at 0x1000 (28), 0x101C (28) and 0x1038
            // (4).
            for (int imageIndex = 0; imageIndex < _image.Count; imageIndex++)
            {
                IMemoryUnit unit = _image[imageIndex];
                if (unit.Size == 0)
                {
                    continue;
                }
                // Convert.ToUInt32 throws when the unit's address cannot be represented as a
                // 32-bit unsigned value.
                uint beginAddr = Convert.ToUInt32(unit.Address);
                uint leftSize = unit.Size;
                uint unitOffset = 0;
                while (leftSize != 0)
                {
                    uint curRecordDatalen = leftSize > maxRowLen ? maxRowLen : leftSize;
                    //fill in the s-row.
                    SRecordRow curRecord = new SRecordRow();
                    curRecord.Address = beginAddr;
                    curRecord.Length = curRecordDatalen;
                    curRecord.RowType = S19Type.S_DATA;
                    curRecord.Data = new byte[curRecordDatalen];
                    Array.Copy(unit.Data, unitOffset, curRecord.Data, 0, curRecordDatalen);
                    _rowList.Add(curRecord);
                    beginAddr += curRecordDatalen;
                    unitOffset += curRecordDatalen;
                    leftSize = leftSize - curRecordDatalen;
                }//end of the inner while-loop.
            }//end of the outer for-loop.

            //write the tail.
            SRecordRow curRecord1 = new SRecordRow();
            // The terminator row carries no address or data; RecordToString picks S7, S8 or S9
            // from the width of the last data row.
            curRecord1.Address = 0;
            curRecord1.Length = 0;
            curRecord1.RowType = S19Type.S_TERMINATOR;
            curRecord1.Data = new byte[curRecord1.Length];
            _rowList.Add(curRecord1);

            // The image is dropped so the rows become the only copy; the Image getter later
            // rebuilds it from them.
            _image = new MemoryImage();
            return true;
        }

        /// <summary>
        /// Load s19 plain content from a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool LoadFromPlainContentStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream", "stream cannot be null");
            }

            // Disposing the reader also closes the caller's stream. Rows are appended to whatever
            // _rowList already holds; LoadFromStream clears it first.
            using (StreamReader streamReader = new StreamReader(stream))
            {
                string readString = streamReader.ReadLine();
                // Reading stops at end of stream or at the first empty line, so anything after a
                // blank line is ignored.
                while (string.IsNullOrEmpty(readString) == false)
                {
                    //Check if recordType == S5, if yes, ignore.
                    if (readString[1] == '5')
                    {
                        readString = streamReader.ReadLine();
                        continue;
                    }

                    // Any malformed line discards everything parsed so far, including the image.
                    if (TransformSRecord(readString) == false)
                    {
                        _image.RemoveAll();
                        _rowList.Clear();
                        return false;
                    }
                    readString = streamReader.ReadLine();
                }//loop to end.
            }//end of using.
            
            // Without a terminator that matches the last data row's width, as tracked by
            // TransformSRecord, the whole load is rejected.
            if (_dataTerminatorValid == false) 
            {
                _image.RemoveAll();
                _rowList.Clear();
                return false;                       
            }

            // The signature is rebuilt, one char per byte, only when the first kept row is an S0
            // header; otherwise the previous signature stays.
            if (_rowList.Count > 0 && _rowList[0].RowType == S19Type.S_HEADER)
            {
                StringBuilder signatureBuilder = new StringBuilder();
                for (int i = 0; i < _rowList[0].Length; i++)
                {
                    signatureBuilder.Append((char)_rowList[0].Data[i]);
                }

                _signature = signatureBuilder.ToString();
            }

            // Merges the rows into the image, clears _rowList and returns whether that succeeded.
            return RecordToImage();
        }

        /// <summary>
        /// Load from a content stream which can be plain content or crypted content.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool LoadFromStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream", "stream cannot be null");
            }

            // Subclasses of InflaterInputStream are refused outright; the message names the
            // wrapper to use instead.
            if (stream.GetType().IsSubclassOf(typeof(InflaterInputStream)))
            {
                throw new ArgumentException("We cannot directly consume any sub class of InflaterInputStream, please use SharpZipWrapperInputStream to wrap it.");
            }            

            // Both stores are emptied up front so parsing starts from nothing.
            _image.RemoveAll();
            _rowList.Clear();

            //Detect if stream is encrypted.
            //File is encrypted if it has S19EncryptionHeader.
            bool encrypted = true;
            byte[] plainContent = null;
            byte[] crytedHeaderBuffer = null;
            int encryptionHeaderLen = CryptAndZip.S19EncryptionHeader.Length;
            // Detection reads Length, so the stream must support it; a stream shorter than the
            // header is treated as plain text.
            if (stream.Length < encryptionHeaderLen)
            {
                //Encryption header length is longer than stream, this is a plain content for sure.
                encrypted = false;
            }
            else
            {
                crytedHeaderBuffer = new byte[encryptionHeaderLen];
                // The header-length bytes read here are consumed either way, and they are put back
                // below for plain content.
                stream.Read(crytedHeaderBuffer, 0, crytedHeaderBuffer.Length);
                // The content counts as encrypted only if these leading bytes equal
                // CryptAndZip.S19EncryptionHeader exactly.
                encrypted = crytedHeaderBuffer.SequenceEqual(CryptAndZip.S19EncryptionHeader);
            }

            if (encrypted)
            {
                //Header is equal, we take this file as a crypted one.
                byte[] crypedContent = new byte[stream.Length - encryptionHeaderLen];
                // Everything after the header goes to CryptAndZip.UnmixDecompressFile together
                // with StrangeName.DefOne and DefTwo, and the result comes back through the ref
                // plainContent.
                stream.Read(crypedContent, 0, crypedContent.Length);
                CryptAndZip.UnmixDecompressFile(
                    crypedContent, 
                    ref plainContent, 
                    true, 
                    StrangeName.DefOne, 
                    StrangeName.DefTwo);
            }
            else
            {
                //This is a plain content already.
                plainContent = new byte[stream.Length];
                if (crytedHeaderBuffer != null)
                {
                    // The bytes consumed for detection are copied to the front, so plainContent
                    // holds the stream from its start.
                    Array.Copy(crytedHeaderBuffer, plainContent, crytedHeaderBuffer.Length);
                    stream.Read(plainContent, crytedHeaderBuffer.Length, (int)(stream.Length - crytedHeaderBuffer.Length));
                }
            }

            // The decoded or plain bytes are parsed as S-record text through an in-memory stream.
            using (MemoryStream dataStream = new MemoryStream(plainContent))
            {
                return LoadFromPlainContentStream(dataStream);
            }
        }

        /// <summary>
        /// Load an S19 file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool LoadFromFile(string filePath)
        {
            // The file is opened read-only with shared read; FileStream throws if it cannot be
            // opened, so that case gives no false return.
            using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return this.LoadFromStream(fileStream);
            }            
        }

        /// <summary>
        /// Writes the rows as S-record text, one per line. If there are no rows but an image
        /// exists, rows are first rebuilt from it with the stored signature and row size. Returns
        /// false when there is nothing to write or a row cannot be formatted.
        /// </summary>
        public bool WriteToS19(string filePath)
        {
            if (this._rowList == null || this._rowList.Count == 0)
            {
                if (this._image != null && this._image.Count != 0)
                {
                    if (!this.LoadFromImage(this._image, this._signature, this._maxRowLen))
                    {
                        this._rowList = new List<SRecordRow>();
                    }
                }
            }
            if (this._rowList == null || this._rowList.Count == 0)
            {
                return false;
            }
            
            //write the file
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                int count = 0;
                // count is post-incremented, so when the loop ends on the first null it is one
                // past the index that failed; when every row formats, that is _rowList.Count + 1,
                // e.g. 4 for 3 rows.
                string tempString = RecordToString(count++);
                while (tempString != null)
                {
                    sw.WriteLine(tempString);
                    tempString = RecordToString(count++);
                };

                // A row that fails to format ends the loop early, so count falls short and false
                // is returned; lines before it are already in the file.
                if (count != _rowList.Count + 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Write the SRecord, S19 file to crept file.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool WriteToS19WithCryptAndCompress(string filePath)
        {
            // Same row rebuild and emptiness check as WriteToS19.
            if (this._rowList == null || this._rowList.Count == 0)
            {
                if (this._image != null && this._image.Count != 0)
                {
                    if (!this.LoadFromImage(this._image, this._signature, this._maxRowLen))
                    {
                        this._rowList = new List<SRecordRow>();
                    }
                }
            }
            if (this._rowList == null || this._rowList.Count == 0)
            {
                return false;
            }

            using (MemoryStream mStream = new MemoryStream())
            {
                mStream.Seek(0, SeekOrigin.Begin);
                using (StreamWriter sw = new StreamWriter(mStream))
                {
                    int count = 0;
                    string tempString = RecordToString(count++);
                    while (tempString != null)
                    {
                        sw.WriteLine(tempString);
                        tempString = RecordToString(count++);
                    };

                    // A row that fails to format returns false before the output file is created.
                    if (count != _rowList.Count + 1)
                    {
                        return false;
                    }

                    // Flush pushes the buffered text into mStream, and the seek lets the whole
                    // text be read back into tempByte.
                    sw.Flush();
                    sw.BaseStream.Seek(0, SeekOrigin.Begin);

                    // FileMode.Create replaces any existing file at the path.
                    using (FileStream fStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        // The output is S19EncryptionHeader followed by the result of
                        // CompressMixFile, the same layout that LoadFromStream detects and
                        // unpacks.
                        fStream.Write(CryptAndZip.S19EncryptionHeader, 0, CryptAndZip.S19EncryptionHeader.Length);
                        byte[] tempByte = new byte[sw.BaseStream.Length];
                        sw.BaseStream.Read(tempByte, 0, tempByte.Length);
                        byte[] crptByte = null;
                        CryptAndZip.CompressMixFile(tempByte, ref crptByte, true, StrangeName.DefOne, StrangeName.DefTwo);
                        fStream.Write(crptByte, 0, crptByte.Length);
                        fStream.Flush();
                        crptByte = null;
                        tempByte = null;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Formats one row as 'S', a type digit, a two-hex-digit count, address bytes, data bytes
        /// and a checksum. Returns null for an index out of range, a null Data, an unknown row
        /// type, or a terminator with no earlier data row. It updates _previousRecordType as it
        /// goes, so rows must be formatted in list order for the terminator to get the right type.
        /// </summary>
        protected string RecordToString(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex > _rowList.Count - 1)
            {
                return null;
            }
            SRecordRow curRow = _rowList[rowIndex];
            if (curRow.Data == null)
            {
                return null;
            }
            StringBuilder recordStringBuilder = new StringBuilder("S");
            //decide S-record type according to row type. 
            switch (curRow.RowType)
            {
                case S19Type.S_HEADER:
                    _previousRecordType = 0;
                    recordStringBuilder.Append("0");
                    // The header is written without an address field, so its count is the data
                    // bytes plus one checksum byte.
                    recordStringBuilder.Append(string.Format("{0:X2}", curRow.Length + 1));
                    for (int i = 0; i < curRow.Length; i++)
                    {
                        recordStringBuilder.Append(string.Format("{0:X2}", (int)curRow.Data[i]));
                    }
                    //generate CRC.
                    AppendCRC(recordStringBuilder);
                    break;
                case S19Type.S_DATA:
                    int addressLen = 0;
                    // Each row gets the narrowest address width that holds its address: up to
                    // 0xFFFF gives S1, up to 0xFFFFFF gives S2, and anything larger gives S3.
                    if (curRow.Address <= 0xFFFF)
                    {
                        _previousRecordType = 1;
                        addressLen = 2;
                    }
                    else if (curRow.Address <= 0xFFFFFF)
                    {
                        _previousRecordType = 2;
                        addressLen = 3;
                    }
                    else if (curRow.Address <= 0xFFFFFFFF)
                    {
                        _previousRecordType = 3;
                        addressLen = 4;
                    }
                    else
                    {
                        return null;
                    }

                    recordStringBuilder.Append(string.Format("{0:X1}", _previousRecordType));
                    // The count covers address, data and checksum; e.g. 28 data bytes at 0x1000
                    // give 28 + 2 + 1 = 31, written '1F'.
                    recordStringBuilder.Append(string.Format("{0:X2}", curRow.Length + addressLen + 1));
                    //write address.
                    for (int i = 0; i < addressLen; i++)
                    {
                        // Address bytes are emitted most significant first; for 0x123456 with
                        // width 3, shifts of 16, 8 and 0 give 12, 34 and 56.
                        uint writeByte = ((curRow.Address >> (((addressLen - 1 - i) * 8))) & (0xFF));
                        recordStringBuilder.Append(string.Format("{0:X2}", writeByte));
                    }
                    //write data.
                    for (int i = 0; i < curRow.Length; i++)
                    {
                        recordStringBuilder.Append(string.Format("{0:X2}", (int)curRow.Data[i]));
                    }
                    //generate CRC.
                    AppendCRC(recordStringBuilder);
                    break;
                case S19Type.S_TERMINATOR:
                    //according to S19 file format, if this is the last row, its record should be the end of a previous one.
                    //so we should decide the type according it's previous SRecord type.
                    if (_previousRecordType == 3)
                    {
                        //32 bits address, so the terminator should be s7.
                        _previousRecordType = 7;
                    }
                    else if (_previousRecordType == 2)
                    {
                        //24 bits address, so the terminator should be s8.
                        _previousRecordType = 8;
                    }
                    else if (_previousRecordType == 1)
                    {
                        //16 bits address, so the terminator should be s9.
                        _previousRecordType = 9;
                    }
                    else
                    {
                        // With only a header before it there is no data width to match, so
                        // formatting fails.
                        return null;
                    }
                    recordStringBuilder.Append(string.Format("{0:X1}", _previousRecordType));
                    // A terminator from LoadFromImage has no data, so this writes count 01 with no
                    // address bytes; its checksum is ~0x01 = 0xFE, giving e.g. 'S901FE'.
                    recordStringBuilder.Append(string.Format("{0:X2}", curRow.Length + 1));
                    //write data.
                    for (int i = 0; i < curRow.Length; i++)
                    {
                        recordStringBuilder.Append(string.Format("{0:X2}", (int)curRow.Data[i]));
                    }
                    //generate CRC.
                    AppendCRC(recordStringBuilder);
                    break;
                default:
                    return null;
            }
            return recordStringBuilder.ToString();
        }

        /// <summary>
        /// Append CRC for S-record string.
        /// </summary>
        /// <param name="recordStringBuilder"></param>
        private void AppendCRC(StringBuilder recordStringBuilder)
        {
            byte[] tempBytes;
            // Skips the two-character 'Sn' prefix, so the checksum covers the count, address and
            // data bytes that DataCvt produces from the hex text.
            DataCvt.ConvertHexStringToByteArray(recordStringBuilder.ToString().Substring(2), out tempBytes);
            byte checkSum = CalculateCheckSum(tempBytes);
            recordStringBuilder.Append(string.Format("{0:X2}", checkSum));
        }

        /// <summary>
        /// The largest store value. The maximum value of an 8-bit calculator
        /// is 255. 
        /// </summary>
        /// <returns></returns>
        private byte CalculateCheckSum(byte[] bytesall)
        {
            byte checkSum = 0;
            for (int i = 0; i < bytesall.Length; i++)
            {
                // Byte addition wraps modulo 256 in the default unchecked context.
                checkSum += bytesall[i];
            }
            // This is the one's complement of the sum's low byte; e.g. bytes 03 00 10 sum to 0x13,
            // giving 0xEC.
            checkSum = (byte)(~checkSum);
            return checkSum;
        }

        /// <summary>
        /// Parses one line into a row and appends it to _rowList, returning false for anything
        /// malformed. recordString[1] selects the type and address width and updates
        /// _previousRecordType and _dataTerminatorValid, so a terminator only counts as valid after
        /// data of its width, e.g. S9 after S1 rows. The checksum must match, and the count byte
        /// must cover the address and checksum.
        /// </summary>
        protected bool TransformSRecord(string recordString)
        {
            // The line needs at least 'Sn' plus one hex count byte.
            if (string.IsNullOrEmpty(recordString) || recordString.Length < 4)
            {
                return false;
            }
            uint addressLen;
            SRecordRow curRow = new SRecordRow();
            switch (recordString[1])
            {
                case '0':
                    addressLen = 0;
                    curRow.RowType = S19Type.S_HEADER;
                    // A header or data record after a terminator makes the file end invalid again
                    // until another matching terminator arrives.
                    this._dataTerminatorValid = false;
                    break;
                case '1':
                    addressLen = 2;
                    curRow.RowType = S19Type.S_DATA;
                    _previousRecordType = 1;
                    this._dataTerminatorValid = false;
                    break;
                case '2':
                    addressLen = 3;
                    curRow.RowType = S19Type.S_DATA;
                    _previousRecordType = 2;
                    this._dataTerminatorValid = false;
                    break;
                case '3':
                    addressLen = 4;
                    curRow.RowType = S19Type.S_DATA;
                    _previousRecordType = 3;
                    this._dataTerminatorValid = false;
                    break;
                case '7':
                    // A terminator of the wrong width is still stored but leaves the flag as it
                    // was.
                    if (_previousRecordType == 3)
                    {
                        this._dataTerminatorValid = true;
                    }
                    addressLen = 0;
                    curRow.RowType = S19Type.S_TERMINATOR;
                    break;
                case '8':
                    if (_previousRecordType == 2)
                    {
                        this._dataTerminatorValid = true;
                    }
                    addressLen = 0;
                    curRow.RowType = S19Type.S_TERMINATOR;
                    break;
                case '9':
                    if (_previousRecordType == 1)
                    {
                        this._dataTerminatorValid = true;
                    }
                    addressLen = 0;
                    curRow.RowType = S19Type.S_TERMINATOR;
                    break;
                default:
                     // S4, S6 and any other type character reject the line;
                     // LoadFromPlainContentStream skips S5 lines before calling this.
                     this._dataTerminatorValid = false;
                    return false;
            }
            // Yields the count, address, data and checksum bytes, or null for an odd length or a
            // non-hex digit, which the checksum check then rejects.
            byte[] recordValueArray = CVTDataFromStringToByteArray(recordString);
            //veryfy data.
            if (VeryfiyChecksum(recordValueArray) == false)
            {
                return false;
            }
            curRow.Address = CVTAddressFromArray(recordValueArray, addressLen);
            // The count includes the address and checksum; e.g. count 0x13 on an S1 line gives 19
            // - 2 - 1 = 16 data bytes. A count smaller than addressLen + 1 wraps the unsigned
            // result far above Max_SRecord_Len and is rejected below.
            curRow.Length = CVTRecordLengthFromArray(recordValueArray) - addressLen - 1;
            if (curRow.Length > SRecordRow.Max_SRecord_Len)
            {
                return false;
            }
            // Null when the line holds fewer bytes than its count claims.
            curRow.Data = CVTRecordDataFromArray(recordValueArray, addressLen, curRow.Length);
            if (curRow.Data == null)
            {
                return false;
            }
            // While _rowList holds exactly one row, normally the header, a record whose data is
            // all 0xFF is dropped. An empty data array also passes that test, so a zero-length
            // record in that position is not stored either.
            if (_rowList.Count == 1)
            {
                bool trashLine = true;
                foreach (byte temp in curRow.Data)
                {
                    if (temp != 0xff)
                    {
                        trashLine = false;
                        break;
                    }
                }
                
                //encounter an 0xffffffff line, ignore.
                if (trashLine == false)
                {
                    _rowList.Add(curRow);
                }
            }
            else
            {
                _rowList.Add(curRow);
            }
            return true;

        }

        /// <summary>
        /// Sums every byte except the last and compares the last byte to 0xFF minus the sum's low
        /// byte, which is the same value CalculateCheckSum produces; e.g. 03 00 00 FC sums to 3,
        /// and 0xFF - 3 = 0xFC matches. At least two bytes are needed.
        /// </summary>
        private bool VeryfiyChecksum(byte[] recordValueArray)
        {
            if (recordValueArray == null || recordValueArray.Length <= 1)
            {
                return false;
            }

            uint checkSum = 0;
            for (int i = 0; i < recordValueArray.Length - 1; i++)
            {
                checkSum += recordValueArray[i];
            }

            checkSum = 0xff - ((checkSum) % 0x100);

            return checkSum == recordValueArray[recordValueArray.Length - 1];

        }


        /// <summary>
        /// Copies the dataLen bytes that follow the count byte and the addressLen address bytes.
        /// The array must also have room for the trailing checksum, so it needs at least 2 +
        /// addressLen + dataLen bytes.
        /// </summary>
        private byte[] CVTRecordDataFromArray(byte[] recordValueArray, uint addressLen, uint dataLen)
        {
            if (recordValueArray == null || recordValueArray.Length < (2 + addressLen + dataLen))
            {
                return null;
            }
            byte[] recordData = new byte[dataLen];
            Array.Copy(recordValueArray, (1 + addressLen), recordData, 0, dataLen);
            return recordData;
        }

        /// <summary>
        /// Reads the addressLen bytes after the count byte as a big-endian value, e.g. 12 34 56
        /// gives 0x123456. An addressLen of 0, used for headers and terminators, gives address 0.
        /// </summary>
        private UInt32 CVTAddressFromArray(byte[] recordValueArray, uint addressLen)
        {
            if (recordValueArray == null || recordValueArray.Length < (1 + addressLen) || addressLen <= 0)
            {
                return 0;
            }
            UInt32 value = 0;
            for (int i = 0; i < addressLen; i++)
            {
                value = (UInt32)((value << 8) + recordValueArray[1 + i]);
            }
            return value;
        }

        /// <summary>
        /// The first byte is the record's count; a null or empty array gives 0.
        /// </summary>
        private UInt32 CVTRecordLengthFromArray(byte[] recordValueArray)
        {
            if (recordValueArray == null || recordValueArray.Length == 0)
            {
                return 0;
            }
            return recordValueArray[0];
        }

        /// <summary>
        /// Decodes the hex text after the two-character 'Sn' prefix into bytes, accepting upper or
        /// lower case digits. The length must be even and over 2; e.g. 'S9030000FC' (10 characters)
        /// gives the 4 bytes 03 00 00 FC. Any other character returns null.
        /// </summary>
        private byte[] CVTDataFromStringToByteArray(string recordString)
        {
            if (string.IsNullOrEmpty(recordString) || recordString.Length <= 2 || recordString.Length % 2 != 0)
            {
                return null;
            }
            byte[] recordValueArray = new byte[(recordString.Length / 2) - 1];
            for (int i = 0; i < recordValueArray.Length; i++)
            {
                char c1 = recordString[i * 2 + 2];
                char c2 = recordString[i * 2 + 3];

                byte b1;

                //convert first digit.
                if (c1 >= '0' && c1 <= '9')
                {
                    b1 = (byte)(c1 - '0');
                }
                else if (c1 >= 'A' && c1 <= 'F')
                {
                    b1 = (byte)(c1 - 'A' + 10);
                }
                else if (c1 >= 'a' && c1 <= 'f')
                {
                    b1 = (byte)(c1 - 'a' + 10);
                }
                else
                {
                    return null;
                }

                byte b2;

                //convert second digit.
                if (c2 >= '0' && c2 <= '9')
                {
                    b2 = (byte)(c2 - '0');
                }
                else if (c2 >= 'A' && c2 <= 'F')
                {
                    b2 = (byte)(c2 - 'A' + 10);
                }
                else if (c2 >= 'a' && c2 <= 'f')
                {
                    b2 = (byte)(c2 - 'a' + 10);
                }
                else
                {
                    return null;
                }

                // The first digit fills the high nibble and the second the low nibble.
                recordValueArray[i] = (byte)((b1 << 4) + b2);


            }
            return recordValueArray;
        }

        /// <summary>
        /// Merges data rows into FlashMemoryUnits, one for each run of rows whose addresses follow
        /// on in list order, and then clears _rowList. E.g. rows at 0x1000 (16 bytes), 0x1010 (16)
        /// and 0x2000 (8) give a 32-byte unit at 0x1000 and an 8-byte unit at 0x2000. If the image
        /// reports not good after a unit is added, both stores are emptied and false is returned.
        /// </summary>
        protected bool RecordToImage()
        {
            _image.RemoveAll();//clear image;
            // No rows leaves an empty image and counts as success.
            if (_rowList.Count == 0)
            {
                _rowList.Clear();
                return true;
            }

            // uint.MaxValue in both variables marks that no run is open yet.
            uint curAddr = uint.MaxValue;
            uint curEndAddr = uint.MaxValue;
            int curStart = 0;
            int curEnd = 0;
            for (int i = 0; i < _rowList.Count; i++)
            {
                SRecordRow temp = _rowList[i];
                if (temp.RowType == S19Type.S_DATA)
                {
                    // curEnd tracks the current data row, so when a gap appears the finished run
                    // is rows curStart to curEnd - 1.
                    curEnd = i;
                    if (curAddr == uint.MaxValue && curEndAddr == uint.MaxValue)
                    {
                        curAddr = temp.Address;
                        curEndAddr = temp.Address + temp.Length - 1;
                        curStart = i;
                        continue;
                    }
                    // A row is contiguous when it starts right after the run's last byte; a row at
                    // a lower or later address starts a new unit.
                    if (curEndAddr + 1 == temp.Address)
                    {
                        curEndAddr = temp.Address + temp.Length - 1;
                        continue;
                    }
                    //add new unit.
                    byte[] dataBuff = new byte[curEndAddr - curAddr + 1];
                    int curCount = 0;
                    for (int j = curStart; j <= curEnd - 1; j++)
                    {
                        Array.Copy(_rowList[j].Data, 0, dataBuff, curCount, _rowList[j].Length);
                        curCount += (int)_rowList[j].Length;
                    }
                   
                    FlashMemoryUnit flashUnit = new FlashMemoryUnit();
                    // The unit address is passed as the decimal text of curAddr.
                    flashUnit.ChargeUnit(curAddr.ToString(), dataBuff);

                    this._image.AddItem(flashUnit);

                    if (!this._image.IsGood())
                    {
                        _image.RemoveAll();
                        _rowList.Clear();
                        return false;
                    }

                    curAddr = temp.Address;
                    curEndAddr = temp.Address + temp.Length - 1;
                    curStart = i;
                }
            }
            //write the last part.
            if (curAddr != uint.MaxValue && curEndAddr != uint.MaxValue)
            {
                byte[] dataBuff = new byte[curEndAddr - curAddr + 1];
                int curCount = 0;
                for (int j = curStart; j <= curEnd; j++)
                {
                    Array.Copy(_rowList[j].Data, 0, dataBuff, curCount, _rowList[j].Length);
                    curCount += (int)_rowList[j].Length;
                }

                FlashMemoryUnit flashUnit = new FlashMemoryUnit();
                flashUnit.ChargeUnit(curAddr.ToString(), dataBuff);
                this._image.AddItem(flashUnit);

                if (!this._image.IsGood())
                {
                    _image.RemoveAll();
                    _rowList.Clear();
                    return false;
                }
            }
            // On success the rows are discarded, leaving the image as the only copy.
            _rowList.Clear();
            return true;
        }

        /// <summary>
        /// Orders rows for sorting, by RowType first and then by the difference of their addresses.
        /// </summary>
        private static int CompareSRecordRow(SRecordRow r1, SRecordRow r2)
        {
            if (r1.RowType > r2.RowType)
            {
                return 1;
            }
            else if (r1.RowType < r2.RowType)
            {
                return -1;
            }
            return (int)(r1.Address - r2.Address);
        }

    }
}
