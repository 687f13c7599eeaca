using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Firmware and codeplug-partition images of PCR radios in boot mode: reads memory ranges (the
    /// PSDT partition table first) into S-record files, and writes images into RAM and commits them
    /// to flash through the boot operations. Derived managers change how memory is read and how
    /// the images are sent (remote programming, Matrix repeaters).
    /// </summary>
    public class PcrDeviceUpdateBootSequencer : PcrCpsSequenceManager, IFlashSequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// Largest data payload the boot operations place in RAM.
        /// </summary>
        protected int m_maxDataPayload;

        public PcrDeviceUpdateBootSequencer(IMessageExecutor messageExecutor, int maxDataPayload, IRadioCommand ioController, IIshHandler ishHandler)
            : base(messageExecutor, maxDataPayload, ioController, ishHandler)
        {
            m_maxDataPayload = PcrConstants.MAX_DATA_OBJECT_SIZE;
            BootOperations = new PcrBootOperations(messageExecutor, m_maxDataPayload);
        }

        protected PcrBootOperations BootOperations { get; set; }

        /// <summary>
        /// Set when a second (remote) board answers, so images go to both.
        /// </summary>
        protected bool IsDualDevice { get; set; }

        public void ValidateUpdate()
        {
            throw new GeneralException(GeneralErrorCode.NotSupport);
        }

        public virtual bool WriteRamdownloader(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                throw new GeneralException(GeneralErrorCode.InvalidPath);
            }

            BootOperations.WriteRamDownloader(filepath, ProgressIndicator);
            return true;
        }

        public virtual void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation)
        {
            throw new GeneralException(GeneralErrorCode.NotSupport);
        }

        /// <summary>
        /// Refused on low battery; otherwise the images are written and committed.
        /// </summary>
        public virtual void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            if (DeviceInfoFetcher.GetDeviceInfo<bool>(DeviceInfoField.IsLowBattery))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.LowBatteryError);
            }

            UpgradeFWCP(pbaObject);
        }

        /// <summary>
        /// Writes the pre-update images, or the update images when there are none, into RAM,
        /// commits them to flash and resets the radio.
        /// </summary>
        protected virtual void UpgradeFWCP(PbaObject updateData)
        {
            List<RadioImage> images = updateData.PreUpdateData != null && updateData.PreUpdateData.MemoryImages.Any()
                ? updateData.PreUpdateData.MemoryImages
                : updateData.UpdateData.MemoryImages;
            if (images.Any(image => string.IsNullOrEmpty(image.FilePath)))
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }

            ArrayList ramAddresses = new ArrayList();
            ArrayList flashAddresses = new ArrayList();
            ArrayList sizes = new ArrayList();
            List<RamDataObjectInfo> ramData = new List<RamDataObjectInfo>();
            ProgressInfoObject progressData = new ProgressInfoObject { endScope = 90, percentPerOperation = 90 / Math.Max(1, images.Count) };
            List<PCRImageFileInfo> files = images.Select(image => new PCRImageFileInfo(image)).ToList();

            if (IsDualDevice)
            {
                BootOperations.BootDuplicateSetup();
            }

            BootOperations.WriteFiles(files, ref ramAddresses, ref flashAddresses, ref sizes, ref ramData, false, 0, progressData, ProgressIndicator);
            ProgressIndicator?.SetCurrentScope(90, 100);
            BootOperations.BootCommit(
                RamDataObjectInfo.ConvertToUintArray(ramAddresses),
                RamDataObjectInfo.ConvertToUintArray(flashAddresses),
                RamDataObjectInfo.ConvertToUintArray(sizes),
                BootCommitFunctionType.Commit,
                ProgressIndicator);

            if (IsDualDevice)
            {
                BootOperations.BootDuplicateDisable();
            }

            BootOperations.ResetRadioNormal();
            ProgressIndicator?.UpdateProgress(1, ProgressStatus.UpgradeFWCPDone);
        }

        /// <summary>
        /// Reads each image's address range into its file; a PSDT image is read from the PSDT's
        /// place.
        /// </summary>
        public virtual UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            if (images == null)
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }

            List<RadioImage> memoryImages = images.MemoryImages;
            foreach (PcrMemoryImage image in memoryImages)
            {
                IProgressIndicator share = new IteratedProgressIndicator(ProgressIndicator, 1.0 / memoryImages.Count);
                if (image.FileType == RadioImage.UpdateFileType.PSDT || image.FileType == RadioImage.UpdateFileType.PSDTFile)
                {
                    ReadPSDT(image, share);
                }
                else
                {
                    ReadMemory(image.FileType.ToString(), image.StartAddress, image.EndAddress, image.FilePath, share);
                }
            }

            ProgressIndicator?.UpdateProgress(1, ProgressStatus.ReadingImageCompleted);
            return images;
        }

        /// <summary>
        /// Reads the inclusive address range into an S-record file.
        /// </summary>
        protected virtual void ReadMemory(string fileID, int startAddress, int endAddress, string filePath, IProgressIndicator ProgressIndicator)
        {
            BootOperations.ReadMemory(startAddress, endAddress, filePath, ProgressIndicator);
        }

        /// <summary>
        /// Reads the active partition table (PSDT) into the image's file and sets its range.
        /// </summary>
        protected void ReadPSDT(PcrMemoryImage psdtImage, IProgressIndicator progressIndicator)
        {
            psdtImage.StartAddress = (int)PcrConstants.PSDT_START_ADDRESS;
            psdtImage.EndAddress = (int)PcrConstants.PSDT_END_ADDRESS;
            ReadMemory(PcrConstants.ACTIVE_PSDT, psdtImage.StartAddress, psdtImage.EndAddress, psdtImage.FilePath, progressIndicator);
        }

        /// <summary>
        /// The memory range of a partition, from the radio's partition table, in the radio's
        /// virtual memory.
        /// </summary>
        protected void GetPtnStartEndAddress(string partitionId, ref uint startAddress, ref uint endAddress)
        {
            PcrMemoryImage psdt = new PcrMemoryImage { FileType = RadioImage.UpdateFileType.PSDT, FilePath = Path.GetTempFileName() };
            try
            {
                ReadPSDT(psdt, null);
                using (IshUpgradeUtility.IshHelper ishHelper = new IshUpgradeUtility.IshHelper())
                {
                    ulong start;
                    ulong end;
                    ishHelper.ProcessPartition(psdt.FilePath, out start, out end, partitionId);
                    startAddress = (uint)(start + PcrConstants.VIR_MEM_OFFSET);
                    endAddress = (uint)(end + PcrConstants.VIR_MEM_OFFSET);
                }
            }
            finally
            {
                File.Delete(psdt.FilePath);
            }
        }
    }
}
