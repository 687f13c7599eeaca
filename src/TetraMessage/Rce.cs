using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// The kernel download to a Tetra radio in boot mode (its ROM code exchange), over Transport.
    /// The code names no protocol, so a plain one is used:
    /// <code>
    /// ENQ (05)                                         -> ACK (06): the boot ROM is there
    /// 'L' | address (4) | length (2) | data | check    -> ACK, or NAK (15)
    /// 'G' | entry address (4) | check                  -> ACK, and the kernel starts
    /// </code>
    /// The check byte is 0xFF less the low byte of the sum of the record's other bytes; numbers
    /// are big-endian. An image goes out unit by unit in records of at most RecordSize bytes, and
    /// the kernel starts at the address of its first unit. Replies are awaited for the pipe's
    /// receive timeout.
    /// </summary>
    public class Rce
    {
        public const byte Enq = 0x05;
        public const byte Ack = 0x06;
        public const byte Nak = 0x15;
        public const byte LoadRecord = (byte)'L';
        public const byte GoRecord = (byte)'G';

        /// <summary>
        /// The largest record: the Patriot and OMAP kernels go in records of this size.
        /// </summary>
        public const int RecordSize = 1024;

        /// <summary>
        /// The UART mini kernel runs from the boot ROM's small buffer, so it goes in smaller
        /// records.
        /// </summary>
        public const int MiniKernelRecordSize = 256;

        public ICommunicationPipe Transport { get; set; }

        /// <summary>
        /// True when the radio's boot ROM answers an ENQ with ACK.
        /// </summary>
        public bool GetAcknowledge()
        {
            return Exchange(new byte[] { Enq });
        }

        public bool DownloadImage(MemoryImage image)
        {
            return Download(image, RecordSize);
        }

        public bool DownloadUartMiniKernelImage(MemoryImage image)
        {
            return Download(image, MiniKernelRecordSize);
        }

        public bool DownloadUartPatriotKernelImage(MemoryImage image)
        {
            return Download(image, RecordSize);
        }

        private bool Download(MemoryImage image, int recordSize)
        {
            if (Transport == null || image == null || image.Count == 0)
            {
                return false;
            }

            for (int index = 0; index < image.Count; index++)
            {
                IMemoryUnit unit = image[index];
                uint address = Convert.ToUInt32(unit.Address);
                for (int offset = 0; offset < unit.Data.Length; offset += recordSize)
                {
                    int length = Math.Min(recordSize, unit.Data.Length - offset);
                    byte[] record = new byte[length + 8];
                    record[0] = LoadRecord;
                    WriteUInt32(record, 1, address + (uint)offset);
                    record[5] = (byte)(length >> 8);
                    record[6] = (byte)length;
                    Array.Copy(unit.Data, offset, record, 7, length);
                    if (!Exchange(Sealed(record)))
                    {
                        return false;
                    }
                }
            }

            byte[] go = new byte[6];
            go[0] = GoRecord;
            WriteUInt32(go, 1, Convert.ToUInt32(image[0].Address));
            return Exchange(Sealed(go));
        }

        /// <summary>
        /// Sends a record and reads the one-byte answer; true on ACK.
        /// </summary>
        private bool Exchange(byte[] record)
        {
            byte[] answer = new byte[1];
            try
            {
                Transport.SendData(record, 0, record.Length);
                int timeout = Transport.ReceiveTimeout > 0 ? Transport.ReceiveTimeout : TetraCommConstants.DEFAULT_TIMEOUT;
                return Transport.ReceiveData(answer, 0, timeout, 1) == 1 && answer[0] == Ack;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills the last byte of a record with its check byte.
        /// </summary>
        private static byte[] Sealed(byte[] record)
        {
            int sum = 0;
            for (int i = 0; i < record.Length - 1; i++)
            {
                sum += record[i];
            }
            record[record.Length - 1] = (byte)(0xFF - (sum & 0xFF));
            return record;
        }

        private static void WriteUInt32(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }
    }
}
