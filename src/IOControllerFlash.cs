using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// The firmware flashing steps of an Astro flashport upgrade over XCMP: the radio update
    /// control queries (active partition, background eraser, validation), the transfer of a
    /// component's S-records into radio memory, and the copy of the active firmware partition to
    /// the inactive one.
    /// </summary>
    public class IOControllerFlash
    {
        /// <summary>
        /// Header of a memory write: opcode, address and byte count.
        /// </summary>
        private const int WriteMemoryHeaderSize = 8;

        private const int EraserPollInterval = 200;
        private static readonly TimeSpan EraserTimeout = TimeSpan.FromMinutes(10);

        private readonly IMessageExecutor m_RcmpWrapper;
        private readonly int m_MaxPacketSize;

        public IOControllerFlash(IMessageExecutor rcmpWrapper, int maxPacketSize)
        {
            m_RcmpWrapper = rcmpWrapper;
            m_MaxPacketSize = maxPacketSize;
        }

        /// <summary>
        /// Sends a radio update control action and gives back the value the radio answers with.
        /// </summary>
        public SequenceManagerResult RadioUpdateControl(byte action, ref byte response)
        {
            XcmpRadioUpdateControl control = new XcmpRadioUpdateControl((UpdateControlAction)action);
            m_RcmpWrapper.SendAndReceiveMessage(control);
            if (control.ReplyResult != RcmpReplyResult.Success)
            {
                TraceLogger.Instance.WriteError("Radio update control {0} answered {1}", (UpdateControlAction)action, control.ReplyResult);
                return SequenceManagerResult.RES_RETURN_STATUS_FAILED;
            }
            response = control.Value;
            return SequenceManagerResult.RES_RETURN_STATUS_OK;
        }

        /// <summary>
        /// The firmware partition the radio runs (0 the first, A; otherwise the second, B), asked
        /// with the given update control action.
        /// </summary>
        public byte GetActivePartition(byte action)
        {
            byte partition = 0;
            if (RadioUpdateControl(action, ref partition) != SequenceManagerResult.RES_RETURN_STATUS_OK)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioUpdateFail);
            }
            return partition;
        }

        /// <summary>
        /// Waits for the radio's background flash eraser, reporting the percent erased, until it
        /// reaches 100.
        /// </summary>
        public void PollBackgroundEraser(Action<double> progress)
        {
            Stopwatch elapsed = Stopwatch.StartNew();
            while (true)
            {
                byte percent = 0;
                if (RadioUpdateControl((byte)UpdateControlAction.UpdateStatus, ref percent) != SequenceManagerResult.RES_RETURN_STATUS_OK)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioUpdateFail);
                }
                progress(Math.Min((int)percent, 100));
                if (percent >= 100)
                {
                    return;
                }
                if (elapsed.Elapsed > EraserTimeout)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioUpdateFail);
                }
                Thread.Sleep(EraserPollInterval);
            }
        }

        /// <summary>
        /// Writes a component (S-record text) into radio memory in packets of at most maxPacket
        /// bytes, between the start and the end of an image transfer; the start tells the radio
        /// whether the image affects its EEPROM. Progress goes from 0 to 1.
        /// </summary>
        public void FlashComponent(string compData, bool affectsEEPROM, int maxPacket, Action<double> progress)
        {
            SRecord records = new SRecord();
            if (string.IsNullOrEmpty(compData)
                || !records.LoadFromPlainContentStream(new MemoryStream(Encoding.ASCII.GetBytes(compData))))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
            }
            MemoryImage image = records.Image;

            SendUpdateControl(new XcmpRadioUpdateControl(UpdateControlAction.StartImageTransferOperation, affectsEEPROM ? (byte)1 : (byte)0));

            int packetData = Math.Max(1, (maxPacket > 0 ? maxPacket : m_MaxPacketSize) - WriteMemoryHeaderSize);
            double total = image.Size;
            double written = 0;
            for (int i = 0; i < image.Count; i++)
            {
                IMemoryUnit unit = image[i];
                uint address = Convert.ToUInt32(unit.Address);
                for (int offset = 0; offset < unit.Data.Length; offset += packetData)
                {
                    int count = Math.Min(packetData, unit.Data.Length - offset);
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(unit.Data, offset, data, 0, count);
                    RcmpWriteMemory write = new RcmpWriteMemory(address + (uint)offset, (ushort)count, data);
                    m_RcmpWrapper.SendAndReceiveMessage(write);
                    if (write.ReplyResult != RcmpReplyResult.Success)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioUpdateFail);
                    }
                    written += count;
                    progress(written / total);
                }
            }

            SendUpdateControl(new XcmpRadioUpdateControl(UpdateControlAction.ImageWriteComplete));
        }

        /// <summary>
        /// Copies the active one of two firmware partitions (PSDT sections) onto the other.
        /// </summary>
        public SequenceManagerResult CopyActiveToInactive(string firstPartition, string secondPartition, byte activePartition)
        {
            string source = activePartition == 0 ? firstPartition : secondPartition;
            string target = activePartition == 0 ? secondPartition : firstPartition;
            XcmpPsdtAccess copy = new XcmpPsdtAccess(PsdtAccessAction.Copy, source, target);
            m_RcmpWrapper.SendAndReceiveMessage(copy);
            return copy.ReplyResult == RcmpReplyResult.Success
                ? SequenceManagerResult.RES_RETURN_STATUS_OK
                : SequenceManagerResult.RES_RETURN_STATUS_FAILED;
        }

        private void SendUpdateControl(XcmpRadioUpdateControl control)
        {
            m_RcmpWrapper.SendAndReceiveMessage(control);
            if (control.ReplyResult != RcmpReplyResult.Success)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RadioUpdateFail);
            }
        }
    }
}
