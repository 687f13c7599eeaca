/*
 * Srecord turns S-record text into merged data records and writes records back out as S-record
 * lines. On load, ParseLine checks each line and extracts its type, address and data. Contiguous
 * data of one type collects in a buffer, and FlushBlock turns that buffer into an SrecData
 * whenever the run breaks. Writing is static and independent of DataRecords: it splits each record
 * into lines through FormatLine, which uses the same AddressLength table and checksum rule as the
 * parser, so written files load back. DataRecords is the only state; it is cleared at the start of
 * every load and by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.EncryptDecryptStreamHelper;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Reads and writes S-record files. Contiguous data lines are joined into records of at
    /// most the block size given to LoadSrecordData; S7/S8/S9 start-address lines become records
    /// without data; S0 header and S5/S6 count lines are skipped.
    /// </summary>
    public class Srecord : IDisposable
    {
        /// <summary>
        /// Only limits written lines; loading accepts data lines of any length the count byte
        /// allows.
        /// </summary>
        private const int BytesPerLine = 32;

        public Srecord()
        {
            DataRecords = new SrecDataCollection();
        }

        public SrecDataCollection DataRecords { get; private set; }

        /// <summary>
        /// Loads the file's records, joining contiguous data of one record type up to blockSize
        /// bytes per record; an encrypted file is read through the application's decrypting
        /// stream. A line with a bad checksum or length fails the load.
        /// </summary>
        public void LoadSrecordData(string filePath, int blockSize, bool encrypted)
        {
            DataRecords.Clear();
            using (Stream stream = encrypted
                ? EnDecryptStreamHelper.Instance.CreateCryptoFlStream(filePath, FileAccess.Read)
                : new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
            {
                // The S0 starting type is never emitted, because FlushBlock ignores an empty
                // block.
                SrecType blockType = SrecType.S0;
                uint blockAddress = 0;
                List<byte> block = new List<byte>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    SrecType type;
                    uint address;
                    byte[] data = ParseLine(line, out type, out address);
                    if (type == SrecType.S1 || type == SrecType.S2 || type == SrecType.S3)
                    {
                        // Example with blockSize 256: a 32-byte S1 block at 0x1000 is followed by
                        // 16 bytes at 0x1020. The line joins, since 0x1000 + 32 = 0x1020 and 48 <=
                        // 256. A gap, a type change or overflow of blockSize starts a new record
                        // instead.
                        bool joins = block.Count > 0 && type == blockType && address == blockAddress + (uint)block.Count
                            && block.Count + data.Length <= blockSize;
                        if (!joins)
                        {
                            FlushBlock(blockType, blockAddress, block);
                            blockType = type;
                            blockAddress = address;
                        }

                        block.AddRange(data);
                    }
                    else if (type == SrecType.S7 || type == SrecType.S8 || type == SrecType.S9)
                    {
                        // Flushing first keeps pending data ahead of the start-address record, in
                        // file order.
                        FlushBlock(blockType, blockAddress, block);
                        DataRecords.Add(new SrecData(0, address, null, type));
                    }
                }

                // Emits data still pending when the file has no start record or has data after it.
                FlushBlock(blockType, blockAddress, block);
            }
        }

        /// <summary>
        /// Writes the records as S-record lines of up to 32 data bytes, each data line with the
        /// narrowest address (S1, S2 or S3) its address range fits, after an S0 header; start-address
        /// records keep their type, and an S7 start address of 0 ends a file that has none.
        /// </summary>
        public static void WriteRecordsToFile(SrecDataCollection records, string filePath)
        {
            using (StreamWriter writer = new StreamWriter(filePath, false, Encoding.ASCII))
            {
                // The S0 header carries the ASCII bytes of "HDR" at address 0.
                writer.WriteLine(FormatLine(SrecType.S0, 0, Encoding.ASCII.GetBytes("HDR")));
                bool hasStart = false;
                foreach (SrecData record in records)
                {
                    byte[] data = record.GetData();
                    if (record.Type == SrecType.S7 || record.Type == SrecType.S8 || record.Type == SrecType.S9)
                    {
                        writer.WriteLine(FormatLine(record.Type, record.Address, new byte[0]));
                        hasStart = true;
                        continue;
                    }

                    // The line count is bounded by the smaller of DataLen and the array length, so
                    // a record with null data writes no lines.
                    int length = (int)Math.Min(record.DataLen, data == null ? 0u : (uint)data.Length);
                    for (int offset = 0; offset < length; offset += BytesPerLine)
                    {
                        int count = Math.Min(BytesPerLine, length - offset);
                        uint address = record.Address + (uint)offset;
                        // The sum is taken in ulong so that a line ending at the top of the 32-bit
                        // space cannot wrap.
                        ulong end = (ulong)address + (ulong)count - 1;
                        // Example: 32 bytes at 0xFFF0 end at 0x1000F, which is above 0xFFFF, so
                        // the line is written as S2.
                        SrecType type = end <= 0xFFFF ? SrecType.S1 : end <= 0xFFFFFF ? SrecType.S2 : SrecType.S3;
                        writer.WriteLine(FormatLine(type, address, data.Skip(offset).Take(count).ToArray()));
                    }
                }

                if (!hasStart)
                {
                    writer.WriteLine(FormatLine(SrecType.S7, 0, new byte[0]));
                }
            }
        }

        private void FlushBlock(SrecType type, uint address, List<byte> block)
        {
            if (block.Count > 0)
            {
                DataRecords.Add(new SrecData((uint)block.Count, address, block.ToArray(), type));
                block.Clear();
            }
        }

        /// <summary>
        /// Address width in bytes: S2 and S8 use 3, S3 and S7 use 4, and every other type uses 2.
        /// </summary>
        private static int AddressLength(SrecType type)
        {
            switch (type)
            {
                case SrecType.S2:
                case SrecType.S8:
                    return 3;
                case SrecType.S3:
                case SrecType.S7:
                    return 4;
                default:
                    return 2;
            }
        }

        private static byte[] ParseLine(string line, out SrecType type, out uint address)
        {
            // After the "S" and the type digit, the line is hex pairs, so its length must be even
            // and at least 4.
            if (line.Length < 4 || line[0] != 'S' || line.Length % 2 != 0)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
            }

            type = (SrecType)(line[1] - '0');
            byte[] bytes = new byte[(line.Length - 2) / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(line.Substring(2 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            int addressLength = AddressLength(type);
            // Three checks apply. The count byte must equal the number of bytes after it (address,
            // data, checksum). The line must hold an address and a checksum. The checksum must be
            // the complement of the low byte of the sum of all other bytes. Example: bytes 04 12
            // 34 56 sum to 0xA0, so the checksum is 0x5F.
            if (bytes[0] != bytes.Length - 1 || bytes.Length < addressLength + 2
                || (byte)~bytes.Take(bytes.Length - 1).Aggregate(0, (sum, b) => sum + b) != bytes[bytes.Length - 1])
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
            }

            address = 0;
            for (int i = 0; i < addressLength; i++)
            {
                // The address is big-endian, taken from the bytes after the count.
                address = (address << 8) | bytes[1 + i];
            }

            // The data is everything between the address and the checksum; it can be empty.
            return bytes.Skip(1 + addressLength).Take(bytes.Length - 2 - addressLength).ToArray();
        }

        private static string FormatLine(SrecType type, uint address, byte[] data)
        {
            int addressLength = AddressLength(type);
            // The count byte covers the address, the data and one checksum byte.
            List<byte> bytes = new List<byte> { (byte)(addressLength + data.Length + 1) };
            for (int i = addressLength - 1; i >= 0; i--)
            {
                bytes.Add((byte)(address >> (8 * i)));
            }

            bytes.AddRange(data);
            // Same checksum rule that ParseLine verifies.
            bytes.Add((byte)~bytes.Aggregate(0, (sum, b) => sum + b));
            // BitConverter gives uppercase hex pairs joined by dashes; stripping the dashes yields
            // the record text.
            return "S" + (int)type + BitConverter.ToString(bytes.ToArray()).Replace("-", string.Empty);
        }

        /// <summary>
        /// No stream outlives LoadSrecordData, so disposing only drops the loaded records.
        /// </summary>
        public void Dispose()
        {
            DataRecords.Clear();
        }
    }
}
