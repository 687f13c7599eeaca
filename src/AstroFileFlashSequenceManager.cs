/*
 * Runs a radio firmware-and-codeplug update over the RCMP link, and reads the device codeplug
 * back. For an update, OpenSession unlocks the partition, enters program mode and opens a
 * component session. UpdateDevice then writes the codeplug, flashes the upgrade-file components or
 * writes a topology image, and writes any language packs. CloseSession loads the pending session,
 * validates the firmware if it was flashed, and leaves program mode. The upgrade file, the
 * firmware flag and the step counters are instance fields shared by these methods, so calls must
 * follow this order on one instance.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.CustomException;
using Pritatro.Common.Parameters;
using CommonCommunicationError;
using GeneralError;

namespace Pritatro.Common.Communication
{
    public class AstroFileFlashSequenceManager : AstroFileSeqManager, IFlashSequenceManager, IUpdatesDeviceForFlash
    {
        /// <summary>
        /// Index of the flashing step in progress, kept as a double so that currentStep /
        /// totalStepOperations divides in floating point rather than truncating to zero.
        /// </summary>
        private double currentStep;
        /// <summary>
        /// Number of progress slots for one FlashRadioFileSystem run: the memory image count plus
        /// two.
        /// </summary>
        private int totalStepOperations;

        /// <summary>
        /// Largest payload per transport packet, in bytes. It is given both to the flash controller
        /// and to every FlashComponent call.
        /// </summary>
        private readonly int m_MaxTransportPacketSize;

        private readonly IOControllerFlash IOControllerFlsh;


        /// <summary>
        /// Set only when a RAM downloader component is flashed. Nothing in this class sets it back
        /// to false, so it stays true for the rest of the instance's life. It gates ValidateUpdate
        /// and the copy between partitions.
        /// </summary>
        private bool _bFirmwareUpdated;

        /// <summary>
        /// Open upgrade package that FlashRadioFileSystem and FlashRadioImageToFileSystem read
        /// component data from. UpdateDevice must set it before calling either method.
        /// </summary>
        private FlashportUpgradeFile upgradeFile;

        public AstroFileFlashSequenceManager(IMessageExecutor rcmpWrapper, SessionParameter sessionParameter)
            : base(rcmpWrapper, sessionParameter)
        {
            _bFirmwareUpdated = false;
            currentStep = 1;
            m_MaxTransportPacketSize = 1368;
            IOControllerFlsh = new IOControllerFlash(rcmpWrapper, m_MaxTransportPacketSize);
        }

        public override void OpenSession(UInt16 sessionID, RadioOperation operation)
        {
            // For any operation other than UpdateDevice, opening a session does nothing.
            if (operation == RadioOperation.UpdateDevice)
            {
                UnlockRadioPartition(0x00);
                EnterProgramMode();
                UInt16 componentType, sessionErrorCode;
                if (SessionParam.ArchiveSession)
                {
                    IOController.ComponentSession((UInt16)XcmpComponentSession.GENERIC_SCOPE_ARCHIVE_SESSION, sessionID, out componentType, out sessionErrorCode);
                    // When the radio refuses an archive-scoped session and the controller reports
                    // that a retry is allowed, the code opens a session built from the original
                    // instead. Any other reply keeps the archive attempt.
                    if (((RcmpBaseMessage)(IOController.SessionCommandReply)).ReplyResult == RcmpReplyResult.REFUSED && IOController.RetryDifferentialWriteNotSupported)
                    {
                        IOController.ComponentSession((UInt16)XcmpComponentSession.GENERIC_SCOPE_BUILDING_FROM_ORIGINAL, sessionID, out componentType, out sessionErrorCode);
                    }
                }
                else
                    IOController.ComponentSession((UInt16)XcmpComponentSession.GENERIC_SCOPE_BUILDING_FROM_ORIGINAL, sessionID, out componentType, out sessionErrorCode);
            }
        }

        public override void CloseSession(UInt16 sessionId, RadioOperation operation, bool pendingDeploy)
        {
            // Other operations close nothing here and never leave program mode through this
            // method.
            if (operation == RadioOperation.UpdateDevice)
            {
                try
                {
                    // With a pending deploy, the session is not loaded and nothing is validated.
                    // Program mode is still exited below.
                    if (!pendingDeploy)
                    {
                        UInt16 componentType, sessionErrorCode;
                        if (SessionParam.ArchiveSession)
                        {
                            IOController.ComponentSession((UInt16)XcmpComponentSession.LOAD_PENDING_ARCHIVE_SESSION, sessionId, out componentType, out sessionErrorCode);
                            if (((RcmpBaseMessage)(IOController.SessionCommandReply)).ReplyResult == RcmpReplyResult.REFUSED && IOController.RetryDifferentialWriteNotSupported)
                            {
                                IOController.ComponentSession((UInt16)XcmpComponentSession.LOAD_PENDING_SESSION, sessionId, out componentType, out sessionErrorCode);

                            }
                        }
                        else
                            IOController.ComponentSession((UInt16)XcmpComponentSession.LOAD_PENDING_SESSION, sessionId, out componentType, out sessionErrorCode);
                        // Validation runs only after the pending session has loaded, so the radio
                        // checks the newly loaded firmware.
                        ValidateUpdate();
                    }
                    // This call sits inside the try block, so a failure in it is also turned into
                    // one of the close-session error codes below.
                    ExitProgramMode();
                }
                catch (Pritatro.Common.CustomException.CommonException e1)
                {
                    // A reply of the wrong length, or no reply at all, is reported as
                    // SKIP_VALIDATION. Every other CommonException becomes a close-session
                    // failure.
                    if (e1.ErrorCode == (int)CommonCommunicationErrorCode.RCMP_REPLY_WRONG_LENGTH ||
                        e1.ErrorCode == (int)CommonCommunicationErrorCode.RCMP_REPLY_NOT_RECEIVED)
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.SKIP_VALIDATION);
                    else
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.RADIO_UPDATE_CLOSE_SESSION_FAILED);
                }
                catch (Exception)
                {
                    // Any other exception type is also reported as a close-session failure, so
                    // callers see only these error codes.
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RADIO_UPDATE_CLOSE_SESSION_FAILED);
                }
            }
        }

        public void ValidateUpdate()
        {
            byte response = 0;
            // Skipped when no firmware was flashed. Otherwise the radio update control command
            // 0x05 must return OK, or validation fails.
            if (_bFirmwareUpdated && IOControllerFlsh.RadioUpdateControl(0x05, ref response) != SequenceManagerResult.RES_RETURN_STATUS_OK)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RADIO_UPDATE_VALIDATION_FAILED);
            }
        }


        public virtual void UpdateDevice(PbaObject pbaObject, UInt16 sessionId, bool hostedDepotOperation)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(pbaObject, GeneralErrorCode.InputParameterIsNull);
            ExtendedDeviceInfo currDeviceInfo = base.ExtendedDeviceInfo;

            // The codeplug is written from a deep copy made by a serialize and deserialize round
            // trip. WriteDevice may swap in the differential data, and the copy keeps that from
            // touching the caller's object.
            PbaObject writePBAObj = PbaObject.DeserializeFromBytes(pbaObject.SerializeToBytes(), false);
            // write the component configuration codeplug
            WriteDevice(writePBAObj, 0, null, hostedDepotOperation);
            // The archive session ID is stored on the caller's object only after the codeplug
            // write, so the write itself does not see it.
            pbaObject.CodeplugData.ArchiveSessionID = sessionId;

            if (ProgressIndicator != null)
            {
                // File flashing reports progress inside the 8–64 band of the overall bar. The
                // codeplug write uses 0–7 and language packs use 65–100.
                ProgressIndicator.SetCurrentScope(8, 64);
                ProgressIndicator.UpdateProgress(0, ProgressStatus.FlashFileLoadFile);
            }

            bool fileSystemFlashed = false;
            if (pbaObject.UpdateData.MemoryImages.Count > 0)
            {
                // The file system is flashed only if at least one image is not a topology flag. A
                // list made only of topology images goes to the topology branch below.
                if (pbaObject.UpdateData.MemoryImages.Any(p =>
                p.FileType != RadioImage.UpdateFileType.ASTRO_TOPOLOGY_FLAG))
                {
                    bool bEraseFlash = false;
                    // Characters 1–2 of the current software version choose the erase mode. For
                    // example, "R01.05" gives "01", so bEraseFlash is true and the RAM downloader
                    // flash below is told not to affect EEPROM.
                    if (!String.IsNullOrEmpty(currDeviceInfo.SoftwareVersion) && currDeviceInfo.SoftwareVersion.Substring(1, 2) == "01")
                    {
                        bEraseFlash = true;
                    }
                    try
                    {
                        // This is added to avoid any leak/memory gain issue in Flashport on processing of multiple large files.                            
                        GC.WaitForPendingFinalizers();
                        // Waits up to 600,000 ms (10 minutes) for the shared upgrade-job
                        // semaphore, which the finally block releases.
                        AutoReleasedSemaphore.addUpgradeJobSem.WaitOne(10 * 60 * 1000);
                        // The package path is taken from the first memory image. All components
                        // flashed below are read out of this one file by component name.
                        upgradeFile = new FlashportUpgradeFile(pbaObject.UpdateData.MemoryImages[0].FilePath);

                        if (upgradeFile.OpenUpgradeFile())
                        {
                            FlashRadioFileSystem(currDeviceInfo, pbaObject, bEraseFlash);
                            fileSystemFlashed = true;
                        }
                        else
                        {
                            throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
                        }
                    }
                    finally
                    {
                        // Clears the package reference and forces a collection, so the large file
                        // data can be freed before the semaphore lets another job start.
                        upgradeFile = null;
                        GC.Collect();
                        AutoReleasedSemaphore.addUpgradeJobSem.Release();
                    }
                }
            }

            // This branch is reached only when every memory image is a topology flag. In every
            // other case the file system was flashed above, or an exception was thrown.
            if (!fileSystemFlashed && pbaObject.UpdateData.MemoryImages.Count > 0)
            {
                // find Topology Image
                if (pbaObject.UpdateData.MemoryImages.Any(p => p.FileType == RadioImage.UpdateFileType.ASTRO_TOPOLOGY_FLAG))
                {
                    RadioImage radioImg = RadioImage.GetImageFromList(pbaObject.UpdateData.MemoryImages, RadioImage.UpdateFileType.ASTRO_TOPOLOGY_FLAG);
                    upgradeFile = new FlashportUpgradeFile(radioImg.FilePath);


                    // A missing file or a failed checksum is reported as EMPTY_MEMORY_IMAGE_LIST,
                    // the same code used for an upgrade file that cannot be opened.
                    if (File.Exists(radioImg.FilePath) && upgradeFile.verifyChecksum())
                    {
                        FlashRadioImageToFileSystem();
                    }
                    else
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);

                    }
                }
            }

            if (pbaObject.LanguagePackData != null && pbaObject.LanguagePackData.LanguagePacks.Count > 0)
            {
                // As with the earlier scopes, ProgressIndicator is checked for null before use.
                if (ProgressIndicator != null)
                {
                    ProgressIndicator.SetCurrentScope(65, 100);
                    ProgressIndicator.UpdateProgress(0, ProgressStatus.LanguagePackLoadFile);
                }
                (pbaObject.LanguagePackData.LanguagePacks[0] as AstroFilePackInfo).isFlashPortUpgradeLP = true;
                // Calls the base method directly rather than this class's override, because the
                // override would reset the progress scope to 0–7 and undo the 65–100 scope set
                // above.
                base.WriteLanguagePacks(pbaObject.LanguagePackData);
            }

        }


        /// <summary>
        /// Not supported by this manager. All three of these members always throw
        /// CommandNotSupported.
        /// </summary>
        public void PreUpdateDevice(PbaObject pbaObject, UInt16 sessionID, bool hostedDepotOperation)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }

        public bool WriteRamdownloader(string filepath)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }
        public UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            throw new GeneralException(GeneralErrorCode.CommandNotSupported);
        }
        public override PbaObject WriteDevice(PbaObject writePBA, UInt16 sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(0, 7);
            }
            // Radios that cannot take differential writes are checked with WriteValidation before
            // the full codeplug is written.
            if (!DifferentialWriteCapableRadio)
            {
                WriteValidation(writePBA);


            }

            // A differential-capable radio with differential data gets only that data, wrapped in
            // a fresh PbaObject. Otherwise the whole codeplug is written.
            if (DifferentialWriteCapableRadio && writePBA.DifferetialCodeplugData != null)
            {
                PbaObject secondCodeplugpbaObj = new PbaObject();
                secondCodeplugpbaObj.CodeplugData = writePBA.DifferetialCodeplugData;
                WriteRadioCodeplug(secondCodeplugpbaObj, true, hostedDepotOperation);//Flag Hard Coded to true
            }
            else
                WriteRadioCodeplug(writePBA, true, hostedDepotOperation);//Flag Hard Coded to true

            // Returns the object it was given, not a new one. In the differential case it is not
            // the object that was actually written.
            return writePBA;
        }

        public void FlashRadioImageToFileSystem()
        {
            // Uses the upgradeFile field, so it depends on UpdateDevice having assigned it first.
            byte[] fileData = upgradeFile.GetBBFFileData();

            using (MemoryStream inputStream = new MemoryStream())
            {
                inputStream.Write(fileData, 0, fileData.Length);
                // The BBF payload is written to the radio as "update.bbf" on port 0, with the
                // current progress indicator attached.
                IOController.FileWrite(0, "update.bbf", inputStream, ProgressIndicator, false);
            }

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1, ProgressStatus.FlashFileTopology);
            }

        }

        public override PbaObject ReadDevice(PbaObject referencePba, UInt16 sessionID, List<UInt16> skippedIshTypes = null)
        {
            if (ProgressIndicator != null)
            {
                ProgressIndicator.SetCurrentScope(0, 7);
                ProgressIndicator.UpdateProgress(0, ProgressStatus.RadioReadIdentifyRadioModel);
            }

            // Querying CP Version   
            string cpVersion = IOController.QueryCodeplugVersion();
            // Reads the component file of component type 1 with ID 2. The same two numbers also
            // make up the local file name below.
            const ushort deviceInfoComponentId = 2;
            const ushort codePlugComponentId = 1;
            uint fileSize;
            string remoteFilePath;
            IOController.ReadComponentFile((XcmpComponentRead.ComponentType)codePlugComponentId, deviceInfoComponentId, out fileSize, out remoteFilePath);
            // With these constants the name is "1_2_1.cmp".
            string cpFileName = codePlugComponentId.ToString(CultureInfo.InvariantCulture) + "_" + deviceInfoComponentId.ToString(CultureInfo.InvariantCulture) + "_1.cmp";
            remoteFilePath = remoteFilePath.Trim('\0');
            // The remote path is used only to decide the form of the name. An empty path, after
            // trailing NULs are trimmed, gives "1_2_1.cmp", and any other path gives "/1_2_1.cmp".
            string fullFilePath = string.IsNullOrEmpty(remoteFilePath) ? cpFileName : @"/" + cpFileName;
            const ushort serviceMode = (ushort)ServicePort.STANDARD;

            byte[] memoryImage = null;
            using (MemoryStream memStream = IOController.FileRead(serviceMode, fullFilePath, (IProgressIndicator)null))
            {
                memoryImage = memStream.ToArray();
            }

            // The raw file bytes are turned into a PbaObject. The codeplug version queried earlier
            // is then attached, because the file read does not fill it in.
            PartitionCommonFile cf = new PartitionCommonFile(true);
            PbaObject pba = cf.Deserialize(memoryImage);

            pba.CodeplugData.CPVersion = cpVersion;

            if (ProgressIndicator != null)
            {
                ProgressIndicator.UpdateProgress(1d, ProgressStatus.RadioReadResult);
            }

            return pba;
        }

        private void FlashRadioFileSystem(ExtendedDeviceInfo currDeviceInfo, PbaObject pbaObject, bool eraseFlash)
        {
            bool bAffectsEEPROM = true;
            // Example: with 3 memory images, totalStepOperations is 5. Every flashed component
            // first raises currentStep, so the first component starts from 2/5 = 0.4 of this
            // scope.
            totalStepOperations = pbaObject.UpdateData.MemoryImages.Count() + 2; // Flashing CP and Topology not included into Observer
            currentStep = 1;

            if ((pbaObject == null) || (currDeviceInfo == null))
            {
                throw new GeneralException(GeneralErrorCode.InputParameterIsNull);
            }

            // Waits for the radio's background erase. Erase progress is scaled as a percentage and
            // divided by the step count.
            IOControllerFlsh.PollBackgroundEraser(progress =>
            {
                if (ProgressIndicator != null)
                {
                    ProgressIndicator.UpdateProgress(((progress / 100) / totalStepOperations), ProgressStatus.FlashFileFileEraseProgress);
                }
            });

            // The active partition is read before any flashing, so the later copy uses the
            // partition that was active at the start.
            byte activePartition = IOControllerFlsh.GetActivePartition(0x01);

            List<RadioImage> lstImages = pbaObject.UpdateData.MemoryImages;
            // Components are flashed in a fixed order: RAM downloader, DSP, PDT, FPGA, then
            // application. The first one whose component name is empty aborts with
            // EMPTY_MEMORY_IMAGE_LIST, and any later components are left unflashed.
            if (lstImages.Any(p => p.FileType == RadioImage.UpdateFileType.RAM_DOWNLOADER))
            {
                bAffectsEEPROM = true;
                AstroMemoryImage radioImage = (AstroMemoryImage)RadioImage.GetImageFromList(lstImages, RadioImage.UpdateFileType.RAM_DOWNLOADER);
                string compData = String.Empty;
                if (!String.IsNullOrEmpty(radioImage.ComponentName))
                {
                    // Only this component marks the firmware as updated. That later turns on the
                    // partition copy here and the validation in CloseSession.
                    _bFirmwareUpdated = true;

                    // When the software version check asked for an erase, the RAM downloader is
                    // flashed without affecting EEPROM. Otherwise it affects EEPROM.
                    if (eraseFlash)
                        bAffectsEEPROM = false;
                    currentStep++;
                    upgradeFile.GetComponentData(radioImage.ComponentName, out compData);

                    IOControllerFlsh.FlashComponent(compData, bAffectsEEPROM, m_MaxTransportPacketSize, (progress) =>
                       {
                           if (ProgressIndicator != null)
                           {
                               // Overall fraction = component progress / total + currentStep /
                               // total. Each component therefore fills the slot that starts at its
                               // own step.
                               ProgressIndicator.UpdateProgress((progress / totalStepOperations) + (currentStep / totalStepOperations), ProgressStatus.FlashFileFileCopyingFilePath);
                           }
                       });
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
                }
            }

            if (lstImages.Any(p => p.FileType == RadioImage.UpdateFileType.ASTRO_DSP))
            {
                // The DSP, PDT, FPGA and application components are always flashed without
                // affecting EEPROM.
                bAffectsEEPROM = false;
                AstroMemoryImage radioImage = (AstroMemoryImage)RadioImage.GetImageFromList(lstImages, RadioImage.UpdateFileType.ASTRO_DSP);
                string compData = String.Empty;
                if (!String.IsNullOrEmpty(radioImage.ComponentName))
                {
                    currentStep++;
                    upgradeFile.GetComponentData(radioImage.ComponentName, out compData);
                    IOControllerFlsh.FlashComponent(compData, bAffectsEEPROM, m_MaxTransportPacketSize, (progress) =>
                       {
                           if (ProgressIndicator != null)
                           {
                               ProgressIndicator.UpdateProgress((progress / totalStepOperations) + (currentStep / totalStepOperations), ProgressStatus.FlashFileFileCopyingFilePathASTRO_DSP);
                           }
                       });
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
                }
            }

            if (lstImages.Any(p => p.FileType == RadioImage.UpdateFileType.ASTRO_PDT))
            {
                bAffectsEEPROM = false;
                AstroMemoryImage radioImage = (AstroMemoryImage)RadioImage.GetImageFromList(lstImages, RadioImage.UpdateFileType.ASTRO_PDT);
                string compData = String.Empty;
                if (!String.IsNullOrEmpty(radioImage.ComponentName))
                {
                    currentStep++;
                    upgradeFile.GetComponentData(radioImage.ComponentName, out compData);

                    IOControllerFlsh.FlashComponent(compData, bAffectsEEPROM, m_MaxTransportPacketSize, (progress) =>
                       {
                           if (ProgressIndicator != null)
                           {
                               ProgressIndicator.UpdateProgress((progress / totalStepOperations) + (currentStep / totalStepOperations), ProgressStatus.FlashFileFileCopyingFilePathASTRO_PDT);
                           }
                       });
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
                }
            }

            if (lstImages.Any(p => p.FileType == RadioImage.UpdateFileType.ASTRO_FPGA))
            {
                bAffectsEEPROM = false;
                AstroMemoryImage radioImage = (AstroMemoryImage)RadioImage.GetImageFromList(lstImages, RadioImage.UpdateFileType.ASTRO_FPGA);
                string compData = String.Empty;
                if (!String.IsNullOrEmpty(radioImage.ComponentName))
                {
                    currentStep++;

                    upgradeFile.GetComponentData(radioImage.ComponentName, out compData);

                    IOControllerFlsh.FlashComponent(compData, bAffectsEEPROM, m_MaxTransportPacketSize, (progress) =>
                       {
                           if (ProgressIndicator != null)
                           {
                               ProgressIndicator.UpdateProgress((progress / totalStepOperations) + (currentStep / totalStepOperations), ProgressStatus.FlashFileFileCopyingFilePathASTRO_FPGA);
                           }
                       });
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
                }
            }

            if (lstImages.Any(p => p.FileType == RadioImage.UpdateFileType.ASTRO_APP))           
            {
                bAffectsEEPROM = false;
                AstroMemoryImage radioImage = (AstroMemoryImage)RadioImage.GetImageFromList(lstImages, RadioImage.UpdateFileType.ASTRO_APP);
                string compData = String.Empty;
                if (!String.IsNullOrEmpty(radioImage.ComponentName))
                {
                    currentStep++;

                    upgradeFile.GetComponentData(radioImage.ComponentName, out compData);

                    IOControllerFlsh.FlashComponent(compData, bAffectsEEPROM, m_MaxTransportPacketSize, (progress) =>
                       {
                           if (ProgressIndicator != null)
                           {
                               ProgressIndicator.UpdateProgress((progress / totalStepOperations) + (currentStep / totalStepOperations), ProgressStatus.FlashFileFileCopyingFilePathASTRO_APP);
                           }
                       });
                }
                else
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
                }
            }

            //Copy SEQ/active partition to SEQ/inactive partition
            if (_bFirmwareUpdated)
            {
                // Copies the firmware from the active partition found before flashing ("PDTA") to
                // the inactive one ("PDTB"). This runs only when the RAM downloader was flashed,
                // and any non-OK result fails the update.
                if (IOControllerFlsh.CopyActiveToInactive("PDTA", "PDTB", activePartition) != SequenceManagerResult.RES_RETURN_STATUS_OK)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RADIO_UPDATE_COPY_FIRMWARE_FAILED);
                }
            }

        }

        public override void WriteLanguagePacks(LanguagePackData langPackData)
        {
            if (ProgressIndicator != null)
            {
                // A direct language pack write uses the 0–7 progress band. UpdateDevice bypasses
                // this override so that it keeps its own band.
                ProgressIndicator.SetCurrentScope(0, 7);
            }
            base.WriteLanguagePacks(langPackData);
        }
    }
}
