/*
 * Converts a PbaObject to a compressed file image and back. Serialize writes a header buffer, a
 * body whose layout depends on the header's Level, and a little-endian CRC32 of header plus body.
 * It then passes the whole image to CompressFile.Compress, which wraps it in a fragment and adds a
 * second CRC. Deserialize reverses this: the path overload checks the outer CRC and calls the byte
 * overload, which decompresses, checks the inner CRC, reads the header and picks one of three body
 * parsers by Level. IsCrcBigEndian, fixed at construction, decides whether the last two data bytes
 * of each codeplug item are swapped when packing and unpacking.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using GeneralError;
using System.Collections;
using Compression;
using System.IO;

namespace Pritatro.Common.Communication.CommonFile
{

    /// <summary>
    /// Handles the pack and unpack operations for PartitionCommon file
    /// </summary>
    [Serializable]
    public class PartitionCommonFile
    {
        /// <summary>
        /// When false, PackCodeplugData and UnPackCodeplugData swap the last two bytes of each
        /// item's data, so a file must be read with the same setting it was written with.
        /// </summary>
        private bool IsCrcBigEndian;

        /// <summary>
        /// The file data of the IPhone Codeplug
        /// </summary>
        private byte[] FileData { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public PartitionCommonFile(bool isCrcBigEndian)
        {
            // Only Serialize sets this, to the uncompressed header, body and CRC image; until then
            // it stays null.
            FileData = null;
            IsCrcBigEndian = isCrcBigEndian;
        }

        #region Operator Members

        /// <summary>
        /// PackCommonFileHeader + PackBodyContent+PackCRC
        /// </summary>
        public byte[] Serialize(CodeplugCommFileHeader fileHeader, PbaObject pbaObject)
        {
            //Step 1 - Pack the header part and CRC
            byte[] fileHeaderBuffer = PackHeaderBuffer(fileHeader);

            //Step 2 - Pack the body part
            byte[] fileBodyBuffer = PackBodyBuffer(fileHeader, pbaObject);

            //Constructed the buffer that includes Header and Body.
            ArrayList CommonInformationBuffer = new ArrayList();
            // The header goes first so the CRC below covers both parts in the same order the
            // unpack methods read them.
            CommonInformationBuffer.AddRange(fileHeaderBuffer);
            CommonInformationBuffer.AddRange(fileBodyBuffer);
            // ArrayList boxes each byte, and ToArray(typeof(byte)) unboxes them into a byte array
            // again.
            byte[] CommonInformationBytes = (byte[])CommonInformationBuffer.ToArray(typeof(byte));

            //Step 3 - Attach the CRC part information
            byte[] crcBytes = PackCrc32Buffer(CommonInformationBytes);

            //Assemble the Header, Body And Crc to a buffer
            ArrayList CommonFileBuffer = new ArrayList();
            CommonFileBuffer.AddRange(CommonInformationBytes);
            CommonFileBuffer.AddRange(crcBytes);

            // Keeps the uncompressed image with its CRC; the caller receives only the compressed
            // form.
            FileData = (byte[])CommonFileBuffer.ToArray(typeof(byte));
            return CompressFile.Compress(FileData);
        }
        /// <summary>
        /// Reads the file, checks its CRC and unpacks it
        /// </summary>
        public PbaObject Deserialize(string ishFilePath)
        {
            PbaObject pbaObject = null;

            using (FileStream fileReader = new FileStream(ishFilePath, FileMode.Open, FileAccess.Read))
            {
                byte[] fileData = new byte[fileReader.Length];
                //Read all the file data to byte[]

                int numBytesToRead = (int)fileReader.Length;
                int numBytesRead = 0;
                // Read may return fewer bytes than requested, so the loop repeats until the file
                // is read. If Read returns 0 the loop stops early, and the rest of the buffer
                // stays zero.
                while (numBytesToRead > 0)
                {
                    int n = fileReader.Read(fileData, numBytesRead, numBytesToRead);

                    if (n == 0)
                        break;

                    numBytesRead += n;
                    numBytesToRead -= n;
                }
                // The last four bytes of the file are the CRC that CompressFile.Compress appended.
                // The byte-array overload does not check them, so callers that pass bytes directly
                // skip this check.
                if (ValidateFileDataCrc32(fileData) == false)
                {
                    throw new GeneralException(GeneralErrorCode.InvalidChecksum, CommonFileErrorReasons.CommonFileInvalidCrc32.ToString());
                }

                pbaObject = Deserialize(fileData);
            }

            return pbaObject;

        }
        /// <summary>
        /// Parses an already compressed image. The inner CRC, taken over header and body after
        /// decompression, must match before the header is read.
        /// </summary>
        public PbaObject Deserialize(byte[] fileData)
        {
            byte[] decompressData = CompressFile.Decompress(CompressFile.ConvertToCompressFileArray(fileData));
            //Validate the crc(caculate the header+body)
            if (ValidateFileDataCrc32(decompressData) == false)
            {
                throw new GeneralException(GeneralErrorCode.InvalidChecksum, CommonFileErrorReasons.CommonFileInvalidCrc32.ToString());
            }

            // The header is read before the body because its Level decides the body layout.
            CodeplugCommFileHeader fileHeader = UnPackHeaderBuffer(decompressData);

            return UnPackBodyBuffer(fileHeader, decompressData);
        }
        #endregion

        #region Pack Member

        /// <summary>
        /// Puts version, level and the full/delta flag in the first three bytes of a HeaderLength
        /// buffer. Any further bytes stay zero, and the unpack methods start reading the body at
        /// HeaderLength.
        /// </summary>
        private static byte[] PackHeaderBuffer(CodeplugCommFileHeader fileHeader)
        {
            byte[] tempBytes = new byte[CommFileConstants.HeaderLength];

            int index = 0;
            tempBytes[index] = fileHeader.HeaderVer;
            index++;
            tempBytes[index] = (byte)fileHeader.Level;
            index++;
            tempBytes[index] = (byte)fileHeader.FullDelta;

            return tempBytes;
        }
        /// <summary>
        /// Picks the body layout from Level; a level with no case leaves value null.
        /// </summary>
        private byte[] PackBodyBuffer(CodeplugCommFileHeader fileHeader, PbaObject pbaObject)
        {
            byte[] value = null;

            switch (fileHeader.Level)
            {
                case InfoLevel.TypeLevelChangeDisc:
                     value = PackTypeLevelChangeDiscovery(pbaObject);
                    break;
                case InfoLevel.ItemLevelChangeDisc:
                     value= PackItemLevelChangeDiscovery(pbaObject);
                    break;
                case InfoLevel.CodeplugData:
                     value= PackCodeplugData(pbaObject);
                    break;
            }
            return value;
        }
        /// <summary>
        /// BitConverter returns host byte order, so the bytes are reversed on big-endian hosts.
        /// This makes the CRC little-endian everywhere, the order ValidateFileDataCrc32 reads.
        /// </summary>
        private static byte[] PackCrc32Buffer(byte[] headerBody)
        {
            byte[] crc32BytesBuffer = BitConverter.GetBytes(CheckSumCrc32.GetCrc32CheckSum(headerBody));
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(crc32BytesBuffer);
            }
            return crc32BytesBuffer;
        }

        /// <summary>
        /// Writes one record per non-null counter, the type followed by the counter, each
        /// little-endian. The buffer is sized at six bytes per list entry, so null entries leave
        /// zero bytes at the end. No partition markers are written, although
        /// UnPackTypeLevelChangeDiscovery accepts them.
        /// </summary>
        private static byte[] PackTypeLevelChangeDiscovery(PbaObject pbaObject)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(pbaObject.CodeplugData.TypeCounters,
                                    GeneralErrorCode.InvalidParameters);

            byte[] fileBytes = new byte[pbaObject.CodeplugData.TypeCounters.Count * 6];

            // A MemoryStream built over an existing array writes into that array and cannot grow,
            // so writing past the computed size throws.
            using (MemoryStream fileByteStream = new MemoryStream(fileBytes))
            {
                byte[] lastWrittenBytes = null;
                foreach (TypeLevelChangeDiscovery singleDiscovery in pbaObject.CodeplugData.TypeCounters)
                {
                    if (singleDiscovery != null)
                    {
                        lastWrittenBytes = BitConverter.GetBytes(singleDiscovery.IshType);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(lastWrittenBytes);
                        }
                        // Only the first IshTypeLength bytes of the little-endian value are
                        // written, which keeps its low-order bytes.
                        fileByteStream.Write(lastWrittenBytes, 0, CommFileConstants.IshTypeLength);
                        lastWrittenBytes = BitConverter.GetBytes(singleDiscovery.Counter);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(lastWrittenBytes);
                        }
                        fileByteStream.Write(lastWrittenBytes, 0, CommFileConstants.CounterLength);
                    }

                }
            }

            return fileBytes;

        }

        /// <summary>
        /// Same scheme as the type-level packer, with the ID written between the type and the
        /// counter, at eight bytes per entry; null entries again leave trailing zeros.
        /// </summary>
        private static byte[] PackItemLevelChangeDiscovery(PbaObject pbaObject)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(pbaObject.CodeplugData.IDCounters,
                                    GeneralErrorCode.InvalidParameters);
            byte[] fileBytes = new byte[pbaObject.CodeplugData.IDCounters.Count * 8];

            using (MemoryStream fileByteStream = new MemoryStream(fileBytes))
            {
                byte[] lastWrittenBytes = null;
                foreach (ItemLevelChangeDiscovery singleDiscovery in pbaObject.CodeplugData.IDCounters)
                {
                    if (singleDiscovery != null)
                    {
                        lastWrittenBytes = BitConverter.GetBytes(singleDiscovery.IshType);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(lastWrittenBytes);
                        }
                        fileByteStream.Write(lastWrittenBytes, 0, CommFileConstants.IshTypeLength);
                        lastWrittenBytes = BitConverter.GetBytes(singleDiscovery.IshID);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(lastWrittenBytes);
                        }
                        fileByteStream.Write(lastWrittenBytes, 0, CommFileConstants.IshIDLength);
                        lastWrittenBytes = BitConverter.GetBytes(singleDiscovery.Counter);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(lastWrittenBytes);
                        }
                        fileByteStream.Write(lastWrittenBytes, 0, CommFileConstants.CounterLength);
                    }
                }
            }
            return fileBytes;
        }

        /// <summary>
        /// Firstly, sorting the list by the PartitionNumber and IshType
        /// And then pack the pbaoinfo one by one
        /// </summary>
        /// <param name="pbaObject"></param>
        /// <returns></returns>
        private byte[] PackCodeplugData(PbaObject pbaObject)
        {
            //Step 1: Sorting the codeplug items by PartitionNumber+Type+ID+Size(Optional)
            IshItemCollection codeplugInIshItemCollection = pbaObject.GetCodeplugInIshItemCollection();
            // Both the item collection and the partition list must be present, or packing stops
            // here.
            GeneralErrorHelper.CheckIfParameterIsNull(codeplugInIshItemCollection);

            List<DataPartition> DataPartitionList = pbaObject.CodeplugData.DataPartitions;
            GeneralErrorHelper.CheckIfParameterIsNull(DataPartitionList);

            // The first pass sizes the buffer: each item needs 6 header bytes (type, ID, size)
            // plus its data.
            int totalBytes = 0;
            // The counting pass and the write pass walk the same sorted list, so they agree on
            // where partition markers fall; sorting keeps each partition's items together.
            List<KeyValuePair<IshHeader, IshItem>> sortedList =
                new List<KeyValuePair<IshHeader, IshItem>>(codeplugInIshItemCollection.Count);
            foreach (KeyValuePair<IshHeader, IshItem> singleItem in codeplugInIshItemCollection)
            {
                totalBytes += 6 + singleItem.Value.ItemSize;
                sortedList.Add(singleItem);
            }
            // Sorting before
            sortedList.Sort(IshItemCollection.IshPairCompare);

            //The length of  (FFFF+PartitionNumber) included in each partition is 4
            //which included in the CODEPLUG_START_DATA in C++ code
            ushort countedPartition = 0;
            // Adds four bytes each time the partition changes, matching the FF FF marker and the
            // two-byte number that the write loop emits. Example: items of 10, 0 and 4 bytes in
            // partitions 1, 1 and 2 need 16 + 6 + 10 = 32 bytes, plus 4 + 4 for two markers, 40 in
            // all. Items in partition 0 get no marker because the counter starts at 0.
            foreach (KeyValuePair<IshHeader, IshItem> singleItem in sortedList)
            {
                if (countedPartition != singleItem.Key.PartitionNumber)
                {
                    countedPartition = singleItem.Key.PartitionNumber;
                    totalBytes += 4;
                }
            }

            //Pack the codeplug data in order
            byte[] fileBytes = new byte[totalBytes];


            using (MemoryStream fileByteStream = new MemoryStream(fileBytes))
            {
                byte[] tempBytes = null;

                //For validate the partition number
                ushort partitionNumber = 0;
                // Tracks partitions the same way as the counting loop, starting at 0, so the
                // marker bytes written fill exactly the space reserved for them.
                foreach (KeyValuePair<IshHeader, IshItem> singleItem in sortedList)
                {
                    IshHeader itemIshHeader = singleItem.Key;
                    IshItem itemIshItem = singleItem.Value;

                    //[PartitionNumber]
                    if (partitionNumber != itemIshHeader.PartitionNumber)
                    {
                        partitionNumber = itemIshHeader.PartitionNumber;
                        // The marker is two 0xFF bytes followed by the partition number as two
                        // little-endian bytes; UnPackCodeplugData recognizes it by the two 0xFF
                        // bytes.
                        fileByteStream.WriteByte(0xFF);
                        fileByteStream.WriteByte(0xFF);
                        tempBytes = BitConverter.GetBytes(partitionNumber);
                        if (!BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(tempBytes);
                        }
                        fileByteStream.Write(tempBytes, 0, 2);
                    }

                    //Begin to write to the container
                    //[CODEPLUG_INFO_DATA]
                    //TYPE
                    tempBytes = BitConverter.GetBytes(itemIshHeader.IshType);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tempBytes);
                    }
                    fileByteStream.Write(tempBytes, 0, 2);

                    //ID
                    tempBytes = BitConverter.GetBytes(itemIshHeader.IshID);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tempBytes);
                    }
                    fileByteStream.Write(tempBytes, 0, 2);

                    //Size
                    tempBytes = BitConverter.GetBytes((ushort)itemIshItem.ItemSize);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tempBytes);
                    }
                    // The size is cast to ushort and stored in two bytes; the reader rebuilds it
                    // from the same two bytes.
                    fileByteStream.Write(tempBytes, 0, 2);

                    //DATA
                    if (itemIshItem.ItemSize != 0)
                    {
                        // The swap changes the item's own Data array in place, so after packing
                        // the PbaObject holds the swapped bytes; UnPackCodeplugData applies the
                        // same swap to reverse it.
                        if (!IsCrcBigEndian)
                        {
                            byte temp = itemIshItem.Data[itemIshItem.Data.Length - 1];
                            itemIshItem.Data[itemIshItem.Data.Length - 1] = itemIshItem.Data[itemIshItem.Data.Length - 2];
                            itemIshItem.Data[itemIshItem.Data.Length - 2] = temp;
                        }
                        // Exactly ItemSize bytes are written, matching the 6 + ItemSize reserved
                        // in the first pass.
                        fileByteStream.Write(itemIshItem.Data, 0, itemIshItem.ItemSize);
                    }

                }
            }

            return fileBytes;
        }
        #endregion

        #region UnPack Members

        /// <summary>
        /// Recomputes the CRC32 over every byte except the last Crc32Length, and compares it with
        /// those last bytes read little-endian. It returns false on a mismatch, while data too
        /// short to hold a CRC throws.
        /// </summary>
        private static bool ValidateFileDataCrc32(byte[] fileData)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(fileData);

            bool validateorNot = true;

            //All bytes except the last four(32bits) bytes, because CRC32 is only 32bits.
            int length = fileData.Length - CommFileConstants.Crc32Length;

            // A buffer no longer than the CRC has nothing to check and is rejected as a length
            // error.
            if (0 >= length)
            {
                throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidFileLength.ToString());
            }

            byte[] fileBody = new byte[length];
            Array.Copy(fileData, 0, fileBody, 0, length);
            UInt32 crcOfHeaderAndBody = CheckSumCrc32.GetCrc32CheckSum(fileBody);

            //crc32's length is 4 bytes, so chose the last 4 bytes, reverse and convert them to uint32.            
            UInt32 iPhoneFileCrc32 = (uint)(fileData[fileData.Length - CommFileConstants.Crc32Length + 3] << 24)
                | (uint)(fileData[fileData.Length - CommFileConstants.Crc32Length + 2] << 16)
                | (uint)(fileData[fileData.Length - CommFileConstants.Crc32Length + 1] << 8)
                | fileData[fileData.Length - CommFileConstants.Crc32Length];

            if (crcOfHeaderAndBody != iPhoneFileCrc32)
            {
                validateorNot = false;
            }

            return validateorNot;
        }

        /// <summary>
        /// Only the version is validated. The level and full/delta bytes are cast to their enums
        /// without range checks, so an unknown level reaches UnPackBodyBuffer and matches no case.
        /// </summary>
        private static CodeplugCommFileHeader UnPackHeaderBuffer(byte[] fileData)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(fileData);

            CodeplugCommFileHeader fileHeader = new CodeplugCommFileHeader();
            int lastPointIndex = 0;

            fileHeader.HeaderVer = fileData[lastPointIndex];

            //Validate the version
            if (CommFileConstants.CommonFileVersion != fileHeader.HeaderVer)
            {
                throw new GeneralException(GeneralErrorCode.InvalidVersion, CommonFileErrorReasons.CommonFileInvalidCommonFileVersion.ToString());
            }
            lastPointIndex++;

            fileHeader.Level = (InfoLevel)fileData[lastPointIndex];

            lastPointIndex++;
            fileHeader.FullDelta = (FullDeltaCodeplug)fileData[lastPointIndex];

            return fileHeader;
        }

        private PbaObject UnPackBodyBuffer(CodeplugCommFileHeader fileHeader, byte[] fileData)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(fileData);

            // If no case matches, the new PbaObject is returned as constructed, with no body data
            // set.
            PbaObject pbaObject = new PbaObject();

            switch (fileHeader.Level)
            {
                case InfoLevel.TypeLevelChangeDisc:
                    UnPackTypeLevelChangeDiscovery(pbaObject, fileData);
                    break;
                case InfoLevel.ItemLevelChangeDisc:
                    UnPackItemLevelChangeDiscovery(pbaObject, fileData);
                    break;
                case InfoLevel.CodeplugData:
                    UnPackCodeplugData(pbaObject, fileData);
                    break;
            }

            return pbaObject;
        }

      

        /// <summary>
        /// Reads records from HeaderLength up to the CRC. Each record starts with a type value; if
        /// it equals PartIdMarker, the next PartIdLength bytes name the partition for the records
        /// that follow, otherwise a counter comes next. A body with no bytes at all throws instead
        /// of giving an empty list.
        /// </summary>
        private static void UnPackTypeLevelChangeDiscovery(PbaObject pbaObject, byte[] fileData)
        {
            int lenthOfDataWithoutCrc32 = fileData.Length - CommFileConstants.Crc32Length;

            // Total length decrease 4 bytes for CRC32. 
            if (lenthOfDataWithoutCrc32 <= CommFileConstants.HeaderLength)
            {
                throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
            }
            List<TypeLevelChangeDiscovery> typeLevelList = new List<TypeLevelChangeDiscovery>();

            int lastPointIndex = CommFileConstants.HeaderLength;
            byte currentPartitionNumber = 0;
            while (lastPointIndex < lenthOfDataWithoutCrc32)
            {
                // Every field is checked against the CRC boundary before Utilities reads it, so a
                // truncated record reports CommonFileInvalidCodeplugDataLength.
                if (lastPointIndex + CommFileConstants.IshTypeLength > lenthOfDataWithoutCrc32)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                }
                ushort IshType = Utilities.ToUInt16(fileData, lastPointIndex);
                lastPointIndex += CommFileConstants.IshTypeLength;

                if (IshType == CommFileConstants.PartIdMarker)
                {
                    if (lastPointIndex + CommFileConstants.PartIdLength > lenthOfDataWithoutCrc32)
                    {
                        throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                    }
                    // Only the first byte of the partition field is kept.
                    currentPartitionNumber = fileData[lastPointIndex];
                    lastPointIndex += CommFileConstants.PartIdLength;
                }
                else
                {
                    if (lastPointIndex + CommFileConstants.CounterLength > lenthOfDataWithoutCrc32)
                    {
                        throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                    }
                    TypeLevelChangeDiscovery typdiscovery = new TypeLevelChangeDiscovery();

                    // Records before any marker get partition 0.
                    typdiscovery.IshPartition = currentPartitionNumber;
                    typdiscovery.IshType = IshType;

                    typdiscovery.Counter = Utilities.ToUInt32(fileData, lastPointIndex);
                    lastPointIndex += CommFileConstants.CounterLength;

                    typeLevelList.Add(typdiscovery);
                }
            }

            // The parsed list is handed to the codeplug data in file order.
            pbaObject.CodeplugData.SetTypeCounters(typeLevelList);
        }

        /// <summary>
        /// Same layout as the type-level parser, except that each non-marker record carries an ID
        /// of IshIDLength bytes between the type and the counter.
        /// </summary>
        private static void UnPackItemLevelChangeDiscovery(PbaObject pbaObject, byte[] fileData)
        {
            int lenthOfDataWithoutCrc32 = fileData.Length - CommFileConstants.Crc32Length;

            // Total length decrease 4 bytes for CRC32. 
            if (lenthOfDataWithoutCrc32 <= CommFileConstants.HeaderLength)
            {
                throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
            }
            List<ItemLevelChangeDiscovery> itemLevelList = new List<ItemLevelChangeDiscovery>();

            int lastPointIndex = CommFileConstants.HeaderLength;
            byte currentPartitionNumber = 0;
            while (lastPointIndex < lenthOfDataWithoutCrc32)
            {
                if (lastPointIndex + CommFileConstants.IshTypeLength > lenthOfDataWithoutCrc32)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                }
                ushort IshType = Utilities.ToUInt16(fileData, lastPointIndex);
                lastPointIndex += CommFileConstants.IshTypeLength;

                if (IshType == CommFileConstants.PartIdMarker)
                {
                    if (lastPointIndex + CommFileConstants.PartIdLength > lenthOfDataWithoutCrc32)
                    {
                        throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                    }
                    currentPartitionNumber = fileData[lastPointIndex];
                    lastPointIndex += CommFileConstants.PartIdLength;
                }
                else
                {
                    ItemLevelChangeDiscovery itemDiscovery = new ItemLevelChangeDiscovery();

                    // The ID and the counter are checked together before either is read, so a
                    // record cut anywhere inside them is rejected.
                    if (lastPointIndex + CommFileConstants.IshIDLength + CommFileConstants.CounterLength > lenthOfDataWithoutCrc32)
                    {
                        throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                    }

                    itemDiscovery.IshPartition = currentPartitionNumber;
                    itemDiscovery.IshType = IshType;
                    itemDiscovery.IshID = Utilities.ToUInt16(fileData, lastPointIndex);
                    lastPointIndex += CommFileConstants.IshIDLength; //index bytes

                    itemDiscovery.Counter = Utilities.ToUInt32(fileData, lastPointIndex);
                    lastPointIndex += CommFileConstants.CounterLength;//bytes value.

                    itemLevelList.Add(itemDiscovery);
                }
            }

            pbaObject.CodeplugData.SetIDCounters(itemLevelList);
        }

        /// <summary>
        /// Parses the layout written by PackCodeplugData: optional FF FF partition markers, each
        /// followed by items of type, ID, size and data, up to the CRC. A body with no bytes gives
        /// an empty collection.
        /// </summary>
        private void UnPackCodeplugData(PbaObject pbaObject, byte[] fileData)
        {
            int fileLength = fileData.GetLength(0);

            IshItemCollection itemlist = new IshItemCollection();

            byte currentPartition = 0;
            int lastPointIndex = CommFileConstants.HeaderLength;
            while (lastPointIndex < fileLength - CommFileConstants.Crc32Length)
            {
                // At least four bytes, a marker and its number or the start of an item, must
                // remain before the first two bytes are inspected.
                if (lastPointIndex + 2 + 2 > fileLength - CommFileConstants.Crc32Length)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                }
                if (fileData[lastPointIndex] == 0xFF && fileData[lastPointIndex + 1] == 0xFF)
                {
                    //Skip the partition number flag.
                    lastPointIndex += 2;
                    byte partitionLower = fileData[lastPointIndex];
                    lastPointIndex++;
                    byte partitionUpper = fileData[lastPointIndex];
                    lastPointIndex++;
                    // The upper byte is shifted in, but the cast to byte keeps only the lower
                    // byte: bytes 02 01 give 0x0102, then 2.
                    currentPartition = (byte)((partitionUpper << 8) | partitionLower);
                    // A marker at the very end, or one directly followed by another marker,
                    // restarts the loop; otherwise the item after it is read in this same pass.
                    if (lastPointIndex == fileLength - CommFileConstants.Crc32Length
                        || (fileData[lastPointIndex] == 0xFF && fileData[lastPointIndex + 1] == 0xFF))
                    {
                        continue;
                    }
                }

                // Type, ID and size need six bytes before the CRC.
                if (lastPointIndex + 2 + 2 + 2 > fileLength - CommFileConstants.Crc32Length)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidCodeplugDataLength.ToString());
                }

                IshHeader ishHeader = new IshHeader();
                //Extract IshHeader
                byte lower;
                byte uppper;
                lower = fileData[lastPointIndex];
                lastPointIndex++;
                uppper = fileData[lastPointIndex];
                lastPointIndex++;
                // Each field is read low byte first: bytes 34 12 give 0x1234.
                ishHeader.IshType = (ushort)((uppper << 8) | lower);
                lower = fileData[lastPointIndex];
                lastPointIndex++;
                uppper = fileData[lastPointIndex];
                lastPointIndex++;
                ishHeader.IshID = (ushort)((uppper << 8) | lower);

                IshItem ishItem = new IshItem();

                lower = fileData[lastPointIndex];
                lastPointIndex++;
                uppper = fileData[lastPointIndex];
                lastPointIndex++;
                // Built from two bytes, so ItemSize ranges from 0 to 65535.
                ishItem.ItemSize = (uppper << 8) | lower;

                // Data running past the CRC boundary is reported as an item length error, not a
                // codeplug length error.
                if (lastPointIndex + ishItem.ItemSize > fileLength - CommFileConstants.Crc32Length)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidItemDataLength.ToString());
                }

                byte[] dataArray = new byte[ishItem.ItemSize];
                Array.Copy(fileData, lastPointIndex, dataArray, 0, ishItem.ItemSize);
                ishItem.Data = dataArray;
                // Reverses the swap done in PackCodeplugData; items of 0 or 1 bytes are left as
                // they are.
                if (!IsCrcBigEndian && ishItem.ItemSize >= 2)
                {
                    byte temp = ishItem.Data[ishItem.Data.Length - 1];
                    ishItem.Data[ishItem.Data.Length - 1] = ishItem.Data[ishItem.Data.Length - 2];
                    ishItem.Data[ishItem.Data.Length - 2] = temp;
                }

                // For partition 0, PartitionNumber is not assigned and keeps whatever value
                // IshHeader starts with.
                if (currentPartition != 0)
                {
                    ishHeader.PartitionNumber = currentPartition;
                }

                //Add to the container
                itemlist.Add(ishHeader, ishItem);

                // Moves past the data to the next marker or item header.
                lastPointIndex += ishItem.ItemSize;
            }

            // The collection is handed to the PbaObject in file order.
            pbaObject.SetCodeplug(itemlist);
        }
        #endregion
    }
}
