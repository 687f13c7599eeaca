using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.SequenceManager;

namespace IshUpgradeUtility
{
    /// <summary>
    /// Reads PSDT and partition dumps (S-record files).
    /// The PSDT starts with "PHDR"; byte 0x1B is the active-partition flag, bytes 0x1C-0x1F the
    /// number of entries (big-endian), and 16-byte entries follow from 0x20: a 4-letter partition
    /// name, its start and end offsets (big-endian) and 4 reserved bytes. A name ending in 'X'
    /// (the active copy, e.g. "CPGX") matches the first entry with the same first three letters.
    /// A partition dump holds ISH items one after another (type, ID and length, big-endian, then
    /// the data) up to type 0xFFFF; serial numbers are the items of type 0x0001.
    /// </summary>
    public class IshHelper : IIshHelper, IDisposable
    {
        private const int EntriesOffset = 0x20;
        private const int EntrySize = 16;
        private const ushort SerialNumberIshType = 0x0001;
        private static readonly byte[] PsdtMagic = Encoding.ASCII.GetBytes("PHDR");

        private readonly Dictionary<string, byte[]> partitions = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        public void ProcessPartition(string psdtFile, out ulong memoryPartStart, out ulong memoryPartEnd, string partName)
        {
            byte[] psdt = LoadData(psdtFile);
            if (psdt.Length < EntriesOffset || !psdt.Take(4).SequenceEqual(PsdtMagic))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidImageType);
            }

            int count = (int)ReadUInt32(psdt, 0x1C);
            int match = -1;
            for (int i = 0; i < count && EntriesOffset + (i + 1) * EntrySize <= psdt.Length; i++)
            {
                string name = Encoding.ASCII.GetString(psdt, EntriesOffset + i * EntrySize, 4);
                bool active = partName.Length == 4 && partName[3] == 'X' && name.StartsWith(partName.Substring(0, 3), StringComparison.Ordinal);
                if (name == partName || (active && match < 0))
                {
                    match = i;
                    if (name == partName)
                    {
                        break;
                    }
                }
            }

            if (match < 0)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.InvalidImageType);
            }

            memoryPartStart = ReadUInt32(psdt, EntriesOffset + match * EntrySize + 4);
            memoryPartEnd = ReadUInt32(psdt, EntriesOffset + match * EntrySize + 8);
        }

        public void PutFileIntoIsh(string fileName, string partName, int partitionKind)
        {
            partitions[partName] = LoadData(fileName);
        }

        public ArrayList ReadSerialNumber()
        {
            ArrayList serialNumbers = new ArrayList();
            byte[] seca;
            if (!partitions.TryGetValue("SECA", out seca))
            {
                return serialNumbers;
            }

            int offset = 0;
            while (offset + 6 <= seca.Length)
            {
                ushort type = (ushort)((seca[offset] << 8) | seca[offset + 1]);
                int length = (seca[offset + 4] << 8) | seca[offset + 5];
                if (type == 0xFFFF || offset + 6 + length > seca.Length)
                {
                    break;
                }

                if (type == SerialNumberIshType)
                {
                    serialNumbers.Add(Encoding.ASCII.GetString(seca, offset + 6, length).TrimEnd('\0', ' '));
                }

                offset += 6 + length;
            }

            return serialNumbers;
        }

        private static byte[] LoadData(string srecFile)
        {
            using (Srecord srec = new Srecord())
            {
                srec.LoadSrecordData(srecFile, int.MaxValue, false);
                SrecData first = srec.DataRecords.FirstOrDefault(r => r.DataLen > 0);
                return first == null ? new byte[0] : first.GetData();
            }
        }

        private static uint ReadUInt32(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
        }

        public void Dispose()
        {
            partitions.Clear();
        }
    }
}
