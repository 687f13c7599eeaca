using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.EncryptDecryptStreamHelper;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// The boot-mode operations of a PCR radio on top of PcrBootExecutor: the RAM downloader,
    /// memory reads into S-record files, image writes into RAM followed by the boot commit that
    /// moves them to flash, the remote (second board) connection and duplicate mode, and PSDT
    /// access. Matrix repeaters bootload over USB with short, delayed write packets.
    /// </summary>
    public class PcrBootOperations
    {
        protected readonly PcrBootExecutor bootExecutor;
        protected readonly int maxDataPayload;
        private readonly bool delayedBootload;

        public PcrBootOperations(IMessageExecutor msgExecutor, int maxDataPayload, bool delayedBootload = false)
        {
            bootExecutor = new PcrBootExecutor(msgExecutor);
            this.maxDataPayload = maxDataPayload;
            this.delayedBootload = delayedBootload;
        }

        private int WritePacketSize
        {
            get { return delayedBootload ? PcrConstants.MAX_WRITE_PACKET_SIZE_FOR_MATRIX_REP_BOOTLOADING : PcrConstants.MAX_WRITE_PACKET_SIZE; }
        }

        /// <summary>
        /// Unlocks the radio, loads the RAM downloader (an S-record file, kept encrypted or not)
        /// into RAM and jumps to its start address.
        /// </summary>
        public void WriteRamDownloader(string filePath, IProgressIndicator progressIndicator)
        {
            bootExecutor.Unlock();
            using (Srecord srec = new Srecord())
            {
                srec.LoadSrecordData(filePath, int.MaxValue, EnDecryptStreamHelper.Instance.IsEncryptedByMe(filePath));
                List<SrecData> data = srec.DataRecords.Where(r => r.DataLen > 0).ToList();
                SrecData start = srec.DataRecords.FirstOrDefault(r => r.DataLen == 0);
                if (data.Count == 0 || start == null)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
                }

                foreach (SrecData record in data)
                {
                    WriteMemory((int)record.Address, record.GetData(), null, new IteratedProgressIndicator(progressIndicator, 1.0 / data.Count));
                }

                bootExecutor.BootJumpExecution(start.Address);
            }
        }

        public void ResetRadioBoot()
        {
            bootExecutor.ResetRadioBoot();
        }

        /// <summary>
        /// Reads the inclusive address range into an S-record file of one record.
        /// </summary>
        public void ReadMemory(int startAddress, int endAddress, string filePath, IProgressIndicator progressIndicator)
        {
            byte[] data = bootExecutor.ReadMemory64KBlocks(startAddress, endAddress, progressIndicator);
            SrecDataCollection records = new SrecDataCollection();
            records.Add(new SrecData((uint)data.Length, (uint)startAddress, data, SrecType.DataRecord16));
            WriteRecordsToFile(records, filePath);
        }

        /// <summary>
        /// Writes each image's data records into RAM one after the other and records, per record,
        /// its RAM address, flash address and size for the boot commit. A subsequent update (the
        /// second write of a dual-board update) places its records after the RAM already used.
        /// </summary>
        internal virtual void WriteFiles(List<PCRImageFileInfo> imageFileInfoList, ref ArrayList ramAddressArray, ref ArrayList flashAddressArray, ref ArrayList payloadSizeArray, ref List<RamDataObjectInfo> repeaterDataObjectsFlashed, bool dualBrick, int fileCount, ProgressInfoObject progressData, IProgressIndicator ProgressIndicator)
        {
            uint ramAddress = PcrConstants.RAM_START_ADDRESS;
            if (dualBrick)
            {
                ramAddress += (uint)repeaterDataObjectsFlashed.Sum(d => d.NumBytes);
            }

            foreach (PCRImageFileInfo image in imageFileInfoList)
            {
                using (Srecord srec = LoadValidateSrecFile(image.ImageFilePath))
                {
                    foreach (SrecData record in srec.DataRecords.Where(r => r.DataLen > 0))
                    {
                        if (ramAddress - PcrConstants.RAM_START_ADDRESS + record.DataLen > maxDataPayload)
                        {
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.BufferOverflow);
                        }

                        WriteMemory((int)ramAddress, record.GetData(), progressData, ProgressIndicator);
                        ramAddressArray.Add(ramAddress);
                        flashAddressArray.Add(record.Address);
                        payloadSizeArray.Add(record.DataLen);
                        repeaterDataObjectsFlashed.Add(new RamDataObjectInfo(ramAddress, (int)record.DataLen, record.Address));
                        ramAddress += record.DataLen;
                    }
                }
            }
        }

        private void WriteMemory(int address, byte[] data, ProgressInfoObject progressData, IProgressIndicator progressIndicator)
        {
            if (delayedBootload)
            {
                bootExecutor.ReconfigureWriteForDelayedBootload();
            }

            try
            {
                bootExecutor.WriteMemory64KBlocks(address, data.Length, data, progressData, progressIndicator, WritePacketSize);
            }
            finally
            {
                if (delayedBootload)
                {
                    bootExecutor.ReconfigureWriteForNormalCommunication();
                }
            }
        }

        internal virtual void BootCommit(uint[] RamAddressArray, uint[] FlashAddressArray, uint[] PayloadSizeArray, BootCommitFunctionType FPGAType, IProgressIndicator ProgressIndicator)
        {
            if (!bootExecutor.BootCommit(RamAddressArray, FlashAddressArray, PayloadSizeArray, FPGAType, ProgressIndicator))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.SvcRpmfliWriteFailed);
            }
        }

        internal virtual void ResetRadioNormal()
        {
            bootExecutor.ResetRadioNormal();
        }

        internal virtual ushort DiscoverRemoteDevice()
        {
            return bootExecutor.DiscoverRemoteDevice();
        }

        internal virtual void RemoteConnect(ushort deviceID)
        {
            bootExecutor.RemoteConnect(deviceID);
        }

        internal virtual void RemoteDisconnect()
        {
            bootExecutor.RemoteDisconnect();
        }

        /// <summary>
        /// Duplicate mode: what is written to the connected board is also written to the remote one.
        /// </summary>
        internal virtual void BootDuplicateSetup()
        {
            bootExecutor.RemoteDuplicateSetup(RemoteDuplicateFunctionType.Enable);
        }

        internal virtual void BootDuplicateDisable()
        {
            bootExecutor.RemoteDuplicateSetup(RemoteDuplicateFunctionType.Disable);
        }

        /// <summary>
        /// Sends a PSDT access; the status is what the radio answers with.
        /// </summary>
        public void PsdtAccess(PsdtAccessAction action, string psdtSrcSectionId, string psdtTgtSectionId, ref uint status)
        {
            status = bootExecutor.PsdtAccess(action, psdtSrcSectionId, psdtTgtSectionId);
        }

        /// <summary>
        /// Loads an image's S-record file; a missing path or a file without records is refused.
        /// </summary>
        protected virtual Srecord LoadValidateSrecFile(string srecFile)
        {
            if (string.IsNullOrEmpty(srecFile) || !File.Exists(srecFile))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
            }

            Srecord srec = new Srecord();
            srec.LoadSrecordData(srecFile, maxDataPayload, EnDecryptStreamHelper.Instance.IsEncryptedByMe(srecFile));
            if (srec.DataRecords.Count == 0)
            {
                srec.Dispose();
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_INVALID_SRECFILE);
            }

            return srec;
        }

        protected void WriteRecordsToFile(SrecDataCollection records, string filePath)
        {
            Srecord.WriteRecordsToFile(records, filePath);
        }
    }
}
