/*
 * Drives software, codeplug and flash pack operations on a radio whose flash is reached through
 * virtual regions, sending SBEP messages over the stored transport. The public entry points, such
 * as UpdateDevice, GeneralOperation and the codeplug and language pack methods, wrap the work in
 * RetryMethod, logging and error conversion. Several of them drop the cached flash pack layout in
 * _devInfo.BMPRadioFPInfo when slots may have changed, so the next read scans the slots again. The
 * identity properties fill the root block cache once through InitGemstoneCPParameters, parse
 * fields at fixed offsets past _rootHeadOffset, and keep each result in _devInfo until it is
 * reset. Range reads are split by ParseVirtualFlashRegions into pieces sized from each region's
 * image head, and flash pack writes take slots from an empty-slot list built by scanning every
 * slot header.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Linq;
using System.Timers;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using FDISystem;
using CommDomain = Pritatro.Common.Communication.TetraMessage;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.FDT;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.TetraMessage;
using System.Diagnostics;
using Pritatro.Common.Communication.CompressionWrapper;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Sequence manager for radios whose flash is addressed by virtual region. It overrides the
    /// SBEP base manager's device operations and keeps the root block head offset and the flash
    /// pack slot table in the shared device info, which its getters and flash pack methods read and
    /// reset.
    /// </summary>
    public class TetraBaseVirtualAddressSeqMgr : TetraBaseSbepSeqManager
    {
        /// <summary>
        /// Offset of the root block head inside _rootBlockCache, as computed by
        /// RootBlockHeadOffset. Zero means not yet computed; InitGemstoneCPParameters tests for
        /// that value, Invalidate sets it back, and every root-block field parser rejects it.
        /// </summary>
        protected uint _rootHeadOffset;
        private const int FLASHPACK_SLOTS_NUMBER = 128;
        /// <summary>
        /// Unqualified uses of FLASHPACK_IMAGE_HEADER_SIZE in this class resolve to this 32-byte
        /// value. The TetraCommConstants member of the same name is always written with its class
        /// prefix, and some read lengths below add the two together.
        /// </summary>
        private const uint FLASHPACK_IMAGE_HEADER_SIZE = 32u;

        #region Protected Methods
       

        #endregion

        #region public Methods
        /// <summary>
        /// this function only apply to base virtual address way to update codeplug and software
        /// </summary>
        /// <param name="transport"></param>
        /// <param name="devInfo"></param>
        public TetraBaseVirtualAddressSeqMgr(ICommunicationPipe transport, DeviceInfo devInfo)
        {
            // Any transport that is not a TetraCommPipe, or device info that is not
            // TetraDeviceInfo, is stored as null.
            _transport = transport as TetraCommPipe;
            _devInfo = devInfo as TetraDeviceInfo;
        }

        /// <summary>
        /// Runs a full update in order: the optional flash strap, then the software, the codeplug,
        /// and finally the language packs when the model and codeplug version support flash packs.
        /// Image paths come from UpdateData.MemoryImages by file type, and the EXT image supplies
        /// the model, serial, codeplug version and force flag. When several images share a type,
        /// the last one read wins.
        /// </summary>
        public override void UpdateDevice(PbaObject pbaObject, UInt16 sessionId,Boolean hostedDepotOperation)
        {
            // Progress is reset before the input is checked, so a rejected call still leaves
            // progress at its start.
            ResetProgress();
            // These three null checks run outside the try, so they reach the caller with their own
            // messages instead of being rewrapped as the generic error.
            if (pbaObject == null)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Input pba are null");
            }
            if (pbaObject.CodeplugData == null)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Input codeplug are null");
            }
            if (pbaObject.LanguagePackData == null)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Input language pack are null");
            }
            try
            {
                string fsFilePath = null;
                string modelNumber = null;
                string swFilePath = null;
                string serialNumber = null;
                string cpVersion = string.Empty;

                // Each image is sorted by FileType. A later image of the same type overwrites the
                // path or fields taken from an earlier one, and unknown types are passed over.
                foreach (RadioImage img in pbaObject.UpdateData.MemoryImages)
                {
                    switch (img.FileType)
                    {
                        case RadioImage.UpdateFileType.FS:
                            fsFilePath = img.FilePath;
                            break;

                        case RadioImage.UpdateFileType.SW:
                            swFilePath = img.FilePath;
                            break;

                        case RadioImage.UpdateFileType.EXT:
                            // An EXT image that is not a TetraMemoryImage adds nothing, which
                            // leaves the identity fields empty so the parameter check below
                            // throws.
                            TetraMemoryImage extendedImage = img as TetraMemoryImage;
                            if (extendedImage != null)
                            {
                                modelNumber = extendedImage.TargetModelNumber;
                                serialNumber = extendedImage.TargetSerialNumber;
                                cpVersion = extendedImage.TargetCPVersion;
                                // The force flag is an instance field. It stays set for the rest
                                // of this update and is cleared only in the finally block at the
                                // end of this method.
                                _forceWrite = extendedImage.ForceWrite;
                            }
                            break;

                        default:
                            break;
                    }
                }


                 // Model, serial, software file and codeplug version must all come from the EXT
                 // image. The flash strap file may be left out.
                 if (string.IsNullOrEmpty(modelNumber) ||
                    string.IsNullOrEmpty(serialNumber)||
                    string.IsNullOrEmpty(swFilePath) ||
                    string.IsNullOrWhiteSpace(cpVersion))
                 {
                    // This check is inside the try, so its exception is caught by the generic
                    // handler below and reaches the caller rewrapped with the generic code and
                    // message.
                    throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Upgrade input parameter are empty");
                }

                // A forced write takes identity from the input files instead of the radio, since
                // the radio's codeplug may not be readable.
                if (_forceWrite)
                {
                    _recoverModelNumbel = modelNumber;
                    _recoverCPversion = cpVersion;
                    _recoverSerialNumber = serialNumber;
                }

                MemMapRecord memMapRecord = null;
                if (!_forceWrite)
                {
                    memMapRecord = MemoryMap;
                }
                else
                {
                    // Any failure in this lookup, such as a version and model pair with no record,
                    // ends in the generic CCustomException thrown by the catch block below.
                    memMapRecord = TetraUtil.GetMemMapConfig(TetraUtil.GetMemMapVersionMapRecord(_recoverCPversion, _recoverModelNumbel).MemMapID);
                }
                // A missing memory map stops the update before anything is erased or written on
                // the radio.
                if (memMapRecord == null) { throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "MemMap is null"); }


                // The flash strap step runs only when an FS image was given. It uses progress 0 to
                // 10 and a fresh PbaObject that holds only the strap path.
                if ((!string.IsNullOrEmpty(fsFilePath)))
                {
                    SetCurrentScope(0, 10);

                    PbaObject ob = new PbaObject();
                    ob.FlashStrapPath = fsFilePath;

                    UpgradeFlashStrap(ob, false);
                }


                // Software is written from a fresh PbaObject that carries only FWpath, not from
                // the input object.
                PbaObject obj = new PbaObject();
                obj.FWpath = swFilePath;

                // The progress ranges run flash strap 0-10, software 11-60 or 0-60, codeplug 61-70
                // and language packs 71-100.
                if (!string.IsNullOrEmpty(fsFilePath))
                {
                    doWriteSoftware(obj, cpVersion, 11, 60, false);
                }
                else
                {
                    doWriteSoftware(obj, cpVersion, 0, 60, false);
                }

                //write codeplug
                doWriteDevice(pbaObject, serialNumber, 61, 70, false);

                string cpVersion1 = cpVersion;
                // Language packs are written only for model and codeplug version pairs that
                // IsRadioSupportFP accepts. For any other pair the update ends after the codeplug
                // step.
                if ((CommonFPHelper.IsRadioSupportFP(modelNumber, cpVersion1)))
                {
                    List<PackHeader> packs = null;
                    List<PackHeader> returnPacks = null;

                    //only language pack
                    ConstructRadioPacks(pbaObject.LanguagePackData, swFilePath, out packs, out returnPacks);
                    //language
                    doWriteLanguagePacks(returnPacks, swFilePath, 71, 100, false);
                }

            }
            catch (Exception ex)
            {
                // Every failure, custom errors included, is logged and rewrapped with the generic
                // code. The first error's own code is then reachable only through InnerException.
                CommLoggerManager.GetLogger(this).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                // Force mode applies only to this one update, even when it fails.
                _forceWrite = false;
                // The performance entry is written whether the update succeeded or failed, after
                // the force flag has been cleared.
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance("TetraBaseVirtualAddressSeqMgr.UpdateDevice", "");
            }

        }

        /// <summary>
        /// Runs one general command. inputBuffer is deserialized as the command needs, and any
        /// result is serialized into outputBuffer, which stays null for commands that return
        /// nothing. The FDT codes are accepted and do nothing, and an unknown code throws
        /// CPInvalid. Custom errors are logged to both logs and rethrown as they are; other
        /// exceptions are wrapped with the generic code.
        /// </summary>
        public override void GeneralOperation(TetraGeneralCommandCode commandCode, byte[] inputBuffer, out byte[] outputBuffer)
        {
            // The out parameter is set first, so every command without a result that returns
            // normally leaves it null.
            outputBuffer = null;
            try
            {
                switch (commandCode)
                {
                    #region TetraGeneralCommandCode.Switch

                    case TetraGeneralCommandCode.Switch:
                        // The deserialized object is cast directly, so a buffer that does not hold
                        // a DeviceMode throws InvalidCastException, which is wrapped as the
                        // generic error.
                        DeviceMode mode = (DeviceMode)DeserializeBinary(inputBuffer);
                        SwitchModeNoWait(mode);
                        break;

                    case TetraGeneralCommandCode.Restore:
                        RestorePDV2Radio();
                        break;

                    case TetraGeneralCommandCode.OpenPipe:
                        OpenPipe();
                        break;

                    case TetraGeneralCommandCode.ClosePipe:
                        ClosePipe();
                        break;

                    case TetraGeneralCommandCode.CleanCorruptFlag:
                        CleanCorruptFlag();
                        break;

                    case TetraGeneralCommandCode.SetCorruptFlag:
                        SetCorruptFlag();
                        break;

                    case TetraGeneralCommandCode.TestFDT:
                        string strResult = string.Empty;
                        // TestFdtCmd in this class ignores its argument and always gives back a
                        // fixed not-supported message, which is serialized as the result.
                        TestFdtCmd(default(TestFDTCmdInfo), out strResult);
                        outputBuffer = SerializeBinary(strResult);
                        break;

                    case TetraGeneralCommandCode.ReadRadioFlashPackInfo:
                        // ReadRadioInfo assigns both out parameters, taking them from the layout
                        // cache when one exists and otherwise scanning every slot.
                        Dictionary<uint, PackHeader> radioinfos = new Dictionary<uint, PackHeader>();
                        List<uint> emptySlots = new List<uint>();
                        ReadRadioInfo(out radioinfos, out emptySlots);
                        // The packs and empty slots are packed into one GemstoneFPInfo so that a
                        // single serialized object carries both.
                        GemstoneFPInfo info = new GemstoneFPInfo();
                        info.EmptySlots = emptySlots;
                        info.RadioInfo = radioinfos;
                        outputBuffer = SerializeBinary(info);
                        break;

                    case TetraGeneralCommandCode.ReadHWPlatformInfo:
                        // GetPlatformInfo gives back an empty dictionary on a SecurityInvalid
                        // reply, so the serialized result may have no entries.
                        Dictionary<String, String> idReadData = GetPlatformInfo();
                        outputBuffer = SerializeBinary(idReadData);
                        break;

                    case TetraGeneralCommandCode.AR:
                        // The payload is cast with as, so a buffer that does not hold a byte array
                        // passes null to AR instead of throwing here.
                        byte[] arpValue = DeserializeBinary(inputBuffer) as byte[];
                        AR(arpValue);
                        break;

                    case TetraGeneralCommandCode.DR:
                        DR();
                        break;

                    case TetraGeneralCommandCode.FlashRegionOperation:
                        // Backup reads a whole region into a file and returns its path. Write
                        // loads an .s19 file and flashes it. In both cases the operation object
                        // goes back to the caller with its result flag and error reason filled in,
                        // and any other operation type throws CPInvalid.
                        FlashRegionOperation flashOperation = (FlashRegionOperation)DeserializeBinary(inputBuffer);

                        if (flashOperation.OperationType == FlashOperationType.Backup)
                        {
                            CommRC resultCode = CommRC.NoError;
                            string backupFilePath = string.Empty;
                            // Failures that BackupFlashRegion detects itself come back in
                            // OperationResult and ErrorReason, while exceptions from the region
                            // read still propagate.
                            flashOperation.OperationResult = BackupFlashRegion(flashOperation.RegionType,
                                out backupFilePath, out resultCode);
                            flashOperation.FilePathForOperation = backupFilePath;
                            flashOperation.ErrorReason = resultCode;
                            outputBuffer = SerializeBinary(flashOperation);
                        }
                        else if (flashOperation.OperationType == FlashOperationType.Write)
                        {
                            CommRC resultCode = CommRC.NoError;
                            // File problems found by WriteFlashRegion come back through
                            // resultCode; exceptions from the erase or write pass through instead.
                            flashOperation.OperationResult = WriteFlashRegion(flashOperation.FilePathForOperation,
                                out resultCode);
                            flashOperation.ErrorReason = resultCode;
                            outputBuffer = SerializeBinary(flashOperation);
                        }
                        else
                        {
                            throw new CCustomException(CommRC.CPInvalid.ToString());
                        }

                        break;

                    case TetraGeneralCommandCode.QuerySBEP:
                        // A fresh status message is built on the stored transport and executed
                        // before OperationResult and Status are read.
                        SBEPStatus sBepStatus = new SBEPStatus(_transport, true);
                        sBepStatus.ExecuteMessage();
                        // 0xFF stands for a failed status query.
                        byte result = sBepStatus.OperationResult == TetraMsgOpResult.Success ? sBepStatus.Status : (byte)0xFF;
                        outputBuffer = SerializeBinary(result);
                        break;

                    // These FDT codes are accepted without action and leave outputBuffer null.
                    // GetFdtInfo and TestFdtCmd in this class also report no FDT.
                    case TetraGeneralCommandCode.ReadFDT:
                    case TetraGeneralCommandCode.WriteFDT:
                    case TetraGeneralCommandCode.EraseFDT:
                    case TetraGeneralCommandCode.BackupFDT:
                    case TetraGeneralCommandCode.RestoreFDT:
                    case TetraGeneralCommandCode.UpdateFDT:
                        break;

                    default:
                        throw new CCustomException(CommRC.CPInvalid.ToString());
                        #endregion
                }
            }
            catch (CCustomException cce)
            {
                // Custom errors are written to the transport log under the radio profile path and
                // to the class logger, then rethrown unchanged.
                TransportLogger.Error(cce, RadioProfile.Path, cce.ErrorID);
                CommLoggerManager.GetLogger(this).Error(cce, cce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
        }

       

        #endregion

        #region Public ISqeuenceManager

        #region  Inherited from AsynTaskExecuter
        /// <summary>
        /// Erases and rewrites the software image inside RetryMethod, so a failed attempt repeats
        /// the whole prepare, erase and write sequence. The flash pack layout cache is dropped
        /// after every attempt, so the next flash pack read scans the slots again.
        /// </summary>
        public override void WriteSoftware(string swFilePath, bool bResetProgress = true)
        {
            RetryMethod(new Action(() =>
            {
                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.WriteSoftware");
                // Progress is reset inside the retried action, so when bResetProgress is true each
                // retry starts progress from zero again.
                if (bResetProgress)
                {
                    ResetProgress();
                }
                try
                {
                    Z19File swFile = null;
                    SRecord out_Flashpack = null;
                    MemoryImage image = null;
                    string swPackageName = string.Empty;
                    PrepareSWImage(swFilePath, out swFile, out out_Flashpack, out image, out swPackageName);
                    // The area covered by the image is erased first, and the image is then written
                    // with the device's compression setting.
                    DoEraseImage(image, ProgressStatus.EraseFlashDone);
                    DoWriteImage(image, this._devInfo.UseCompress, true, ProgressStatus.WriteSW);
                }
                catch (CCustomException cce)
                {
                    // Custom errors are logged and rethrown to RetryMethod, and other exceptions
                    // are wrapped first, so RetryMethod only ever sees CCustomException from this
                    // action.
                    CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                    throw;
                }
                catch (Exception ex)
                {
                    throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
                }
                finally
                {
                    CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.WriteSoftware", "");
                    _devInfo.BMPRadioFPInfo = null;
                }
            }));

        }

        /// <summary>
        /// Serves codeplug reads from the root block cache that InitGemstoneCPParameters fills,
        /// through GemstoneReadCPDataFromRootBlock inside RetryMethod. The health check runs first,
        /// so a radio that reports its codeplug missing fails before any read is tried. Reading
        /// PartionHealthState may itself query the boot reason from the radio on first use.
        /// </summary>
        public override byte[] ReadCPData(string blockID, uint offset, ushort size)
        {
            byte[] cpData = null;
            LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.ReadCPData");
            try
            {
                // Example: state 15, from boot reason 1, gives 15 & 1 = 1 and throws, while 0
                // passes. The unknown marker -1 also has bit 0 set, so a state still at -1 after a
                // failed boot reason query throws too.
                if ((this.PartionHealthState & 1) == 1)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug is missing");
                }
                // Only the root block "RT" can be read. Bit 0 of the health state marks a missing
                // codeplug.
                if (blockID == "RT")
                {
                    RetryMethod(new Action(() =>
                    {
                        cpData = this.GemstoneReadCPDataFromRootBlock(offset, size);
                    }));
                }
                else
                {
                    throw new CCustomException(CommRC.InputError.ToString());
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("GemstoneBMPRadio.ReadCPData", "");
            }
            return cpData;
        }

        /// <summary>
        /// Reads slot 0 through ReadLLP after CreateReleaseID and CreateFPSlot have set up
        /// _releaseID and the slot addresses. A release with no flash packs yields no pack and so
        /// false. Custom errors are rethrown as they are, and other exceptions become RD0001.
        /// </summary>
        public override bool IsLLPAvailable()
        {
            try
            {
                CreateReleaseID();
                CreateFPSlot();
                FPLocalLanguage llpPack = null;
                ReadLLP(this._releaseID, this._devInfo.BMPRadioFPSlots, out llpPack);
                // Only pack type 100 counts as an available local language pack.
                if (llpPack == null)
                {
                    return false;
                }
                else if (llpPack.PackType == 100)
                {
                    return true;
                }
                return false;
            }
            catch (CCustomException tce)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(tce, tce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        public override FDTInfo GetFdtInfo(FDTType fdtType)
        {
            // This radio has no FDT, so it always reports a healthy, empty FDT.
            return new FDTInfo() { HealthState = true, Version = string.Empty, ModelType = 0, Info = string.Empty };
        }

        /// <summary>
        /// Erases an inclusive range of size bytes, so start 1000 and size 16 end at 1015. The
        /// arithmetic is unsigned, so a size of 0 puts the end one below the start, or at
        /// 0xFFFFFFFF when the start is also 0, and the slot lookup decides what that range means.
        /// </summary>
        public override void EraseRadioFromTo(uint startAddress, uint size, bool bForceErase = false)
        {
            uint endAddress = startAddress + size - 1;
            List<uint> slotsAddrList = new List<uint>();
            // A forced erase covers the raw range. Otherwise only flash pack slots that hold data
            // inside the range are erased.
            if (bForceErase)
            {
                // The forced path passes the raw range to the base class and drops the layout
                // cache before it returns, because the finally block and the cache reset at the
                // end of this method are not reached on this path.
                base.EraseRadioFromTo(startAddress, size, bForceErase);
                _devInfo.BMPRadioFPInfo = null;
                return;
            }
            // The helper fills slotsAddrList with the start addresses of the slots in the range
            // and returns false for a range it does not accept.
            bool ret = GemstoneVMInfo.GetFlashpackSlotsInAddress(startAddress, endAddress, slotsAddrList);
            if (!ret)
            {
                throw new CCustomException(CommRC.InvalidAddress.ToString(), "The address is not valid for erase");
            }
            try
            {
                // The whole slot loop is retried, so a retry walks every slot again and re-reads
                // each head before deciding to erase.
                RetryMethod(new Action(() =>
                {
                    foreach (uint tempAddress in slotsAddrList)
                    {
                        uint actualSize = 0;
                        ErrorReason failureReason = ErrorReason.Unknown;
                        // The head is read for the region that holds this slot. A slot without a
                        // head gives false with NoImageHead, and its failure reason is not looked
                        // at here.
                        ret = this.GetVirtualFlashRegionActualSize(tempAddress, out actualSize, out failureReason);
                        // Slots with no readable head or a size of zero are already empty and are
                        // skipped.
                        if ( (ret && actualSize != 0))
                        {
                            // The slot is erased from its start address with a size of 0, the same
                            // form EraseRadio uses for the entire flash.
                            this.DoEraseFlash(tempAddress.ToString(),0,ProgressStatus.EraseFlashDone);
                        }
                    }
                }));
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("GemstoneBaseRadio.EraseFromTo", "");
            }
            // The cached flash pack layout is dropped after any erase, so the next read scans the
            // slots again.
            _devInfo.BMPRadioFPInfo = null;
        }

        /// <summary>
        /// Erases the entire flash when the section list contains MEM_REGION_ENTIRE. Other section
        /// names are passed over, so a list without that entry erases nothing. A null list throws
        /// InputError, an empty list returns without erasing, and the layout cache is cleared only
        /// after a call that does not throw.
        /// </summary>
        public override void EraseRadio(List<string> sections)
        {
            try
            {
                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.EraseRadio");
                if (sections == null) { throw new CCustomException(CommRC.InputError.ToString(), "no flash section"); }
                RetryMethod(new Action(() =>
                {
                    foreach (string sItem in sections)
                    {
                        // Only the entire-flash section is handled. It is erased with start 0 and
                        // size 0, and the loop stops after it.
                        if (sItem == TetraCommConstants.MEM_REGION_ENTIRE)
                        {
                            string startAddress = "0";
                            uint size = 0;
                            this.DoEraseFlash(startAddress, size, ProgressStatus.EraseFlashDone);
                            break;
                        }
                    }
                }));
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                    ("GemstoneBaseRadio.EraseRadio", "");
            }
            _devInfo.BMPRadioFPInfo = null;
        }

        /// <summary>
        /// Extends the base invalidation by setting the root head offset back to 0 and dropping the
        /// flash pack layout, whatever onlyCPInfo is, so InitGemstoneCPParameters computes the
        /// offset again from the root block cache.
        /// </summary>
        public override void Invalidate(Boolean onlyCPInfo)
        {
            base.Invalidate(onlyCPInfo);
            this._rootHeadOffset = 0;
            _devInfo.BMPRadioFPInfo = null;
        }
        #endregion

        #region Vitual Method
        /// <summary>
        /// Reads an inclusive virtual range by splitting it into the used parts of each region and
        /// reading every part into one shared MemoryImage. Each part gets a share of the progress
        /// in proportion to its byte count. Example: parts of 300 and 100 bytes run from 0 to 0.75
        /// and from 0.75 to 1.0. Bytes past the used size of a region are not read.
        /// </summary>
        public override MemoryImage ReadImage(string address, uint size, bool bUpdateProgress = true)
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.ReadImage");
            MemoryImage imageData = new MemoryImage();
            try
            {
                if (string.IsNullOrEmpty(address))
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "address is null");
                }
                // A size of 0 is rejected here, before the end address would be computed as one
                // below the start.
                if (size == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "read size is zeros");
                }
                // The region split is redone on every attempt, since it reads region heads from
                // the radio.
                RetryMethod(new Action(() =>
                {
                    // The range is inclusive, so a read of 16 bytes at 100 ends at 115.
                    uint endAdd = Convert.ToUInt32(address) + size - 1;
                    List<VirtualFlashInfo> flashInfoList = null;
                    //pasing the range of virtual regions
                    ParseVirtualFlashRegions(Convert.ToUInt32(address), endAdd, out flashInfoList);
                    if (flashInfoList == null) { throw new CCustomException(CommRC.InputError.ToString(), "flashInfoList is null"); }

                    // totalSizeToRead is the sum of SizeNeedToRead over all parts. With no parts,
                    // neither loop runs and an empty image is returned.
                    uint totalSizeToRead = 0;
                    double startProgress = 0.0;
                    double endProgress = 0.0;
                    for (int i = 0; i < flashInfoList.Count; i++)
                    {
                        totalSizeToRead += flashInfoList[i].SizeNeedToRead;//total size need to read 
                    }

                    for (int i = 0; i < flashInfoList.Count; i++)
                    {
                        //set the progress bar left range 
                        startProgress = endProgress;
                        //calculate the progress bar right range 
                        endProgress = endProgress + (double)(flashInfoList[i].SizeNeedToRead) / (double)(totalSizeToRead);

                        flashInfoList[i].StartProgress = startProgress;
                        flashInfoList[i].EndProgress = endProgress;
                        // The overload with explicit progress bounds reads a single part; its
                        // start address is turned back into decimal text for that call.
                        ReadImage(imageData, flashInfoList[i].StartAddress.ToString(), flashInfoList[i].SizeNeedToRead,
                            flashInfoList[i].StartProgress, flashInfoList[i].EndProgress, bUpdateProgress);
                    }

                }));
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("GemstoneBMPRadio.ReadImage", "");
            }
            return imageData;
        }

        /// <summary>
        /// Reads the codeplug body as one block. GetCPAddressSize reads the image header to get the
        /// body's address and length, and DoReadImage then reads that many bytes. The result is one
        /// entry keyed by GEMSTONE_BLOCK_ID. FDIException is rewrapped with the FDIException code
        /// and other non-custom errors with the generic code.
        /// </summary>
        public override List<KeyValuePair<UInt16, byte[]>> ReadCodeplug()
        {
            List<KeyValuePair<UInt16, byte[]>> blockList = null;
            try
            {
                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.ReadCodeplug");
                ByteOrder bRadioByteOrder = GetByteOrder();
                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.ReadCodeplug.GetCPAddressSize");
                uint cpAddress = 0;
                uint cpSize = 0;
                // GetCPAddressSize in this class always reports FDI1_3_9, so this starting value
                // is also the value it returns.
                FDIVersion fdiApiVersion = FDIVersion.FDI1_3_9;
                GetCPAddressSize(out cpAddress, out cpSize, out fdiApiVersion);
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.ReadCodeplug.GetCPAddressSize", "");
                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.ReadCodeplug.ReadImage");
                // No RetryMethod wraps this read, so a failure here goes straight to the catch
                // blocks below.
                MemoryImage readImage = DoReadImage(cpAddress.ToString(), cpSize, this._devInfo.UseCompress, true, ProgressStatus.ReadCPDone);
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.ReadCodeplug.ReadImage", "");
                readImage.CompactUnits();
                // The codeplug must come back as one continuous unit. Gaps throw FileError.
                if (readImage.Count == 1)
                {
                    blockList = new List<KeyValuePair<UInt16, byte[]>>();
                    KeyValuePair<UInt16, byte[]> block = new KeyValuePair<UInt16, byte[]>(TetraCommConstants.GEMSTONE_BLOCK_ID, readImage[0].Data);
                    blockList.Add(block);
                }
                else
                {
                    throw new CCustomException(CommRC.FileError.ToString());
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (FDIException fdie)
            {
                CommLoggerManager.GetLogger(this).Error("FDI Error", fdie);
                throw new CCustomException(CommRC.FDIException.ToString(), "FDI exception", fdie);
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.ReadCodeplug", "");
            }
            return blockList;
        }

        /// <summary>
        /// Writes the codeplug carried in the first list entry. Its bytes are parsed for the
        /// version, model and home MCC; the memory map for that model and version gives the
        /// codeplug address; and a fresh head is put in front of the bytes before one write.
        /// Entries after the first are not written. After a successful write the password cache is
        /// cleared and the user password is synchronized.
        /// </summary>
        public override void WriteCodeplug(List<KeyValuePair<UInt16, byte[]>> fdiBlockList, uint cpSize, string serialNum)
        {
            try
            {
                MemoryImage writeImage = new MemoryImage();
                byte[] cpData = null;
                // fdiBlockList is read here before the null or empty check below, so a null or
                // empty list throws from this line and comes out as the generic exception.
                cpData = fdiBlockList[0].Value;
                // The cached codeplug identity is cleared before the write, so later reads parse
                // the new codeplug again.
                Invalidate(true);

                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.WriteCodeplug");
                if (fdiBlockList == null || fdiBlockList.Count == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "fidBlockList is empty");
                }

                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.WriteCodeplug.GetConfig");
                // The head offset is computed from the new data itself, not taken from
                // _rootHeadOffset, so every field read below comes from the codeplug being
                // written.
                UInt32 offsetOfRootBlockHead = this.RootBlockHeadOffset(cpData);
                string cpVersion = this.GetGemstoneCPVersion(cpData, offsetOfRootBlockHead);
                string modelNumber = this.GetGemstoneModelNumber(cpData, offsetOfRootBlockHead);
                // The stored MCC is passed through MCCConverter.DecrypteHomeMcc before it is used
                // for the model lookup and the common model number.
                UInt16 homeMCC = this.GetDecrypedGemstoneHomeMCC(cpData, offsetOfRootBlockHead);
                string commonModelNumber = this.ComposeCommonModelNumber(modelNumber, homeMCC);
                // The model is looked up with the raw model number and the MCC text, while the
                // memory map lookup below uses the composed common model number.
                TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(modelNumber, MCCConverter.ToString(homeMCC));
                if (model == null)
                {
                    throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "model interface is null!");
                }

                // Any failure in this lookup is caught by the generic handler below and rethrown
                // with the generic code.
                MemMapRecord memMap = TetraUtil.GetMemMapConfig(TetraUtil.GetMemMapVersionMapRecord(cpVersion, commonModelNumber).MemMapID);
                // The memory map must define exactly one codeplug section, because its address is
                // where the whole image is written.
                if ((!memMap.MapDefinition.ContainsKey(TetraCommConstants.MEM_MAP_CP_SECTION)) || memMap.MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION].Count != 1)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), string.Format("memory map {0} has the wrong codeplug section definition", memMap.MemMapID));
                }
                // The single codeplug entry's Address becomes the start of the whole write, head
                // included.
                UInt32 cpStartAdd = Convert.ToUInt32(memMap.MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION][0].Address);
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.WriteCodeplug.GetConfig", "");

                // The image written is a new head followed by the codeplug bytes, and the size
                // field in the head counts both.
                byte[] cpImageHead = this.InitGemstoneCPHead((uint)cpData.Length, (ushort)model.ModelType, cpVersion);
                // Example: a 4000-byte codeplug and a head of H bytes give a buffer of H + 4000
                // bytes, with the head at index 0 and the body from index H.
                byte[] writeData = new byte[cpImageHead.Length + cpData.Length];

                Array.Copy(cpImageHead, 0, writeData, 0, cpImageHead.Length);
                Array.Copy(cpData, 0, writeData, cpImageHead.Length, cpData.Length);

                FlashMemoryUnit memUnit = new FlashMemoryUnit();
                memUnit.ChargeUnit(cpStartAdd.ToString(), writeData, (byte)0, 1); // 1 block 
                writeImage.AddItem(memUnit);
                LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.WriteCodeplug.WriteImage");
                // Only the write is retried; parsing the fields and building the head above run
                // once.
                RetryMethod(new Action(() =>
                {
                    DoWriteImage(writeImage, this._devInfo.UseCompress, true, ProgressStatus.WriteCPDone);
                }));
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.WriteCodeplug.WriteImage", "");
                // The password cache is cleared so the next ARP get reads the password from the
                // newly written codeplug.
                _devInfo.ARP = null;
                // The password sync runs only after the write has succeeded and the password cache
                // has been cleared.
                SynchronizeUserPassword();
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (FDIException fdie)
            {
                CommLoggerManager.GetLogger(this).Error("FDI Error", fdie);
                throw new CCustomException(CommRC.FDIException.ToString(), "FDI exception", fdie);
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("GemstoneBaseRadio.WriteCodeplug", "");
            }
        }

        /// <summary>
        /// Sends the restore message once, without RetryMethod. A failed reply becomes a
        /// CCustomException carrying the reply's code, which is logged and rethrown.
        /// </summary>
        public override void RestorePDV2Radio()
        {
            LoggerUtil.SetTimeStampLabel("GemstoneBaseRadio.RestorePDV2Radio");
            try
            {
                DoRestorePDV2Radio();
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("GemstoneBaseRadio.RestorePDV2Radio", "");
            }
        }

        #endregion
        #endregion

        #region Fetch device data

        /// <summary>
        /// Get radio platform info for Tetra Gemstone BMP devices
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetPlatformInfo()
        {
            // Wraps DoGetPlatformInfo with logging. It is not retried, and non-custom errors are
            // rewrapped with the generic code.
            LoggerUtil.SetTimeStampLabel("GemstoneBaseRadio.GetPlatformInfo");
            try
            {
                return (DoGetPlatformInfo());
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("GemstoneBaseRadio.GetPlatformInfo", "");
            }
        }

        /// <summary>
        /// Computed on every get under the property lock, with nothing cached here.
        /// GetRadioModelType reads HomeMCC and ModelNumber, which take the same lock again; Monitor
        /// locks are re-entrant on one thread, so this does not block.
        /// </summary>
        public override UInt16 ModelType
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return GetRadioModelType();
                }
            }
        }

        /// <summary>
        /// Caches the raw MCC from the root block in _devInfo.HomeMCC and sets the codeplug
        /// authentication flag from whether that MCC is encrypted. Read failures are logged and not
        /// rethrown, so the getter then goes on to the CPAUtil.AMC call with the -1 marker.
        /// </summary>
        public override UInt32 HomeMCC
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        // A value of -1 marks an MCC that has not been read yet. A read failure
                        // sets it back to -1, so the next get tries again.
                        if (_devInfo.HomeMCC == -1)
                        {
                            InitGemstoneCPParameters();
                            // The raw MCC is cached before any decryption. GetGemstoneHomeMCC
                            // gives a ushort, which widens to the int field without loss.
                            int nHomeMCC = GetGemstoneHomeMCC(this._rootBlockCache, this._rootHeadOffset);
                            _devInfo.HomeMCC = nHomeMCC;
                            // When the stored MCC is not encrypted, DUP gets a 32-byte default, so
                            // the AMC call below always has one to use.
                            if (MCCConverter.IsHomeMccEncrypted((uint)nHomeMCC))
                                _devInfo.IsCodeplugAuthenticationEnabled = true;
                            else
                            {
                                if (this.DUP == null)
                                {
                                    this.DUP = new byte[32];
                                }
                                _devInfo.IsCodeplugAuthenticationEnabled = false;                               
                            }
                        }
                    }
                    catch (CCustomException cce)
                    {
                        // An invalid codeplug is expected on blank radios, so it resets the cache
                        // without being logged.
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.HomeMCC = -1;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.HomeMCC = -1;
                    }
                    // The value given back is what CPAUtil.AMC makes from the password, DUP and
                    // the cached MCC, not the raw MCC.
                    return CPAUtil.AMC(this.ARP, this.DUP, this._devInfo.HomeMCC);
                }
            }
        }

        /// <summary>
        /// Caches the MNC read from the root block. A failed read leaves -1, which the cast below
        /// returns as 4294967295.
        /// </summary>
        public override UInt32 HomeMNC
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (_devInfo.HomeMNC == -1)
                        {
                            InitGemstoneCPParameters();
                            _devInfo.HomeMNC = GetGemstoneHomeMNC(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.HomeMNC = -1;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.HomeMNC = -1;
                    }
                    return (UInt32)_devInfo.HomeMNC;
                }
            }
        }

        /// <summary>
        /// The cached serial keeps the text as read from the root block, and only the returned copy
        /// is stripped. Example: a stored "AB-12 3" comes back as "AB123". The \w class also keeps
        /// underscores and non-ASCII letters.
        /// </summary>
        public override string SerialNumber
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_devInfo.SerialNumber))
                        {
                            InitGemstoneCPParameters();
                            _devInfo.SerialNumber = GetGemstoneSerialNumber(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.SerialNumber = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.SerialNumber = string.Empty;
                    }
                    // Every character that is not a word character is removed from the serial
                    // number before it is given back.
                    return Regex.Replace(_devInfo.SerialNumber, @"[^\w]", "");
                }
            }
        }

        /// <summary>
        /// Unlike the other root-block getters, this one logs every custom error, CPInvalid
        /// included, to both the class log and the transport log.
        /// </summary>
        public override string TEI
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_devInfo.TEI))
                        {
                            InitGemstoneCPParameters();
                            _devInfo.TEI = GetGemstoneTEI(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        _devInfo.TEI = string.Empty;
                        TransportLogger.Error(cce, RadioProfile.Path, cce.ErrorID);
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                        _devInfo.TEI = string.Empty;
                    }
                    return _devInfo.TEI;
                }
            }
        }

        /// <summary>
        /// Caches the 4-byte ISSI field as an int. A stored 0xFFFFFFFF becomes -1, the same as the
        /// unread marker, so that value is read from the cache again on every get.
        /// </summary>
        public override UInt32 Issi
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (_devInfo.Issi == -1)
                        {
                            InitGemstoneCPParameters();
                            _devInfo.Issi = GetGemstoneIssi(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.Issi = -1;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.Issi = -1;
                    }
                    // The cast back to UInt32 restores the stored bit pattern, so the -1 left by a
                    // failed read is returned as 4294967295.
                    return (UInt32)_devInfo.Issi;
                }
            }
        }

        /// <summary>
        /// Delegates to GetSoftwareVersion under the lock. The text that method returns has its
        /// non-ASCII characters removed on every call, not only when it is first read.
        /// </summary>
        public override string SoftwareVersion
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return GetSoftwareVersion();
                }
            }
        }

        /// <summary>
        /// Caches the version text built from the struct and build version words at fixed
        /// root-block offsets. A failure leaves an empty string, so the next get reads it again.
        /// </summary>
        public override string CodeplugVersion
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_devInfo.CodeplugVersion))
                        {
                            InitGemstoneCPParameters();
                            _devInfo.CodeplugVersion = GetGemstoneCPVersion(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.CodeplugVersion = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.CodeplugVersion = string.Empty;
                    }
                    return _devInfo.CodeplugVersion;
                }
            }
        }

        public override Int32 PartionHealthState
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    // -1 means the state is unknown. Boot reason 1 becomes 15, which is bit 0 set,
                    // the codeplug-missing bit tested in ReadCPData. Boot reason 2 becomes 0.
                    if (_devInfo.PartionHealthState == -1)
                    {
                        try
                        {
                            _devInfo.PartionHealthState = GetBootReason();
                            // Boot reasons other than 1 and 2 are stored unchanged. Example:
                            // reason 3 becomes a health state of 3, which has bit 0 set.
                            if (_devInfo.PartionHealthState == 1)
                            {
                                _devInfo.PartionHealthState = 15;// codeplug missing
                            }
                            else if (_devInfo.PartionHealthState == 2)
                            {
                                _devInfo.PartionHealthState = 0;
                            }
                        }
                        catch (CCustomException cce)
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                            TransportLogger.Error(cce, RadioProfile.Path, cce.ErrorID);
                            _devInfo.PartionHealthState = -1;
                        }
                        catch (Exception ex)
                        {
                            CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                            TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                            _devInfo.PartionHealthState = -1;
                        }
                    }
                    return _devInfo.PartionHealthState;
                }
            }
            // Setting -1 makes the next get query the boot reason again, as UpdateFlashstrap does
            // after a flash strap update.
            set
            {
                lock (_propertyAccessLock)
                {
                    _devInfo.PartionHealthState = value;
                }
            }
        }

        /// <summary>
        /// Caches the 100-byte array that GetGemstoneRadioPassword copies out of the root block
        /// cache. WriteCodeplug sets the cache to null, so the next get parses the field again.
        /// Failures give null.
        /// </summary>
        public override byte[] ARP
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (_devInfo.ARP == null)
                        {
                            InitGemstoneCPParameters();
                            _devInfo.ARP = GetGemstoneRadioPassword(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.ARP = null;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.ARP = null;
                    }
                    return _devInfo.ARP;
                }
            }
        }
        #endregion

        #region Own Function and Implement
        /// <summary>
        /// 
        /// </summary>
        /// <param name="modelType"></param>
        /// <param name="cpVersion"></param>
        /// <param name="flashstrapFilePath"></param>
        /// <param name="bResetProgress"></param>
        public override void UpdateFlashstrap(ushort modelType, string cpVersion, string flashstrapFilePath, bool bResetProgress)
        {
            // The flash strap file alone decides what is erased and written; the model type and
            // codeplug version arguments do not reach that step.
            LoggerUtil.SetTimeStampLabel("LegacyRadio.UpdateFlashstrap");
            try
            {
                if (bResetProgress)
                {
                    ResetProgress();
                }
                // PrepareFlashstrap turns the file into an SRecord whose Image is erased and then
                // written. Both steps are inside RetryMethod, so a failed attempt repeats the
                // pair.
                RetryMethod(new Action(() =>
                {
                    SRecord fsData = null;

                    PrepareFlashstrap(flashstrapFilePath, out fsData);
                    DoEraseImage(fsData.Image, ProgressStatus.EraseFlashDone);
                    DoWriteImage(fsData.Image, this._devInfo.UseCompress, true, ProgressStatus.WriteFS);
                }));
            }
            catch (CCustomException cce)
            {
                TransportLogger.Error(cce, RadioProfile.Path, cce.ErrorID);
                CommLoggerManager.GetLogger(this).Error(cce, cce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                // The boot reason may change after a flash strap update, so the health state is
                // marked unknown.
                PartionHealthState = -1;

                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("LegacyRadio.UpdateFlashstrap", "");
            }
        }

        #endregion FetchdeviceInformation

        #region Local Language
        /// <summary>
        /// Gives the header of the local language pack in slot 0, or null when ReadLLP finds none.
        /// Unlike ReadRadioLLP, it is not wrapped in RetryMethod.
        /// </summary>
        public override void ReadRadioLLPHeader(out PackHeader packHeader)
        {
            try
            {
                packHeader = null;
                FPLocalLanguage llpPack = null;
                CreateReleaseID();
                CreateFPSlot();
                ReadLLP(this._releaseID, this._devInfo.BMPRadioFPSlots,  out llpPack);
                if(llpPack!= null)
                {
                    packHeader = llpPack.PackHeader;
                }
            }
            catch (CCustomException tce)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(tce, tce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }
          
        /// <summary>
        /// Lists the headers of every pack found in the slots, mandatory ones included, taking them
        /// from the layout cache when one exists. The headers are the cached objects themselves, so
        /// setting select on them also changes the cache.
        /// </summary>
        public override void ReadRadioLPHeader(out List<PackHeader> packHeader)
        {
            try
            {
                packHeader = new List<PackHeader>();
                CreateReleaseID();
                CreateFPSlot();
                Dictionary<uint, PackHeader> radioPack = null;
                List<uint> emptySlots = null;
                ReadRadioFPInfo(this._releaseID, this._devInfo.BMPRadioFPSlots, out radioPack, out emptySlots);
                foreach (var val in radioPack.Values)
                {
                    packHeader.Add(val);
                }
                // Every pack read from the radio is marked as selected.
                for (int i = packHeader.Count - 1; i >= 0; i--)
                {
                    packHeader[i].select = true;
                }
            }
            catch (CCustomException tce)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(tce, tce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// Gives the raw data of the local language pack in slot 0 after reading its header and
        /// then the whole pack. The done event is raised inside the retried action, only after
        /// ReadLLP returns.
        /// </summary>
        public override byte[] ReadRadioLLP()
        {
            FPLocalLanguage llp = null;
            try
            {
                // A null return means there is no local language pack in slot 0, or the release
                // has no flash packs.
                IncreaseProgress(0, ProgressStatus.ReadLLPStart);
                CreateReleaseID();
                CreateFPSlot();

                RetryMethod(new Action(() =>
                {
                    ReadLLP(this._releaseID, this._devInfo.BMPRadioFPSlots, out llp);
                    IncreaseProgress(0, ProgressStatus.ReadLLPDone);
                }));
                if(llp != null)
                {
                    return llp.Data;
                }
                return null;
            }
            catch (CCustomException tce)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(tce, tce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// Rewrites the optional packs to match the selection, after refreshing the mandatory packs
        /// from swPath. The whole WriteLP call is retried, and WriteLP clears the layout cache in
        /// its finally block, so every retry scans the slots again.
        /// </summary>
        public override void WriteRadioLP(List<PackHeader> packs, string swPath, FDTParams fdtParams, int startPosition, int endPosition, bool bResetProgress = true)
        {
            try
            {
                CreateReleaseID();
                CreateFPSlot();
                RetryMethod(new Action(() =>
                {
                    WriteLP(this._releaseID, this._devInfo.BMPRadioFPSlots, packs, swPath, startPosition, endPosition, bResetProgress);
                }));
            }
            catch (CCustomException tce)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(tce, tce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// Writes the pack into slot 0 through WriteLLP, retried as a whole. A null or empty array
        /// returns inside WriteLLP without touching the radio.
        /// </summary>
        public override void WriteRadioLLP(byte[] llp)
        {
            try
            {
                CreateReleaseID();
                CreateFPSlot();
                RetryMethod(new Action(() =>
                {
                    WriteLLP(this._releaseID, this._devInfo.BMPRadioFPSlots, llp);
                }));
            }
            catch (CCustomException tce)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(tce, tce.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        #endregion

        #region ParseVirtual Region
        /// <summary>
        /// One piece of a virtual range read. StartAddress is where reading begins, ActualSize is
        /// the used size reported by the region head, SizeNeedToRead is the byte count taken from
        /// this region, and the two progress values are fractions from 0 to 1 that ReadImage
        /// assigns.
        /// </summary>
        protected class VirtualFlashInfo
        {
            private UInt32 _startAddress;
            public UInt32 StartAddress
            {
                get { return _startAddress; }
                set { _startAddress = value; }
            }

            private UInt32 _actualSize;
            public UInt32 ActualSize
            {
                get { return _actualSize; }
                set { _actualSize = value; }
            }

            private UInt32 _sizeNeedToRead;
            public UInt32 SizeNeedToRead
            {
                get { return _sizeNeedToRead; }
                set { _sizeNeedToRead = value; }
            }

            private double _startProgress;
            public double StartProgress
            {
                get { return _startProgress; }
                set { _startProgress = value; }
            }

            private double _endProgress;
            public double EndProgress
            {
                get { return _endProgress; }
                set { _endProgress = value; }
            }

        }
        #endregion
        /// <summary>
        /// Erases every used flash pack slot between two decimal address strings, inclusive. Unlike
        /// EraseRadioFromTo, it has no retry and no forced mode, and it does not clear the flash
        /// pack layout cache.
        /// </summary>
        protected override void EraseFromTo(string from, string to)
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.EraseFromTo");
            UInt32 startAddress = 0;
            UInt32 endAddress = 0;
            try
            {
                // Convert.ToUInt32 on a string parses decimal text, so "4096" is accepted but
                // "0x1000" throws and is reported as InvalidAddress.
                startAddress = Convert.ToUInt32(from);
                endAddress = Convert.ToUInt32(to);
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.InvalidAddress.ToString(), "Invalid input address", ex);
            }
            List<uint> slotsAddrList = new List<uint>();
            bool ret = GemstoneVMInfo.GetFlashpackSlotsInAddress(startAddress, endAddress, slotsAddrList);
            if (!ret)
            {
                throw new CCustomException(CommRC.InvalidAddress.ToString(), "The address is not valid for erase");
            }
            try
            {
                // Each slot's head is read without retry. Slots with no head or a zero size are
                // left alone.
                foreach (uint tempAddress in slotsAddrList)
                {
                    uint actualSize = 0;
                    ErrorReason failureReason = ErrorReason.Unknown;
                    ret = this.GetVirtualFlashRegionActualSize(tempAddress, out actualSize, out failureReason);
                    if ((ret && actualSize != 0))
                    {
                        this.DoEraseFlash(tempAddress.ToString(), 0, ProgressStatus.EraseFlashDone);
                    }
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.EraseFromTo", "");
            }
        }

        /// <summary>
        /// Scans each notification for the entry that belongs to this radio and records its mode
        /// and type in _switchedRadioMode and _switchedRadioType, even when that mode does not
        /// signal the reset event. After disposal it returns at once, and exceptions are written to
        /// the transport log and not rethrown, so the event source never sees them.
        /// </summary>
        protected override void Instance_DeviceChanged(object sender, TetraPnPMsgEventArgs e)
        {
            if (_disposed)
                return;

            try
            {
                // The hardware type is read once per notification and decides which identifier is
                // compared for every entry.
                GemstoneRadioType hwType = TetraUtil.GetGemstoneRadioType(HwID);
                string radioID = string.Empty;
                string deviceID = string.Empty;
                for (int i = 0; i < e.MsgList.Count; i++)
                {
                    // BMP hardware is matched by physical location, other hardware by radio ID.
                    // The reset event fires only when the radio comes back in SBL, CPS or FTM
                    // mode.
                    if (hwType == GemstoneRadioType.GemstoneBMP)
                    {
                        deviceID = e.MsgList[i].PhysicalLocation;
                        // On the first region the start may sit inside the region, so the distance
                        // from the region start is taken off the actual size; the extra minus one
                        // leaves regionStartAdd on the last byte of the region. Example: region at
                        // 1000 with actual size 200 and start 1050 gives 1050 + 200 - 50 - 1 =
                        // 1199.
                        radioID = RadioProfile.PhysicalLocation;
                    }
                    else
                    {
                        deviceID = e.MsgList[i].RadioId;
                        radioID = RadioProfile.RadioIdString;
                    }
                    // A matching entry in another mode only updates the recorded mode and type,
                    // and the loop goes on, so a later entry for the same radio can still signal.
                    if (deviceID == radioID)
                    {
                        _switchedRadioMode = e.MsgList[i].DevMode;
                        _switchedRadioType = e.MsgList[i].RadioType;
                        if (e.MsgList[i].DevMode == DeviceMode.SBL || e.MsgList[i].DevMode == DeviceMode.CPS
                            || e.MsgList[i].DevMode == DeviceMode.FTM)
                        {
                            _radioResetEvent.Set();
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "Exception in TetraBaseVirtualAddressSeqManager.Instance_DeviceChanged: " + exp.Message);
            }
        }

        /// <summary>
        /// Reads in MAX_READ_SIZE chunks over SBEP. A cancel, a failed reply, an empty reply or a
        /// short block all make the method throw with the matching code.
        /// </summary>
        protected MemoryImage FastReadImageFreon(string address, uint size, bool bUpdateProgress)
        {
            CommRC retCode = CommRC.NoError;
            MemoryImage readImageData = new MemoryImage();
            if (retCode == CommRC.NoError)
            {
                // An empty address, a zero size or a missing transport skips the read loop and
                // ends in an InputError throw.
                if (string.IsNullOrEmpty(address) || size == 0 ||
                    _transport == null)
                {
                    retCode = CommRC.InputError;
                }
            }
            // The start and end progress events both report ReadSingleStart with a step of 0,
            // around the per-block steps.
            if (bUpdateProgress) { IncreaseProgress(0, ProgressStatus.ReadSingleStart); }

            if (retCode == CommRC.NoError)
            {
                uint readSize = size;
                // The address must be decimal text, since Convert.ToUInt32 parses it that way.
                uint readAdd = Convert.ToUInt32(address);
                // This is integer division done before the cast, so any size below MAX_READ_SIZE
                // gives 0. That is why updatePro keeps IncreaseProgress from dividing by zero.
                double multiProgress = readSize / TetraCommConstants.MAX_READ_SIZE;
                bool updatePro = (readSize < TetraCommConstants.MAX_READ_SIZE ? false : true);

                // Each pass asks for at most MAX_READ_SIZE bytes at readAdd and moves on by the
                // bytes received. Example: for a limit of 1024 and a size of 2500, blocks of 1024,
                // 1024 and 452 are asked for.
                while (readSize > 0)
                {
                    // The cancel flag is checked before every block. A cancel sets CancelSignal
                    // and ends in an OperationCanceled throw, so the bytes read so far are
                    // dropped.
                    if (_bCancelIO)
                    {
                        retCode = CommRC.OperationCanceled;
                        CancelSignal.Set();
                        break;
                    }
                    uint blkSize = (readSize > TetraCommConstants.MAX_READ_SIZE ? TetraCommConstants.MAX_READ_SIZE : readSize);
                    SBEPReadData sbepRDMessage = new SBEPReadData(_transport, readAdd, (ushort)blkSize);
                    sbepRDMessage.ExecuteMessage();

                    // A failed reply stops the loop, and its converted code becomes the error ID
                    // thrown below.
                    retCode = SbepOpResultToCommRC.Covert(sbepRDMessage.OperationResult);
                    if (retCode != CommRC.NoError) break;
                    if (sbepRDMessage.ReceivedData.Length == 0)
                    {
                        // An empty reply means the block holds no data. Callers take
                        // GoodNoDataBlock to mean an empty slot.
                        retCode = CommRC.GoodNoDataBlock;
                        break;
                    }

                    uint tempSize = (uint)sbepRDMessage.ReceivedData.Length;
                    // Compressed replies are expanded into a buffer of blkSize bytes, and tempSize
                    // returns the expanded length.
                    if (this._devInfo.UseCompress)
                    {
                        byte[] dataDecompress = new byte[blkSize];

                        FastLZWrapper.DataDecompress(sbepRDMessage.ReceivedData, dataDecompress, ref tempSize);
                        FlashMemoryUnit tempMemUnit = new FlashMemoryUnit();
                        tempMemUnit.ChargeUnit(readAdd.ToString(), dataDecompress, 0, 1);
                        readImageData.AddItem(tempMemUnit);
                    }
                    else
                    {
                        FlashMemoryUnit tempMemUnit = new FlashMemoryUnit();
                        tempMemUnit.ChargeUnit(readAdd.ToString(), sbepRDMessage.ReceivedData, 0, 1);
                        readImageData.AddItem(tempMemUnit);
                    }

                    // A short block ends the read with MissingBytes, but the short unit has
                    // already been added to the image, which is then dropped because of the throw.
                    if (tempSize != blkSize)
                    {
                        retCode = CommRC.MissingBytes; break;
                    }
                    // The address moves by the size received, which the check above has made equal
                    // to blkSize.
                    readAdd += tempSize;
                    readSize -= tempSize;
                    // Each full block adds 1 / multiProgress. Example: for a size of exactly three
                    // full blocks, each adds one third.
                    if (bUpdateProgress && updatePro) { IncreaseProgress(1d / multiProgress, ProgressStatus.ReadSingleStart); }
                } // end while
            }

            if (bUpdateProgress) { IncreaseProgress(0, ProgressStatus.ReadSingleStart); }
            // Any code other than NoError, GoodNoDataBlock included, is thrown with the code's
            // name as the error ID, which ReadImageWithExactAddrSize and GetFlashpackSlotsInfo
            // compare against.
            if (retCode != CommRC.NoError)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, retCode.ToString() + " inFastReadImage(string address, uint size)");
                }
                throw new CCustomException(retCode.ToString());
            }
            return readImageData;
        }

        /// <summary>
        /// Reads a range through the virtual ReadImage with progress off. A GoodNoDataBlock error
        /// becomes an empty MemoryImage, other custom errors are logged and rethrown, and any other
        /// exception gets the generic code.
        /// </summary>
        protected MemoryImage ReadImageWithExactAddrSize(string address, uint size)
        {
            MemoryImage readImageData = null;
            if (string.IsNullOrEmpty(address))
            {
                throw new CCustomException(CommRC.InputError.ToString(), "address is null");
            }
            if (size == 0)
            {
                throw new CCustomException(CommRC.InputError.ToString(), "read size is zeros");
            }
            try
            {
                readImageData = ReadImage(address, size, false);
            }
            catch (CCustomException cce)
            {
                // An empty block is given back as an empty image instead of an error, so callers
                // can test Size or Count for an unused area.
                if (cce.ErrorID == CommRC.GoodNoDataBlock.ToString())
                {
                    readImageData = new MemoryImage();
                }
                else
                {
                    CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return readImageData;
        }

        /// <summary>
        /// Removes the flash pack image header from the front. The data must be at least
        /// FLASHPACK_IMAGE_HEADER_SIZE bytes long.
        /// </summary>
        protected byte[] IgnorImageHeader(byte[] data)
        {
            // For a header size of 32, a 48-byte buffer gives back bytes 32 to 47 as a new 16-byte
            // array, and the input is not changed.
            byte[] pack = new byte[data.Length - TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE];
            Array.Copy(data, TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE, pack, 0, data.Length - TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE);
            return pack;
        }

        /// <summary>
        /// Reads only the image header at the codeplug start address, with progress off, and takes
        /// the length field from it.
        /// </summary>
        protected virtual void GetCPAddressSize(out uint address, out uint size, out FDIVersion fdiVersion)
        {
            fdiVersion = FDIVersion.FDI1_3_9;
            // The codeplug body starts just after the image header. The length field in that
            // header covers the header as well, so the header size is taken off.
            address = TetraCommConstants.GEMSTONE_RADIO_CP_START_ADDRESS + TetraCommConstants.GEMSTONE_IMAGE_HEADER_SIZE;

            MemoryImage memImageData = DoReadImage(Convert.ToString(TetraCommConstants.GEMSTONE_RADIO_CP_START_ADDRESS),
                TetraCommConstants.GEMSTONE_IMAGE_HEADER_SIZE, this._devInfo.UseCompress, false, ProgressStatus.ReadSingleStart);
            memImageData.CompactUnits();

            // BitConverter reads the length in the host's byte order, whatever the radio byte
            // order used elsewhere. Example: a length of 5000 and a 32-byte header give a size of
            // 4968 for a body at start + 32.
            size = BitConverter.ToUInt32(memImageData[0].Data, (int)TetraCommConstants.GEMSTONE_REGION_LENGTH_OFFSET);
            //ignore the image head
            size = size - TetraCommConstants.GEMSTONE_IMAGE_HEADER_SIZE;
        }

        /// <summary>
        /// Builds a zeroed head of GEMSTONE_CP_HEAD_SIZE bytes and writes into it the section ID,
        /// the total size, the signature in code page 1252, the model type and the numeric codeplug
        /// version, each at its constant offset. The numeric fields use BitConverter and so take
        /// the host's byte order, and unwritten bytes stay zero.
        /// </summary>
        protected virtual byte[] InitGemstoneCPHead(UInt32 cpBodyLength, UInt16 extType, string cpVersion)
        {
            byte[] cpHead = new byte[TetraCommConstants.GEMSTONE_CP_HEAD_SIZE];
            byte[] cpHeadTag = null;

            cpHeadTag = System.BitConverter.GetBytes(TetraCommConstants.CP_SECTION_ID);
            Array.Copy(cpHeadTag, 0, cpHead, (int)TetraCommConstants.CP_SECTION_ID_OFFSET, cpHeadTag.Length);

            // The size field counts the head as well as the body.
            cpHeadTag = BitConverter.GetBytes(TetraCommConstants.GEMSTONE_CP_HEAD_SIZE + cpBodyLength);
            Array.Copy(cpHeadTag, 0, cpHead, (int)TetraCommConstants.CP_IMAGE_SIZE_OFFSET, cpHeadTag.Length);

            cpHeadTag = CodepageUtil.GetEncoding(1252).GetBytes(TetraCommConstants.CP_HEAD_SIGNATURE);
            Array.Copy(cpHeadTag, 0, cpHead, (int)TetraCommConstants.CP_IMAGE_VERSION_ID_OFFSET, cpHeadTag.Length);

            cpHeadTag = System.BitConverter.GetBytes(extType);
            Array.Copy(cpHeadTag, 0, cpHead, (int)TetraCommConstants.CP_MODEL_TYPE_OFFSET, cpHeadTag.Length);

            // CPVersion.ToUInt32 turns the version text into the number stored in this field.
            cpHeadTag = System.BitConverter.GetBytes(CPVersion.ToUInt32(cpVersion));
            Array.Copy(cpHeadTag, 0, cpHead, (int)TetraCommConstants.CP_VERSION_OFFSET, cpHeadTag.Length);

            return cpHead;
        }

        /// <summary>
        /// Reads ROOT_BLOCK_CACHE_SIZE bytes from the start of the codeplug body, after
        /// GetCPAddressSize has read the image header to find that start. The data must come back
        /// as one unit, or FileError is thrown without a retry.
        /// </summary>
        protected virtual byte[] GetGemstoneCPImageHeadData()
        {
            byte[] cpHeadData = null;
            // Only an empty-block reply is retried, for up to three reads. Any other error is
            // thrown on the first try.
            int loop = 3; // try 3 times 
            while (loop > 0)
            {
                try
                {
                    UInt32 readAddress = 0;
                    uint dummy = 0;
                    FDIVersion tempFDIVersion = FDIVersion.FDI1_3_9;
                    GetCPAddressSize(out readAddress, out dummy, out tempFDIVersion);

                    // Only the first ROOT_BLOCK_CACHE_SIZE bytes of the codeplug body are cached.
                    // Every root-block field parser works on this cache.
                    MemoryImage memImageData = DoReadImage(readAddress.ToString(), ROOT_BLOCK_CACHE_SIZE, this._devInfo.UseCompress,
                        false, ProgressStatus.ReadSingleStart);
                    memImageData.CompactUnits();
                    if (memImageData.Count != 1)
                    {
                        throw new CCustomException(CommRC.FileError.ToString());
                    }
                    memImageData.GetData(readAddress, (uint)ROOT_BLOCK_CACHE_SIZE, out cpHeadData);
                }
                catch (CCustomException cce)
                {
                    // Every custom error is logged, including the empty-block replies that are
                    // then tried again.
                    CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                    if (cce.ErrorID == CommRC.GoodNoDataBlock.ToString())
                    {
                        loop--;
                        if (loop == 0)
                        {
                            throw;
                        }
                        continue;
                    }
                    throw;
                }
                catch (Exception ex)
                {
                    CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                    throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
                }
                // Reaching this break means the read succeeded, so on the normal path the loop
                // runs once.
                break;
            }
            return cpHeadData;
        }

        /// <summary>
        ///  #NumberOfSubBlocsk is 2 bytes if "RT" located in the first 16 bytes, otherwise, iti s 4 bytes (MID)
        /// </summary>
        /// <param name="cpRawData"></param>
        /// <returns>2/4 bytes</returns>
        protected virtual UInt32 NumOfSubBlocksPos(byte[] cpRawData)
        {
            UInt32 offsetOfNumOfSubBlock = 0;
            try
            {
                if (cpRawData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                // The signature is the two ASCII bytes of the text RT, searched from the first
                // byte of the data.
                byte[] radioSignature = { Convert.ToByte('R') ,
                                              Convert.ToByte('T') };
                for (int i = 0; i < cpRawData.Length; i++)
                {
                    // The signature position decides the width of the sub-block count. At index 6
                    // it is a word; anywhere else it is a double word. When there is no signature
                    // the result is 0, and the later steps reject that.
                    if (cpRawData[i] == radioSignature[0] && cpRawData[i + 1] == radioSignature[1])
                    {
                        if (i == 6)
                        {
                            offsetOfNumOfSubBlock =
                                (UInt32)TetraCommConstants.FDI_CP_WORD_SIZE_PTR;
                            break;
                        }
                        else
                        {
                            offsetOfNumOfSubBlock =
                                (UInt32)TetraCommConstants.FDI_CP_DWORD_SIZE_PTR;
                            break;
                        }
                    }
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return offsetOfNumOfSubBlock;
        }

        /// <summary>
        ///#NumberOfSubBlocsk is 2 bytes if "RT" located in the first 16 bytes, otherwise, iti s 4 bytes
        /// </summary>
        /// <param name="numOfSubBlockPos"></param>
        /// <returns></returns>
        protected virtual UInt32 VersionRatio(UInt32 numOfSubBlockPos)
        {
            UInt32 versionRatio = 0;
            try
            {
                // A position of 0 means no signature was found.
                if (numOfSubBlockPos == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "postion of number of sub blocks is zero!");
                }
                // RootBlockHeadOffset adds this result as the version field size: 1 for the word
                // layout and 3 for any other non-zero position.
                if (numOfSubBlockPos == TetraCommConstants.FDI_CP_WORD_SIZE_PTR)
                {
                    versionRatio = 1;
                }
                else
                {
                    versionRatio = 3;
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return versionRatio;
        }

        protected virtual UInt32 GeneralBlocksOffset(UInt32 numOfSubBlocksPos, byte[] cpRawData)
        {
            UInt32 generalBlkOffset = 0;
            try
            {
                if (numOfSubBlocksPos == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "postion of number of sub blocks is zero!");
                }
                if (cpRawData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (numOfSubBlocksPos == TetraCommConstants.FDI_CP_WORD_SIZE_PTR)
                {
                    // The count byte is multiplied by the width of each sub-block entry: 2 bytes
                    // for the word layout and 4 for the double-word layout.
                    generalBlkOffset = cpRawData[numOfSubBlocksPos] * 2u;
                }
                else
                {
                    // Only the single byte at the count position is read, in both layouts.
                    // Example: a count byte of 5 gives 10 in the word layout and 20 in the
                    // double-word layout.
                    generalBlkOffset = cpRawData[numOfSubBlocksPos] * 4u;
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return generalBlkOffset;
        }

        /// <summary>
        /// Root block head offset = count position + version field size + the size of the sub-block
        /// table. For example, a count of 5 in the word layout gives FDI_CP_WORD_SIZE_PTR + 1 + 10.
        /// </summary>
        protected virtual UInt32 RootBlockHeadOffset(byte[] cpRawData)
        {
            UInt32 rootBlockLength = 0;

            try
            {
                if (cpRawData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                UInt32 numOfSubBlocksPos = 0;
                // A codeplug without the signature gives a position of 0, which VersionRatio
                // rejects with InputError, so no offset is produced.
                numOfSubBlocksPos = this.NumOfSubBlocksPos(cpRawData);
                rootBlockLength += numOfSubBlocksPos;
                rootBlockLength += this.VersionRatio(numOfSubBlocksPos);
                rootBlockLength += this.GeneralBlocksOffset(numOfSubBlocksPos, cpRawData);
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }

            return rootBlockLength;
        }

        /// <summary>
        /// Fills the root block cache and its head offset, which the identity getters parse. Once
        /// both are set, a call does nothing more.
        /// </summary>
        protected virtual void InitGemstoneCPParameters()
        {
            try
            {
                // After a read of the root block has failed once, later calls give up at once. The
                // flag is set before the read and cleared only when the read succeeds.
                if (this._rootBlockIsBad)
                {
                    return;
                }
                // A cache that is already present is kept, so the radio is read again only after
                // something sets _rootBlockCache back to null.
                if (this._rootBlockCache == null)
                {
                    this._rootBlockIsBad = true;
                    this._rootBlockCache = this.GetGemstoneCPImageHeadData();
                    this._rootBlockIsBad = false;
                }
                // Zero marks an offset that is not yet known. Invalidate sets it back to zero.
                if (_rootHeadOffset == 0)
                {
                    this._rootHeadOffset = this.RootBlockHeadOffset(this._rootBlockCache);
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
        }

        protected virtual byte[] GemstoneReadCPDataFromRootBlock(UInt32 offset, ushort size)
        {
            byte[] data = null;

            try
            {
                InitGemstoneCPParameters();
                // The requested offset is relative to the root block head, not to the start of the
                // cache.
                int readAdd = (int)(this._rootHeadOffset + offset);
                if (this._rootBlockCache == null || size > this._rootBlockCache.Length)
                {
                    throw new CCustomException(CommRC.MissingBytes.ToString());
                }
                data = new byte[size];
                Array.Copy(this._rootBlockCache, readAdd, data, 0, size);
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return data;
        }

        /// <summary>
        /// Reads the software version text at FDI_CP_RADIO_VER_OFFSET past the head, one byte per
        /// character, up to SOFTWARE_NAME_LENGTH characters. Bytes are cast straight to char, so
        /// values above 127 become the matching Latin-1 code points, which GetSoftwareVersion later
        /// removes.
        /// </summary>
        protected virtual string GetGemstoneRadioVersion(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            StringBuilder cpRadioVersion = new StringBuilder();
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint startPos, cnt;
                startPos = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_RADIO_VER_OFFSET;
                cnt = 0;
                // Each string field ends at a NUL or at its maximum length. The index is checked
                // before a byte is read only after the first byte, so the field start itself must
                // lie inside the cache.
                while (rawCPData[startPos] != 0)
                {
                    if (startPos >= rawCPData.Length)
                    {
                        break;
                    }
                    if (cnt == SOFTWARE_NAME_LENGTH)
                    {
                        break;
                    }
                    cpRadioVersion.Append((char)rawCPData[startPos]);
                    cnt++;
                    startPos++;
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return cpRadioVersion.ToString();
        }

        /// <summary>
        /// Same scan as the version field, at FDI_CP_SERIAL_NUM_OFFSET and capped at
        /// SERIAL_NUMBER_LENGTH characters. An empty field gives an empty string, which makes the
        /// SerialNumber getter read the field again on its next get.
        /// </summary>
        protected virtual string GetGemstoneSerialNumber(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            StringBuilder cpSerialNumber = new StringBuilder();
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint startPos, cnt;
                startPos = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_SERIAL_NUM_OFFSET;
                cnt = 0;
                while (rawCPData[startPos] != 0)
                {
                    if (startPos >= rawCPData.Length)
                    {
                        break;
                    }
                    if (cnt == SERIAL_NUMBER_LENGTH)
                    {
                        break;
                    }
                    cpSerialNumber.Append((char)rawCPData[startPos]);
                    cnt++;
                    startPos++;
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return cpSerialNumber.ToString();
        }

        /// <summary>
        /// Builds the version from two 2-byte words read at fixed root-block offsets, the struct
        /// version and then the build version, and CPVersion formats them as text.
        /// </summary>
        protected virtual string GetGemstoneCPVersion(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }

                uint cpStructVerOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_STRUCT_VER_OFFSET;
                uint cpDefaultVerOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_DEFAULT_VER_OFFSET;

                ByteOrder bRadioByteOrder = this.GetByteOrder();

                byte[] structVer = new byte[2];
                // Bytes are copied in stored order into 2-byte arrays, so that each word can be
                // reversed as a unit below.
                structVer[0] = rawCPData[cpStructVerOffset];
                structVer[1] = rawCPData[cpStructVerOffset + 1];
                byte[] buildVer = new byte[2];
                buildVer[0] = rawCPData[cpDefaultVerOffset];
                buildVer[1] = rawCPData[cpDefaultVerOffset + 1];
                // The version bytes are stored little-endian and are reversed only for radios that
                // use another byte order.
                if (bRadioByteOrder != ByteOrder.LittleEndian)
                {
                    Array.Reverse(structVer);
                    Array.Reverse(buildVer);
                }
                return (new CPVersion(structVer, buildVer)).ToString();
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Unlike the other text fields, the model number has no length cap: it runs until a NUL
        /// byte or the end of the cache.
        /// </summary>
        protected virtual string GetGemstoneModelNumber(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            StringBuilder cpModelNumber = new StringBuilder();
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }

                uint startPos;
                startPos = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_MODEL_NUM_OFFSET;
                while (rawCPData[startPos] != 0)
                {
                    if (startPos >= rawCPData.Length)
                    {
                        break;
                    }
                    cpModelNumber.Append((char)rawCPData[startPos]);
                    startPos++;
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return cpModelNumber.ToString();
        }

        /// <summary>
        /// Reads the 2-byte MCC field. Example: on a little-endian radio, stored bytes 0x01 0x2C
        /// are reversed to 0x2C 0x01, which BitConverter on a little-endian host reads as 0x012C =
        /// 300.
        /// </summary>
        protected virtual UInt16 GetGemstoneHomeMCC(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            UInt16 cpHomeMCC = 0;
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint mccRawOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_HOME_MCC_OFFSET;

                byte[] mccArr = new byte[2];
                mccArr[0] = rawCPData[mccRawOffset];
                mccArr[1] = rawCPData[mccRawOffset + 1];
                // MCC and MNC are stored big-endian, so the bytes are reversed on a little-endian
                // radio before BitConverter reads them.
                if (GetByteOrder() == ByteOrder.LittleEndian)
                {
                    Array.Reverse(mccArr);
                    cpHomeMCC = BitConverter.ToUInt16(mccArr, 0);
                }
                else
                {
                    cpHomeMCC = BitConverter.ToUInt16(mccArr, 0);
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return cpHomeMCC;
        }

        /// <summary>
        /// Reads the 2-byte MNC field with the same byte handling as the MCC and widens it to int,
        /// so the result lies from 0 to 65535 and is never the -1 marker.
        /// </summary>
        protected virtual int GetGemstoneHomeMNC(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            UInt16 cpHomeMNC = 0;
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint mccRawOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_HOME_MNC_OFFSET;

                byte[] mccArr = new byte[2];
                mccArr[0] = rawCPData[mccRawOffset];
                mccArr[1] = rawCPData[mccRawOffset + 1];
                if (GetByteOrder() == ByteOrder.LittleEndian)
                {
                    Array.Reverse(mccArr);
                    cpHomeMNC = BitConverter.ToUInt16(mccArr, 0);
                }
                else
                {
                    cpHomeMNC = BitConverter.ToUInt16(mccArr, 0);
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return cpHomeMNC;
        }

        /// <summary>
        /// Example: on a little-endian radio and host, stored bytes 00 01 E2 40 are reversed and
        /// read as 0x0001E240 = 123456.
        /// </summary>
        protected virtual int GetGemstoneIssi(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint issiRawOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_ISSI_OFFSET;

                byte[] issiArr = new byte[4];
                Array.Copy(rawCPData, issiRawOffset, issiArr, 0, issiArr.Length);
                // The ISSI is a 4-byte big-endian field that is turned into host order the same
                // way as the MCC.
                if (GetByteOrder() == ByteOrder.LittleEndian)
                {
                    Array.Reverse(issiArr);
                }
                return (int)(BitConverter.ToUInt32(issiArr, 0));
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Example: bytes 12 34 56 78 9A BC DE F0 give "123456789ABCDEF0", and removing index 15
        /// leaves "123456789ABCDEF". The hex digits are upper case.
        /// </summary>
        protected virtual string GetGemstoneTEI(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint teiRawOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_TEI_OFFSET;
                int tempHexByteMax = 15;
                byte[] teiArr = new byte[8];
                Array.Copy(rawCPData, teiRawOffset, teiArr, 0, teiArr.Length);
                StringBuilder hexStrong = new StringBuilder();
                for (int i = 0; i < teiArr.Length; i++)
                {
                    hexStrong.Append(String.Format("{0:X2}", teiArr[i]));
                }
                // Eight bytes give 16 hex digits. The digit at index 15, the last one, is removed,
                // so the TEI is 15 digits long.
                hexStrong.Remove(tempHexByteMax, 1);
                return hexStrong.ToString();
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Array.Copy needs 100 bytes from the field offset inside the cache. A shorter cache makes
        /// it throw, and that error is rewrapped with the generic code.
        /// </summary>
        protected virtual byte[] GetGemstoneRadioPassword(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            try
            {
                if (rawCPData == null)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "codeplug raw data is null!");
                }
                if (rootHeadOffset == 0)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "wrong value of offset of root block head!");
                }
                uint arpRawOffset = rootHeadOffset + (uint)TetraCommConstants.FDI_CP_RPP_OFFSET;
                // The radio password field is taken as a fixed 100 bytes from the root block.
                byte[] arpArr = new byte[100];
                Array.Copy(rawCPData, arpRawOffset, arpArr, 0, arpArr.Length);
                return arpArr;
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
        }

        #region ParseVirtual Region
        /// <summary>
        /// given a flash address, return if it's in a valid gemstone virtual flash region
        /// </summary>
        /// <param name="flashAddress"></param>
        /// <returns></returns>
        protected bool AddressValidInVirtualFlashRegion(
            uint flashAddress, out uint adjAdd)
        {
            // Returns true when the address lies in the used part of its region; otherwise it
            // returns false and sets adjAdd to the clamp target. An address outside every known
            // region throws InputError. Example: for a BOOT2 region at 0x1000 with a fixed size of
            // 0x800, 0x1900 gives false and adjAdd 0x17FF.
            bool bResult = true;
            adjAdd = 0;
            try
            {
                uint regionStAdd = 0;
                GemstoneFlashType regionType;
                bResult = GemstoneVMInfo.GetGemstoneFlashRegionInfo(flashAddress, out regionStAdd, out regionType);
                if (!bResult)
                {
                    throw new CCustomException(CommRC.InputError.ToString(), "invalid virtual flash address");
                }
                // From here on bResult holds whether the address is inside the used part, not
                // whether its region was found.
                bResult = false;
                switch (regionType)
                {
                    case GemstoneFlashType.BOOT2:
                        {
                            // BOOT2 has a fixed region size, so any address at or beyond that size
                            // is clamped to the last byte of the region.
                            if (flashAddress < regionStAdd + GemstoneVMInfo.GEMSTONE_BOOT2_REGION_SIZE)
                            {
                                bResult = true;
                            }
                            else
                            {
                                adjAdd = (regionStAdd + GemstoneVMInfo.GEMSTONE_BOOT2_REGION_SIZE - 1);
                            }
                        }
                        break;
                    case GemstoneFlashType.RELINFO:
                        {
                            // The release info size depends on the model and codeplug version, and
                            // reading CodeplugVersion may parse the root block when it is not
                            // cached yet.
                            if (flashAddress <
                                regionStAdd + GemstoneVMInfo.GetReleaseInfoSize(CommonModelNumber, CodeplugVersion))
                            {
                                bResult = true;
                            }
                            else
                            {
                                adjAdd = (regionStAdd + GemstoneVMInfo.GetReleaseInfoSize(CommonModelNumber, CodeplugVersion) - 1);
                            }
                        }
                        break;
                    default:
                        {
                            uint actualSize = 0;
                            ErrorReason failureReason = ErrorReason.Unknown;
                            // For flash pack slots the bound is the size written in the image
                            // head. A slot whose head cannot be read is clamped to its start.
                            bResult = GetVirtualFlashRegionActualSize(regionStAdd, out actualSize, out failureReason);
                            if (bResult)
                            {
                                bResult = false;
                                if (flashAddress < regionStAdd + actualSize)
                                {
                                    bResult = true;
                                }
                                else
                                {
                                    adjAdd = (regionStAdd + actualSize - 1);
                                }
                            }
                            else
                            {
                                adjAdd = regionStAdd;// from beginning of empty slot
                            }
                        }
                        break;
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return bResult;
        }

        /// <summary>
        /// given a virtual flash region, get it's actual occupied size if it's FlashPack
        /// if it's not flashpack(Boot2, Release Info), return the predefined size
        /// </summary>
        /// <param name="flashAddress"></param>
        /// <param name="actualSize"></param>
        /// <returns></returns>
        protected bool GetVirtualFlashRegionActualSize(
            UInt32 flashAddress, out UInt32 actualSize, out ErrorReason reason)
        {
            // Finds the region that holds flashAddress and reads the 32-byte head at the region
            // start, not at flashAddress. An address outside every region gives false with
            // InvalidAddress; a head that cannot be read gives false with the reason from
            // ReadVirtualFlashRegionHeader.
            bool bResult = true;
            actualSize = 0;
            reason = ErrorReason.Unknown;
            uint regionStAdd = 0;
            GemstoneFlashType regionType = GemstoneFlashType.UNKNOWN;
            MemoryImage headData = null;
            try
            {
                if (!GemstoneVMInfo.GetGemstoneFlashRegionInfo(flashAddress, out regionStAdd, out regionType))
                {
                    reason = ErrorReason.InvalidAddress;
                    bResult = false;
                }
                if (bResult)
                {
                    switch (regionType)
                    {
                        case GemstoneFlashType.BOOT2:
                            {
                                if (ReadVirtualFlashRegionHeader(regionStAdd, true, out headData, out reason))
                                {
                                    headData.CompactUnits();
                                    // The size field at byte 4 is read in the host's byte order.
                                    // Example: a field of 0x900 with a fixed region size of 0x800
                                    // is capped to 0x800.
                                    actualSize = BitConverter.ToUInt32(headData[0].Data, 4);
                                    // The size field at byte 4 of the head is capped at the fixed
                                    // BOOT2 region size.
                                    actualSize = (actualSize <= GemstoneVMInfo.GEMSTONE_BOOT2_REGION_SIZE) ?
                                        actualSize : GemstoneVMInfo.GEMSTONE_BOOT2_REGION_SIZE;
                                }
                                else
                                {
                                    bResult = false;
                                }
                            }
                            break;
                        case GemstoneFlashType.RELINFO:
                            {
                                if (ReadVirtualFlashRegionHeader(regionStAdd, true, out headData, out reason))
                                {
                                    // Release info has no size field of its own, so a fixed size
                                    // for the model and codeplug version is used once the head can
                                    // be read.
                                    actualSize = GemstoneVMInfo.GetReleaseInfoSize(CommonModelNumber, CodeplugVersion);
                                }
                                else
                                {
                                    bResult = false;
                                }
                            }
                            break;
                        default:
                            {
                                // Flash pack heads are read once and not retried, because an empty
                                // slot is an expected case.
                                if (ReadVirtualFlashRegionHeader(regionStAdd, false, out headData, out reason))
                                {
                                    headData.CompactUnits();
                                    // No cap applies to flash pack slots, so the size written in
                                    // the head bounds the reads and erases of that slot.
                                    actualSize = BitConverter.ToUInt32(headData[0].Data, 4);
                                }
                                else
                                {
                                    bResult = false;
                                }
                            }
                            break;
                    }
                }

            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return bResult;
        }

        /// <summary>
        /// Splits an inclusive virtual address range into one entry per used region, each with the
        /// bytes to read, and skips slots that have no image head.
        /// </summary>
        protected bool ParseVirtualFlashRegions(UInt32 startAddress, UInt32 endAddress,
            out List<VirtualFlashInfo> flashInfoList)
        {
            bool bResult = true;
            flashInfoList = new List<VirtualFlashInfo>();
            uint adjustedAddress = 0;
            ErrorReason failureReason = ErrorReason.Unknown;
            try
            {
                // An empty or inverted range gives false with an empty list. Both ends must also
                // lie inside a known flash region.
                if (endAddress <= startAddress)
                {
                    return false;
                }
                if (!(GemstoneVMInfo.AddressInGemstoneFlashRegion(startAddress) &&
                    GemstoneVMInfo.AddressInGemstoneFlashRegion(endAddress)))
                {
                    return false;
                }
                // A start or end beyond the used part of its region is moved to the region's last
                // used byte, or to the region start when the slot is empty.
                bResult = AddressValidInVirtualFlashRegion(startAddress, out adjustedAddress);
                if (!bResult)
                {
                    startAddress = adjustedAddress;
                }
                bResult = AddressValidInVirtualFlashRegion(endAddress, out adjustedAddress);
                if (!bResult)
                {
                    endAddress = adjustedAddress;
                }

                bResult = true;
                uint actualSize = 0;
                bool isFirstRound = true;
                // regionStartAdd walks the range: at the top of each pass it holds the address to
                // read from, after the size step it holds that region's last used byte, and
                // JumpToNextRegionStart then moves it to the next region's start.
                uint regionStartAdd = startAddress;
                while (bResult)
                {
                    bResult = GetVirtualFlashRegionActualSize(regionStartAdd, out actualSize, out failureReason);
                    if (bResult)
                    {
                        VirtualFlashInfo flashInfo = new VirtualFlashInfo();
                        flashInfo.StartAddress = regionStartAdd;
                        flashInfo.ActualSize = actualSize;
                        // Only the first region read in the walk can begin partway in, because
                        // later regions are reached through JumpToNextRegionStart; a headless slot
                        // also clears the first-round flag.
                        if (isFirstRound)
                        {
                            regionStartAdd += flashInfo.ActualSize - (regionStartAdd - GemstoneVMInfo.GetRegionStartAddress(regionStartAdd)) - 1;
                        }
                        else
                        {
                            // Later regions start at their first byte. Example: a region at 2048
                            // with an actual size of 100 ends at 2048 + 99 = 2147.
                            regionStartAdd += flashInfo.ActualSize - 1;
                        }
                        // While the region's last used byte lies before the end address, this
                        // region is taken whole from StartAddress and the walk goes on.
                        if (regionStartAdd < endAddress)
                        {
                            if (isFirstRound)
                            {
                                // The first region is read only from the requested start onward,
                                // so the part of the region before that start is left out of the
                                // read size.
                                flashInfo.SizeNeedToRead = flashInfo.ActualSize -
                                    (flashInfo.StartAddress - GemstoneVMInfo.GetRegionStartAddress(regionStartAdd));
                                isFirstRound = false;
                            }
                            else
                            {
                                flashInfo.SizeNeedToRead = flashInfo.ActualSize;
                            }
                        }
                        else
                        {
                            // A last region that begins exactly at the end address adds no entry,
                            // and the loop stops there.
                            if (endAddress == flashInfo.StartAddress)
                            {
                                break;
                            }
                            // An end address past the region's used part takes the whole
                            // ActualSize from StartAddress.
                            if (endAddress > flashInfo.StartAddress + flashInfo.ActualSize)
                            {
                                flashInfo.SizeNeedToRead = flashInfo.ActualSize;
                            }
                            else
                            {
                                // The read is inclusive of the end address, so a region that
                                // starts at 1000 and ends its read at 1099 gives 1099 - 1000 + 1 =
                                // 100 bytes.
                                flashInfo.SizeNeedToRead = endAddress - flashInfo.StartAddress + 1;
                            }
                            flashInfoList.Add(flashInfo);
                            break;
                        }

                        flashInfoList.Add(flashInfo);
                        // The next region is found from the region's last byte, so regionStartAdd
                        // has to hold that address at this point.
                        bResult = GemstoneVMInfo.JumpToNextRegionStart(regionStartAdd, out regionStartAdd);
                        // An end address at or beyond the next region's start continues the walk;
                        // otherwise the list is complete.
                        if (regionStartAdd <= endAddress)
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Only a slot without an image head is stepped over. Any other failure
                        // ends the walk, and the method then returns false.
                        if (!bResult && failureReason != ErrorReason.NoImageHead)
                        {
                            break;
                        }
                        else
                        {
                            if (isFirstRound)
                            {
                                isFirstRound = false;
                            }
                            bResult = true;
                        }

                        // From a headless slot the jump starts at regionStartAdd itself, which is
                        // that slot's start or the requested start on the first pass.
                        bResult = GemstoneVMInfo.JumpToNextRegionStart(regionStartAdd, out regionStartAdd);
                        if (regionStartAdd > endAddress)
                        {
                            break;
                        }
                    }
                }
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            return bResult;
        }

        /// <summary>
        /// Reads the 32-byte head at startAdd with progress off into headerImage. True means
        /// headerImage holds the read data; false comes with NoImageHead or Unknown in reason.
        /// </summary>
        protected bool ReadVirtualFlashRegionHeader(uint startAdd, bool bRetry,
            out MemoryImage headerImage, out ErrorReason reason)
        {
            bool bResult = true;
            reason = ErrorReason.Unknown;
            headerImage = null;
            int retryCount = 0;
            // Empty-block replies are retried up to three times when retrying is asked for. Any
            // other custom error stops at once with reason Unknown.
            if (bRetry)
            {
                retryCount = 3;
            }
            else
            {
                retryCount = 1;
            }
            while (retryCount > 0)
            {
                try
                {
                    headerImage = DoReadImage(startAdd.ToString(), FLASHPACK_IMAGE_HEADER_SIZE,
                        this._devInfo.UseCompress, false, ProgressStatus.ReadSingleStart);
                }
                catch (CCustomException cce)
                {
                    if (cce.ErrorID == CommRC.GoodNoDataBlock.ToString())
                    {
                        retryCount--;
                        if (retryCount == 0)
                        {
                            bResult = false;
                            reason = ErrorReason.NoImageHead;
                        }
                    }
                    else
                    {
                        bResult = false;
                        reason = ErrorReason.Unknown;
                        break;
                    }
                    continue;
                }
                catch (Exception)
                {
                    // A failure that is not a custom error is also taken to mean that no image
                    // head is present.
                    bResult = false;
                    reason = ErrorReason.NoImageHead;
                }
                // A successful read, or a non-custom failure, reaches this break and ends the loop
                // at once.
                break;
            }
            return bResult;
        }
        #endregion

        #region FP Date
        /// <summary>
        /// Caches the model number text from the root block. Failures leave an empty string, so the
        /// next get reads the field again.
        /// </summary>
        protected override string ModelNumber
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_devInfo.ModelNumber))
                        {
                            InitGemstoneCPParameters();
                            _devInfo.ModelNumber = GetGemstoneModelNumber(this._rootBlockCache, this._rootHeadOffset);
                        }
                    }
                    catch (CCustomException cce)
                    {
                        if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                        {
                            CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                        }
                        _devInfo.ModelNumber = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                        _devInfo.ModelNumber = string.Empty;
                    }
                    return _devInfo.ModelNumber;
                }
            }
        }

        /// <summary>
        /// Sends one clear-corrupt-flag message on the Transport property and accepts NoError or
        /// SecurityInvalid. Any other code is written to the transport log and thrown.
        /// </summary>
        protected void CleanCorruptFlag()
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.CleanCorruptFlag");
            try
            {
                CommRC resultCode = CommRC.NoError;
                SBEPCleanCorruptFlag sBepFlagCmdC = new SBEPCleanCorruptFlag(Transport);
                sBepFlagCmdC.ExecuteMessage();
                resultCode = SbepOpResultToCommRC.Covert(sBepFlagCmdC.OperationResult);
                // A SecurityInvalid reply is taken as success.
                if (resultCode == CommRC.NoError)
                {
                    return;
                }
                else if (resultCode == CommRC.SecurityInvalid)
                {
                    return;
                }
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, resultCode.ToString() + " in GetCpuID()");
                }
                throw new CCustomException(resultCode.ToString());
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.CleanCorruptFlag", "");
            }
        }

        /// <summary>
        /// Same pattern as CleanCorruptFlag with the set message: the same two accepted codes and
        /// the same throw for any other reply.
        /// </summary>
        protected void SetCorruptFlag()
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseVirtualAddressSeqMgr.SetCorruptFlag");
            try
            {
                CommRC resultCode = CommRC.NoError;
                SBEPSetCorruptFlag sBepFlagCmdC = new SBEPSetCorruptFlag(Transport);
                sBepFlagCmdC.ExecuteMessage();
                resultCode = SbepOpResultToCommRC.Covert(sBepFlagCmdC.OperationResult);
                if (resultCode == CommRC.NoError)
                {
                    return;
                }
                else if (resultCode == CommRC.SecurityInvalid)
                {
                    return;
                }
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, resultCode.ToString() + " in GetCpuID()");
                }
                throw new CCustomException(resultCode.ToString());
            }
            catch (CCustomException cce)
            {
                CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                throw;
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance
                  ("TetraBaseVirtualAddressSeqMgr.SetCorruptFlag", "");
            }
        }

        /// <summary>
        /// Always reports that FDT is not supported, whatever fdtInfo holds.
        /// </summary>
        protected override void TestFdtCmd(TestFDTCmdInfo fdtInfo, out string strResult)
        {
            strResult = "This model does not support FDT";
        }
        #endregion

        #region Get Device Data

        /// <summary>
        /// Looks up the model type for the current model number and home MCC. It gives 0 when the
        /// MCC is encrypted, when the lookup finds no model, or on any error. HomeMCC is read
        /// twice, and each read works out CPAUtil.AMC again over the cached MCC.
        /// </summary>
        private UInt16 GetRadioModelType()
        {
            try
            {
                // An encrypted home MCC gives 0 without any model lookup.
                if (MCCConverter.IsHomeMccEncrypted(HomeMCC))
                {
                    return 0;
                }
                TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(ModelNumber,
                    MCCConverter.ToString(HomeMCC));
                if (model == null)
                {
                    throw new CCustomException(CommRC.FlashTetraDevice_NoCommandLoadedIntoTool.ToString(), "model interface is null!");
                }

                return (UInt16)model.ModelType;
            }
            catch (CCustomException cce)
            {
                if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                {
                    CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                }
                return 0;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                return 0;
            }
        }



        private string GetSoftwareVersion()
        {
            try
            {
                if (string.IsNullOrEmpty(_devInfo.SoftwareVersion))
                {
                    InitGemstoneCPParameters();
                    _devInfo.SoftwareVersion = GetGemstoneRadioVersion(this._rootBlockCache, this._rootHeadOffset);
                    // Radios with no version string in the root block fall back to the version
                    // kept in the release ID area.
                    if (string.IsNullOrEmpty(_devInfo.SoftwareVersion))
                    {
                        // The ReleaseID flag is true only when the hardware type is FRODO.
                        ReleaseID tempReleaseID = new ReleaseID(TetraUtil.GetGemstoneRadioType(HwID) == GemstoneRadioType.FRODO);
                        // GetReleaseIDImageData gives null when no candidate pointer yields a full
                        // read, and that null is passed on to Init.
                        byte[] reIDBuf = GetReleaseIDImageData();
                        CommRC tempResultCode = CommRC.NoError;
                        // Init needs the byte order, model type and codeplug version, so this
                        // fallback may cause further codeplug reads through those properties.
                        if (!tempReleaseID.Init(this.ByteOrder, ModelType, CodeplugVersion,
                            reIDBuf, out tempResultCode))
                        {
                            throw new CCustomException(CommRC.ReleaseIDExceptionFailed.ToString(), "Internal Error is: " + tempResultCode.ToString());
                        }
                        string tempStrSwInfo = string.Empty;
                        if (!tempReleaseID.GetStrSwInfo(out tempStrSwInfo))
                        {
                            throw new CCustomException(CommRC.ParseReleaseIDExceptionFailed.ToString());
                        }
                        _devInfo.SoftwareVersion = tempStrSwInfo;
                    }
                }
            }
            catch (CCustomException cce)
            {
                if (cce.ErrorCode != CommRC.CPInvalid.ToString())
                {
                    CommLoggerManager.GetLogger(this).Error(cce.ErrorID, cce);
                }
                _devInfo.SoftwareVersion = string.Empty;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this).Error("Generic Error", ex);
                _devInfo.SoftwareVersion = string.Empty;
            }

            // Non-ASCII characters are removed, along with surrounding white space.
            return Regex.Replace(_devInfo.SoftwareVersion, @"[^\u0000-\u007F]", "").Trim();
        }
        #endregion

        #region Radio Services

        /// <summary>
        /// Builds and executes the restore message on _transport and throws the converted code on
        /// any failure, SecurityInvalid included, which several other methods here accept.
        /// </summary>
        private void DoRestorePDV2Radio()
        {
            CommRC resultCode = CommRC.NoError;
            SBEPRestorePDV2Radio sbepRestorePDV2 = new SBEPRestorePDV2Radio(_transport);
            sbepRestorePDV2.ExecuteMessage();
            resultCode = SbepOpResultToCommRC.Covert(sbepRestorePDV2.OperationResult);
            if (resultCode != CommRC.NoError)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, resultCode.ToString() + " in RestorePDV2Radio()");
                }
                throw new CCustomException(resultCode.ToString());
            }
        }

        /// <summary>
        /// Gets platform information from the radio as XML text and turns each child of the root
        /// element into a name and trimmed-text entry.
        /// </summary>
        private Dictionary<String, String> DoGetPlatformInfo()
        {
            Dictionary<String, String> idReadData = new Dictionary<String, String>();
            CommRC resultCode = CommRC.NoError;
            // A missing transport skips the request, and the method then gives back an empty
            // dictionary instead of throwing.
            if (resultCode == CommRC.NoError && _transport == null)
            {
                resultCode = CommRC.InputError;
            }
            if (resultCode == CommRC.NoError)
            {
                SBEPGetPlatformInfo sbepHWPlatInfo = new SBEPGetPlatformInfo(_transport);
                sbepHWPlatInfo.ExecuteMessage();
                resultCode = SbepOpResultToCommRC.Covert(sbepHWPlatInfo.OperationResult);
                if (resultCode == CommRC.NoError)
                {
                    byte[] returnData = new byte[sbepHWPlatInfo.Data.Length];
                    Array.Copy(sbepHWPlatInfo.Data, returnData, sbepHWPlatInfo.Data.Length);
                    // The reply is decoded as ASCII, and NUL bytes at either end are trimmed
                    // before parsing.
                    string readString = Encoding.ASCII.GetString(returnData).Trim('\0');
                    XmlDocument xdoc = new XmlDocument();
                    // No resolver is set, so the platform XML cannot load outside entities.
                    xdoc.XmlResolver = null;
                    xdoc.LoadXml(readString);

                    // Each child node is cast to XmlElement, so a non-element child such as a text
                    // or comment node throws InvalidCastException, and a repeated element name
                    // makes Add throw.
                    foreach (XmlElement elem in xdoc.DocumentElement)
                    {
                        if (elem != null)
                        {
                            idReadData.Add(elem.Name, elem.InnerText.Trim());

                        }
                    }
                }
                else if (resultCode == CommRC.SecurityInvalid)
                {
                    // A SecurityInvalid reply gives back an empty dictionary instead of throwing.
                    return idReadData;
                }
                else
                {
                    if (_transport != null)
                    {
                        TransportLogger.WriteInfo(_transport.PortName, resultCode.ToString() + " in GetPlatformInfo()");
                    }
                    throw new CCustomException(resultCode.ToString());
                }
            }
            return idReadData;
        }
        #endregion

        #region Boot reason
        /// <summary>
        /// Queries the boot reason. NoError gives the radio's value, and any code other than
        /// NoError or SecurityInvalid is logged and thrown. PartionHealthState maps the result.
        /// </summary>
        private int GetBootReason()
        {
            CommRC resultCode = CommRC.NoError;
            int readReason = 0;

            SBEPGetBootModeReason sbepReason = new SBEPGetBootModeReason(Transport);
            sbepReason.ExecuteMessage();
            resultCode = SbepOpResultToCommRC.Covert(sbepReason.OperationResult);
            if (resultCode == CommRC.NoError)
            {
                readReason = sbepReason.BootReason;
            }
            else if (resultCode == CommRC.SecurityInvalid)
            {
                // A SecurityInvalid reply counts as boot reason 0.
                readReason = 0;
                return readReason;
            }
            else
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, resultCode.ToString() + " in GetBootReason()");
                }
                throw new CCustomException(resultCode.ToString());
            }
            return readReason;
        }
        #endregion

        #region Create slot
        /// <summary>
        /// create the flash pack slot addresses
        /// </summary>
        private void CreateFPSlot()
        {
            // Slot i begins at FLASHPACK_START_ADDRESS + i * FLASHPACK_SLOT_SIZE, so slot 2 begins
            // two slot sizes past the start.
            UInt32 lastStartAddr = TetraCommConstants.FLASHPACK_START_ADDRESS;
            _devInfo.BMPRadioFPSlots[0] = TetraCommConstants.FLASHPACK_START_ADDRESS;
            // The loop fills indexes 1 to FLASHPACK_SLOTS_NUMBER - 1, so BMPRadioFPSlots must hold
            // at least that many entries. The table is rebuilt from constants on every call.
            for (int i = 1; i < TetraCommConstants.FLASHPACK_SLOTS_NUMBER; i++)
            {
                _devInfo.BMPRadioFPSlots[i] = lastStartAddr + TetraCommConstants.FLASHPACK_SLOT_SIZE;
                lastStartAddr = _devInfo.BMPRadioFPSlots[i];
            }
        }

        /// <summary>
        /// decrypte the HomeMCC store into codeplug
        /// </summary>
        /// <param name="rawCPData"></param>
        /// <param name="rootHeadOffset"></param>
        /// <returns></returns>
        private UInt16 GetDecrypedGemstoneHomeMCC(byte[] rawCPData, UInt32 rootHeadOffset)
        {
            // Reads the stored MCC through GetGemstoneHomeMCC, passes it to
            // MCCConverter.DecrypteHomeMcc and narrows the result back to 16 bits.
            return (UInt16)MCCConverter.DecrypteHomeMcc(Convert.ToUInt32(this.GetGemstoneHomeMCC(rawCPData, rootHeadOffset)));
        }

        /// <summary>
        /// Reads a whole region by type and saves it as an .s19 file named after the CPU ID, in a
        /// hidden folder for each region type under FlashRegionBackupDir. Failures come back
        /// through the return value and errorReason: ReadRegionImageFail for an unknown region,
        /// LoadRegionImageFail when the SRecord cannot be built, and BackupRegionFileFail when the
        /// file write fails.
        /// </summary>
        private bool BackupFlashRegion(GemstoneFlashType regionType, out string backupFilePath, out CommRC errorReason)
        {
            bool bResult = false;
            backupFilePath = string.Empty;
            uint startAdd = 0;
            uint endAdd = 0;
            errorReason = CommRC.NoError;
            MemoryImage regionData = null;

            bResult = GemstoneVMInfo.GetRegionStartEndAddByType(regionType, out startAdd, out endAdd);
            if (bResult)
            {
                ResetProgress();
                // The end address is inclusive, so the byte count is end - start + 1.
                regionData = this.ReadImage(startAdd.ToString(), (endAdd - startAdd + 1), true);
            }
            if (regionData == null)
            {
                bResult = false;
                errorReason = CommRC.ReadRegionImageFail;
            }
            if (bResult)
            {
                string regionFolder = Path.GetFullPath(TetraCommConstants.FlashRegionBackupDir);

                if (!Directory.Exists(regionFolder))
                {
                    // Folders are marked hidden only when this method creates them; a folder that
                    // already exists keeps its attributes.
                    Directory.CreateDirectory(regionFolder);
                    FileAttributes attr = File.GetAttributes(regionFolder);
                    File.SetAttributes(regionFolder, attr | FileAttributes.Hidden);
                }

                // The region type's enum name becomes the subfolder name.
                regionFolder = regionFolder + "\\" + regionType.ToString();
                regionFolder = Path.GetFullPath(regionFolder);
                if (!Directory.Exists(regionFolder))
                {
                    Directory.CreateDirectory(regionFolder);
                    FileAttributes attr = File.GetAttributes(regionFolder);
                    File.SetAttributes(regionFolder, attr | FileAttributes.Hidden);
                }

                // The backup file is named after the radio's CPU ID and placed in a hidden folder
                // for each region type.
                string regionFile = CpuID + ".s19";
                string backupfile = regionFolder + "\\" + regionFile;
                SRecord sRegionRecord = new SRecord();
                // The S-record remark is a fixed prefix followed by EBO_INTEL written as a decimal
                // number.
                string remark = "^s=Flash Report^o=";
                remark += string.Format("{0:D}", TetraCommConstants.EBO_INTEL);
                bResult = sRegionRecord.LoadFromImage(regionData, remark, 28u);
                if (!bResult)
                { errorReason = CommRC.LoadRegionImageFail; }
                if (bResult)
                {
                    bResult = sRegionRecord.WriteToS19WithCryptAndCompress(backupfile);
                }
                if (bResult)
                {
                    backupFilePath = backupfile;
                }
            }
            if (!bResult && errorReason == CommRC.NoError)
            {
                errorReason = CommRC.BackupRegionFileFail;
            }
            return bResult;
        }

        /// <summary>
        /// The extension test lowercases the text, so "X.S19" is accepted too. Other extensions
        /// give false with ImageFormatWrong, and a file that cannot be parsed gives
        /// LoadRegionFileFail.
        /// </summary>
        private bool WriteFlashRegion(string regionRecordPath, out CommRC errorReason)
        {
            bool bResult = false;
            errorReason = CommRC.NoError;

            // Only .s19 files are accepted. The image is erased before it is written.
            if (Path.GetExtension(regionRecordPath).ToLower() == ".s19")
            {
                SRecord sRecord = new SRecord();
                // A missing file sets ReadRegionFileFail, but LoadFromFile still runs and its
                // result replaces bResult.
                if (!File.Exists(regionRecordPath))
                {
                    bResult = false;
                    errorReason = CommRC.ReadRegionFileFail;
                }
                bResult = sRecord.LoadFromFile(regionRecordPath);
                if (bResult)
                {
                    sRecord.Image.CompactUnits();
                    DoEraseImage(sRecord.Image, ProgressStatus.EraseFlashDone);
                    DoWriteImage(sRecord.Image, this._devInfo.UseCompress, false, ProgressStatus.WriteFlashDone);
                    //use false to enforce the upgrade all image.
                }
                else
                {
                    errorReason = CommRC.LoadRegionFileFail;
                }
            }
            else
            {
                errorReason = CommRC.ImageFormatWrong;
            }
            return bResult;
        }

        #endregion

        #region Local Language
        /// <summary>
        /// Tries three pointer values in order, the one for the codeplug version and model and then
        /// two fixed ones, and gives back the first release ID that reads back in full as one unit.
        /// Each pointer goes through ByteOrderOp.ReverseBytesRaw on little-endian radios. It gives
        /// null when flash attributes cannot be read, the byte order is undefined, or no candidate
        /// works.
        /// </summary>
        protected override byte[] GetReleaseIDImageData()
        {
            FlashAttribute flash;
            if (!GetFlashAttributes(out flash))
            {
                return null;
            }
            uint[] arrRadioInfoAdd = { TetraUtil.GetReleaseIDPointer(CodeplugVersion,
                CommonModelNumber ),
                RELESE_ID_POINTER_NGCH_NMM,RELESE_ID_POINTER_NGCH_VNM };
            byte[] releaseIdBuf = null;
            foreach (UInt32 tempAdd in arrRadioInfoAdd)
            {
                try
                {
                    UInt32 tempAdd1 = 0;
                    tempAdd1 = tempAdd;

                    // An undefined byte order stops the search with a null buffer.
                    if (ByteOrder == ByteOrder.Undefined)
                    {
                        return releaseIdBuf;
                    }
                    if (ByteOrder == ByteOrder.LittleEndian)
                    {
                        ByteOrderOp.ReverseBytesRaw(ref tempAdd1);
                    }

                    uint lengthReleaseID = 0;
                    // The expected length depends on whether CheckFPExisting reports flash packs
                    // for this model and version.
                    if (TetraUtil.CheckFPExisting(CommonModelNumber, CodeplugVersion))
                    {
                        lengthReleaseID = TetraCommConstants.RELEASE_ID_SIZE_WITH_FP;
                    }
                    else
                    {
                        lengthReleaseID = TetraCommConstants.RELEASE_ID_SIZE_WITHOUT_FP;
                    }

                    // A candidate pointer is used only when the whole release ID fits inside the
                    // flash range. A read that fails or comes back short moves on to the next
                    // candidate.
                    if (flash.startAddr <= tempAdd1 && (tempAdd1 <= flash.lastAddr - lengthReleaseID))
                    {
                        // Example: for flash from 0 to 0xFFFF and a release ID of 0x100 bytes,
                        // pointers from 0 to 0xFEFF are accepted.
                        MemoryImage readReleaseIdImageData = this.ReadImage(tempAdd1.ToString(), lengthReleaseID, false);
                        readReleaseIdImageData.CompactUnits();
                        if (readReleaseIdImageData.Count != 1 || readReleaseIdImageData[0].Data.Length != lengthReleaseID)
                        {
                            continue;
                        }
                        else
                        {
                            releaseIdBuf = readReleaseIdImageData[0].Data;
                            break;
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
            return releaseIdBuf;
        }

        /// <summary>
        /// Builds a pack object from an image taken from the software file. The header is parsed
        /// from the first unit after compaction and checked against the release ID. An empty image,
        /// a header that fails the check or an unknown type gives null.
        /// </summary>
        protected FPBase CreatePack(MemoryImage fpImage, ReleaseID resID)
        {
            if (fpImage == null || fpImage.Size == 0)
            {
                return null;
            }
            fpImage.CompactUnits();
            fp_header_t tempHeader = new fp_header_t();
            tempHeader.GetHeaderfromRawData(fpImage[0].Data);
            if (CommonFPHelper.AnalizeHeader(tempHeader, resID, ByteOrder))
            {
                return CreatePack(tempHeader, fpImage[0].Data);
            }
            return null;
        }

        /// <summary>
        /// Reads the image header plus 16 bytes at addr and parses the pack header from the 16
        /// bytes after the image header. An empty slot gives false and leaves header as it was.
        /// </summary>
        protected bool ReadHeader(UInt32 addr, fp_header_t header)
        {
            MemoryImage imageData =
                ReadImageWithExactAddrSize(addr.ToString(), TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE + 16);
            imageData.CompactUnits();
            if (imageData.Count != 0)
            {
                //Analize the header from flash pack head
                byte[] data = null;
                data = IgnorImageHeader(imageData[0].Data);
                header.GetHeaderfromRawData(data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads size bytes at addr, joins all units in order into one buffer and removes the image
        /// header, so buffer holds size minus the header length when the read is complete. An empty
        /// read gives false.
        /// </summary>
        protected bool ReadPack(UInt32 addr, UInt32 size, out byte[] buffer)
        {
            buffer = null;
            MemoryImage imageData =
                ReadImageWithExactAddrSize(addr.ToString(), size);
            imageData.CompactUnits();
            if (imageData.Count != 0)
            {
                byte[] tempData = new byte[imageData.Size];
                int startIndex = 0;
                for (int i = 0; i < imageData.Count; i++)
                {
                    Array.Copy(imageData[i].Data, 0, tempData, startIndex,
                        imageData[i].Data.Length);
                    startIndex += imageData[i].Data.Length;
                }
                //Analize the header from flash pack head
                buffer = IgnorImageHeader(tempData);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the image header plus packHeader.size bytes from startAddr, builds the pack object
        /// for its type and checks its checksum.
        /// </summary>
        protected bool PackIsHealthy(UInt32 startAddr, PackHeader packHeader)
        {
            MemoryImage imageData =
                ReadImageWithExactAddrSize(startAddr.ToString(), TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE + packHeader.size);
            imageData.CompactUnits();
            byte[] tempData = new byte[imageData.Size];
            int startIndex = 0;
            for (int i = 0; i < imageData.Count; i++)
            {
                Array.Copy(imageData[i].Data, 0, tempData, startIndex, imageData[i].Data.Length);
                startIndex += imageData[i].Data.Length;
            }
            byte[] buffer = IgnorImageHeader(tempData);

            FPBase tempFP = null;
            // A pack counts as healthy only when every byte the header promises is read and its
            // checksum matches. Unknown types do not count.
            if (imageData.Size - TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE == packHeader.size)
            {
                switch (packHeader.type)
                {
                    case fp_pack_type_t.FP_PACK_TYPE_LANGUAGE_PACK:
                        tempFP = new FPLanguagePack(buffer, packHeader.size, ByteOrder);
                        break;
                    case fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE:
                        tempFP = new FPLocalLanguage(buffer, packHeader.size, ByteOrder);
                        break;
                    case fp_pack_type_t.FP_PACK_TYPE_FONT:
                        tempFP = new FPFontPack(buffer, packHeader.size, ByteOrder);
                        break;
                    case fp_pack_type_t.FP_PACK_TYPE_BOOT_MOBILE:
                    case fp_pack_type_t.FP_PACK_TYPE_BMP_PERIPHERAL_TABLE:
                    case fp_pack_type_t.FP_PACK_TYPE_DATAPIC:
                    case fp_pack_type_t.FP_PACK_TYPE_HAZEL_MOBILE:
                    case fp_pack_type_t.FP_PACK_TYPE_HAZEL_PERIPHERAL_TABLE:
                    case fp_pack_type_t.FP_PACK_TYPE_BOOT2:
                        tempFP = new FPMandatoryPack(buffer, packHeader.size, ByteOrder);
                        break;
                    default:
                        return false;
                }
                if (tempFP != null && tempFP.IsChecksumCorrect())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Chooses the pack class from header.pack_type and lets it parse data using pack_size.
        /// Unknown types, empty data or a pack size of 0 give null.
        /// </summary>
        protected FPBase CreatePack(fp_header_t header, byte[] data)
        {
            if (data == null || data.Length == 0 || header.pack_size == 0)
            {
                return null;
            }
            FPBase tempFP = null;
            switch (header.pack_type)
            {
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_LANGUAGE_PACK:
                    tempFP = new FPLanguagePack(data, header.pack_size, ByteOrder);
                    break;
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_FONT:
                    tempFP = new FPFontPack(data, header.pack_size, ByteOrder);
                    break;
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE:
                    tempFP = new FPLocalLanguage(data, header.pack_size, ByteOrder);
                    break;
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_BOOT_MOBILE:
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_BMP_PERIPHERAL_TABLE:
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_DATAPIC:
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_HAZEL_MOBILE:
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_HAZEL_PERIPHERAL_TABLE:
                case (UInt32)fp_pack_type_t.FP_PACK_TYPE_BOOT2:
                    tempFP = new FPMandatoryPack(data, header.pack_size, ByteOrder);
                    break;
                default:
                    break;
            }
            // A pack whose data fails to initialize is given back as null.
            if (tempFP != null && !(tempFP.InitData()))
            {
                tempFP = null;
            }

            return tempFP;
        }

        /// <summary>
        /// Builds the image header put in front of every pack written to a slot: FLASHPACK_IMAGE_ID
        /// at SECTION_ID_OFFSET and the total length at FLASHPACK_IMAGE_SIZE_OFFSET, with every
        /// other byte zero and the numbers in host byte order.
        /// </summary>
        private static Byte[] InitFPImageHeader(Byte[] packData)
        {
            Byte[] header = new Byte[TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE];
            Byte[] imageTag = null;

            imageTag = System.BitConverter.GetBytes(TetraCommConstants.FLASHPACK_IMAGE_ID);
            Array.Copy(imageTag, 0, header, (int)TetraCommConstants.SECTION_ID_OFFSET, imageTag.Length);

            // The size field counts the header as well as the pack data.
            imageTag = BitConverter.GetBytes(TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE + packData.Length);
            // Example: 1000 bytes of pack data and a 32-byte header store 1032.
            Array.Copy(imageTag, 0, header, (int)TetraCommConstants.FLASHPACK_IMAGE_SIZE_OFFSET, imageTag.Length);
            return header;
        }

        /// <summary>
        /// Reads the start of slot llpAddr and gives back a header summary for the pack there, or
        /// null when the read fails, the header does not match the release ID or the pack size is
        /// 0. The read length is the shared header size plus 16 plus the local 32-byte constant.
        /// </summary>
        protected PackHeader ReadAnalizellpInfo(UInt32 llpAddr, ReleaseID resID)
        {
            PackHeader pack = null;
            fp_header_t header = new fp_header_t();
            bool readOk = true;
            byte[] buffer = null;
            Byte[] data = new byte[16];
            // The buffer left after the image header is removed must hold at least the 16-byte
            // pack header.
            if (!ReadPack(llpAddr, TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE + 16 +
                FLASHPACK_IMAGE_HEADER_SIZE, out buffer))
            {
                readOk = false;
            }
            else
            {
                if (buffer.Length >= 16)
                {
                    Array.Copy(buffer, 0, data, 0, 16);
                    header.GetHeaderfromRawData(data);
                }
                else
                {
                    readOk = false;
                }
            }
            if (readOk && !CommonFPHelper.AnalizeHeader(header, resID, ByteOrder))
            {
                readOk = false;
            }
            if (readOk && header.pack_size == 0)
            {
                readOk = false;
            }
            if (readOk)
            {
                pack = CommonFPHelper.CreateInfo(header, buffer, resID.ByteOrder);
            }
            return pack;
        }

        /// <summary>
        /// Wraps the local language pack in an image header and places it at llpAddr as one unit,
        /// ready for DoWriteRadioFP.
        /// </summary>
        protected MemoryImage PrepareLLpImage(Byte[] llpData, UInt32 llpAddr)
        {
            Byte[] header = InitFPImageHeader(llpData);

            Byte[] rawSoftData = new Byte[header.Length + llpData.Length];//including the flash pack header
            Array.Copy(header, 0, rawSoftData, 0, header.Length);
            Array.Copy(llpData, 0, rawSoftData, header.Length, llpData.Length);
            MemoryImage swImage = new MemoryImage();
            FlashMemoryUnit memUnit = new FlashMemoryUnit();
            memUnit.ChargeUnit(llpAddr.ToString(), rawSoftData, (byte)0, 1); // 1 block 

            swImage.AddItem(memUnit);
            return swImage;
        }
        #endregion

        #region Software 

        #region Writing LP related*****************************************************************
        /// <summary>
        /// Throws RD5062 for a missing or empty pack list. A list holding only optional packs gives
        /// an empty result, which WriteMandatoryFP treats as nothing to write.
        /// </summary>
        protected void GetMandatoryPacksfromFile(List<FPBase> swPacksList,
            out List<FPBase> swMandatoryPacks)
        {
            swMandatoryPacks = new List<FPBase>();
            if (swPacksList == null || swPacksList.Count == 0)
            {
                throw new CCustomException("RD5062", "Invalide sw flash pack ");
            }
            foreach (FPBase tempFp in swPacksList)
            {
                // Mandatory packs are those that are not language, font or local language packs.
                if (tempFp.PackType != (UInt32)fp_pack_type_t.FP_PACK_TYPE_LANGUAGE_PACK
                    && tempFp.PackType != (UInt32)fp_pack_type_t.FP_PACK_TYPE_FONT
                    && tempFp.PackType != (UInt32)fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                {
                    swMandatoryPacks.Add(tempFp);
                }
            }
        }

        /// <summary>
        /// Compares the selected packs with the optional packs on the radio and splits the work
        /// into radio slots to erase and selected packs to write, matching by imageName only.
        /// Example: selected A and B with radio packs A (healthy) and C give C to remove and only B
        /// to add.
        /// </summary>
        protected void CheckPacksWithRadio(List<PackHeader> selPacks, Dictionary<UInt32, PackHeader> packList,
            out Dictionary<UInt32, PackHeader> removedPacks, out List<PackHeader> needAddedPacks)
        {
            removedPacks = new Dictionary<uint, PackHeader>();
            needAddedPacks = new List<PackHeader>();
            //Get  unselected pack needed remove;
            if (selPacks == null || selPacks.Count == 0)
            {
                // When nothing is selected, every optional pack is removed except the local
                // language pack.
                foreach (KeyValuePair<UInt32, PackHeader> kv in packList)
                {
                    if (kv.Value.type != fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                    {
                        removedPacks.Add(kv.Key, kv.Value);
                    }
                }
                return;
            }

            // With no optional packs on the radio, every selected pack is added.
            if (packList == null || packList.Values.Count == 0)
            {
                foreach (PackHeader ph in selPacks)
                {
                    needAddedPacks.Add(ph);
                }
                return;
            }
            else
            {
                List<PackHeader> notNeedWriteRadioPack = new List<PackHeader>();
                List<string> selImageName = new List<string>();
                foreach (PackHeader ph in selPacks)
                {
                    if (ph.imageName != null)
                    {
                        selImageName.Add(ph.imageName);
                    }
                }

                foreach (KeyValuePair<UInt32, PackHeader> kv in packList)
                {
                    UInt32 addr = kv.Key;
                    PackHeader ph = kv.Value;
                    // Radio packs are kept when their image name is selected, or when they are the
                    // local language pack. A selected pack that fails the health check is not
                    // kept, so it is written again.
                    if (selImageName.Exists(x => { return string.Equals(x, packList[addr].imageName); })
                        || packList[addr].type == fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                    {
                        // If the pack is not healthy, don't add it to the list
                        if (PackIsHealthy(addr, ph) || packList[addr].type == fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                        {
                            notNeedWriteRadioPack.Add(packList[addr]);
                        }
                    }
                    else
                    {
                        removedPacks.Add(addr, packList[addr]);
                    }
                }

                // A selected pack is added unless a kept radio pack has the same image name.
                foreach (PackHeader ph in selPacks)
                {
                    bool bFind = true;
                    foreach (PackHeader dph in notNeedWriteRadioPack)
                    {
                        if (dph.imageName == ph.imageName)
                        {
                            bFind = false;
                            break;
                        }
                    }
                    if (bFind)
                    {
                        needAddedPacks.Add(ph);
                    }
                }
            }
        }

        /// <summary>
        /// Planning variant that reads no pack data: a radio pack is unchanged when its name is
        /// selected or it is the local language pack, and is to be deleted otherwise. Unlike the
        /// other overload, no health check is made, so a pack that would fail it still counts as
        /// unchanged.
        /// </summary>
        protected void CheckPacksWithRadio(List<PackHeader> arrNeedVerify,
            Dictionary<UInt32, PackHeader> notMandatoryFP, 
            out List<PackHeader> needAddedFP,
            out Dictionary<UInt32, PackHeader> needDeletedFP,
            out List<PackHeader> noChangedFP)
        {
            needAddedFP = new List<PackHeader>();
            noChangedFP = new List<PackHeader>();
            needDeletedFP = new Dictionary<UInt32, PackHeader>();
            //Get  unselected pack needed remove;
            if (arrNeedVerify == null || arrNeedVerify.Count == 0)
            {
                foreach (KeyValuePair<UInt32, PackHeader> kv in notMandatoryFP)
                {
                    if (kv.Value.type != fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                    {
                        needDeletedFP.Add(kv.Key, kv.Value);
                    }
                }
                return;
            }
            if (notMandatoryFP == null || notMandatoryFP.Count == 0)
            {
                foreach (PackHeader ph in arrNeedVerify)
                {
                    needAddedFP.Add(ph);
                }
                return;
            }
            else
            {
                List<string> arrNeedVerifyImageName = new List<string>();
                foreach (PackHeader ph in arrNeedVerify)
                {
                    if (ph.imageName != null)
                    {
                        arrNeedVerifyImageName.Add(ph.imageName);
                    }
                }
                foreach (UInt32 addr in notMandatoryFP.Keys)
                {
                    // The local language pack always counts as unchanged. Clones are stored so the
                    // caller cannot change the radio's cached headers.
                    if (arrNeedVerifyImageName.Exists(x => { return string.Equals(x, notMandatoryFP[addr].imageName); })
                        || notMandatoryFP[addr].type == fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                    {
                        // exists already
                        noChangedFP.Add((PackHeader)notMandatoryFP[addr].Clone());
                    }
                    else
                    {
                        needDeletedFP.Add(addr, (PackHeader)notMandatoryFP[addr].Clone());
                    }
                }
                // A selected pack is added unless an unchanged radio pack has the same image name.
                foreach (PackHeader ph in arrNeedVerify)
                {
                    bool bFind = true;
                    if (noChangedFP.Count != 0)
                    {
                        foreach (PackHeader dph in noChangedFP)
                        {
                            if (dph.imageName == ph.imageName)
                            {
                                bFind = false;
                                break;
                            }
                        }
                        if (bFind)
                        {
                            needAddedFP.Add(ph);
                        }
                    }
                    else
                    {
                        needAddedFP.Add(ph);
                    }
                }
            }
        }

        protected void ErasePackFromSlot(UInt32 startAddr)
        {

            if (startAddr < TetraCommConstants.FLASHPACK_START_ADDRESS ||
                startAddr > TetraCommConstants.FLASHPACK_END_ADDRESS)
            {
                throw new CCustomException("RD5068", "Invalide flash Pack slot addr");
            }
            // Each slot is erased over its full fixed size. The address must lie inside the flash
            // pack area.
            UInt32 endAddr = startAddr + TetraCommConstants.FLASHPACK_SLOT_SIZE - 1;
            // Example: for a slot size of 0x10000, a slot at 0x200000 is erased from 0x200000 to
            // 0x20FFFF. Any error from the erase, custom or not, becomes RD5070, so its own code
            // is lost.
            try
            {
                EraseFromTo(startAddr.ToString(), endAddr.ToString());
            }
            catch (Exception)
            {
                throw new CCustomException("RD5070", "Erase slot failed");
            }
        }

        /// <summary>
        /// Turns the bytes read from one slot, with the image header already removed, into a
        /// PackHeader, or records the slot as empty. Invalid content is erased from the radio on
        /// the spot, so this read step can change flash.
        /// </summary>
        protected PackHeader AnalizeInfo(UInt32 startAddr, Byte[] packData, ReleaseID releaseID, out UInt32 emptySlot)
        {
            PackHeader pack = null;
            emptySlot = 0;
            fp_header_t header = new fp_header_t();
            bool readOk = true;

            Byte[] data = new Byte[16];
            // A null buffer marks an empty slot. A short or invalid header, or a size of zero,
            // makes the slot be erased and reported as empty.
            if (packData == null)
            {
                readOk = false;
                emptySlot = startAddr;
            }
            else if (packData.Length >= 16)
            {
                Array.Copy(packData, 0, data, 0, 16);
                header.GetHeaderfromRawData(data);
            }
            else
            {
                readOk = false;
                ErasePackFromSlot(startAddr);
                emptySlot = startAddr;
            }
            if (readOk && !CommonFPHelper.AnalizeHeader(header, releaseID, ByteOrder))
            {
                readOk = false;
                ErasePackFromSlot(startAddr);
                emptySlot = startAddr;
            }
            if (readOk && header.pack_size == 0)
            {
                readOk = false;
                ErasePackFromSlot(startAddr);
                emptySlot = startAddr;
            }
            if (readOk)
            {
                pack = CommonFPHelper.CreateInfo(header, packData, releaseID.ByteOrder);
            }
            return pack;
        }

        /// <summary>
        /// Makes at most two radio reads, the header and then the image header plus pack_size
        /// bytes. A failure of either read or of the release ID check gives null.
        /// </summary>
        protected FPBase ReadAnalizePack(UInt32 startAddr, ReleaseID releaseID)
        {
            FPBase resultPack = null;

            fp_header_t header = new fp_header_t();
            Byte[] buffer = null;
            bool readOk = true;
            //Reading Header of Flash Pack
            if (readOk && !ReadHeader(startAddr, header))
            {
                readOk = false;
            }
            if (readOk && !CommonFPHelper.AnalizeHeader(header, releaseID, ByteOrder))
            {
                readOk = false;
            }
            if (readOk)
            {
                if (header.pack_size == 0)
                {
                    readOk = false;
                }
                // Only a local language pack is read in full. Any other type gives null.
                if (header.pack_type != (UInt32)fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                {
                    readOk = false;
                }
            }
            if (readOk &&
                !ReadPack(startAddr, TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE + header.pack_size, out buffer))
            {
                readOk = false;
            }
            if (readOk)
            {
                resultPack = CreatePack(header, buffer);
            }
            return resultPack;
        }

        /// <summary>
        /// Gives no pack when the release has no flash packs. The cast to FPLocalLanguage holds
        /// because ReadAnalizePack builds a pack only for the local language type.
        /// </summary>
        protected void ReadLLP(ReleaseID resID, UInt32[] slotAddrArry, out FPLocalLanguage llpPack)
        {
            llpPack = null;
            if (resID.HasFP)
            {
                UInt32 pointerOfLLP = 0;
                // The local language pack lives only in the first slot.
                pointerOfLLP = slotAddrArry[0];
                llpPack = (FPLocalLanguage)ReadAnalizePack(pointerOfLLP, resID);
            }
        }

        /// <summary>
        /// The dictionary and list handed back are new, but each PackHeader is the same object held
        /// by the cache.
        /// </summary>
        protected void ReadRadioFPInfo(ReleaseID resID, UInt32[] fpSlotAddr,
            out Dictionary<UInt32, PackHeader> packs, out List<UInt32> emptySlots)
        {
            packs = new Dictionary<uint, PackHeader>();
            emptySlots = new List<uint>();
            // The cached layout is copied so callers cannot change the cache. When there is no
            // cache, a fresh one is made, and ReadInfo fills it.
            if (_devInfo.BMPRadioFPInfo != null)
            {
                foreach (KeyValuePair<uint, PackHeader> item in _devInfo.BMPRadioFPInfo.RadioFlashPack)
                {
                    packs.Add(item.Key, item.Value);
                }
                foreach (uint aSlot in _devInfo.BMPRadioFPInfo.EmptySlots)
                {
                    emptySlots.Add(aSlot);
                }
                emptySlots.Sort();
            }
            else
            {
                _devInfo.BMPRadioFPInfo = new RadioFPInfo();
                ReadInfo(resID, fpSlotAddr, out packs, out emptySlots);
            }
        }

        #endregion Writing LLP related*****************************************************************

        /// <summary>
        /// Reads the first bytes of every slot in the flash pack region with FastReadImageFreon,
        /// keyed by slot address, with null for an empty slot. The read length, the shared header
        /// size plus 16 plus the local 32-byte constant, leaves room for a pack header after the
        /// image header. Only the first unit of each read is kept.
        /// </summary>
        protected Dictionary<UInt32, byte[]> GetFlashpackSlotsInfo()
        {
            List<uint> slotsAddrList = new List<uint>();
            Dictionary<UInt32, Byte[]> returnPacksHeader = new Dictionary<UInt32, byte[]>();
            GemstoneVMInfo.GetFlashpackSlotsInAddress(GemstoneVMInfo.GEMSTONE_FLASHPACK_REGION_START,
                GemstoneVMInfo.GEMSTONE_FLASHPACK_REGION_END,
                slotsAddrList);
            uint readsize = TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE +
                    16 + FLASHPACK_IMAGE_HEADER_SIZE;
            try
            {
                // The begin and end calls bracket the whole slot scan. The end call runs even when
                // a read throws.
                DoBeginReadImage(_devInfo.UseCompress);
                foreach (uint slotAddr in slotsAddrList)
                {
                    byte[] slotData = null;
                    try
                    {
                        slotData = FastReadImageFreon(slotAddr.ToString(), readsize, false)[0].Data;
                    }
                    catch (CCustomException cce)
                    {
                        // A slot with no data is stored as null, and AnalizeInfo takes that to
                        // mean an empty slot.
                        if (cce.ErrorID == CommRC.GoodNoDataBlock.ToString())
                        {
                            slotData = null;
                        }
                        else
                        {
                            CommLoggerManager.GetLogger(this).Error(cce, "Read image fail in GemstoneBMPRadio.GetFlashpackSlotsInfo");
                            throw;
                        }
                    }
                    returnPacksHeader.Add(slotAddr, slotData);
                }
            }
            finally
            {
                DoEndReadImage(_devInfo.UseCompress);
            }
            return returnPacksHeader;
        }

        /// <summary>
        /// Builds the layout from one scan: each slot's data loses its image header and goes to
        /// AnalizeInfo, and valid headers and empty slots are recorded both in the out parameters
        /// and in the RadioFPInfo cache, which ReadRadioFPInfo creates first. Slots with invalid
        /// content are erased during this scan and listed as empty.
        /// </summary>
        protected void ReadInfo(ReleaseID resID, UInt32[] slotAddrArry, out Dictionary<uint/*addr*/, PackHeader> packs,
            out List<UInt32> emptySlots)
        {
            packs = new Dictionary<uint, PackHeader>();
            emptySlots = new List<uint>();
            if (resID.HasFP)
            {
                PackHeader sigleRadioPackHeader = null;
                Dictionary<UInt32, Byte[]> radioPacksHeader = GetFlashpackSlotsInfo();
                for (int i = 0; i < slotAddrArry.Length; i++)
                {
                    UInt32 aSlot = 0;
                    UInt32 addr = slotAddrArry[i];
                    // Every slot address must have been found by the scan, or the dictionary
                    // lookup throws.
                    byte[] data = radioPacksHeader[addr] == null ? null : IgnorImageHeader(radioPacksHeader[addr]);
                    sigleRadioPackHeader = AnalizeInfo(addr, data, resID, out aSlot);
                    if (sigleRadioPackHeader != null)
                    {
                        packs.Add(slotAddrArry[i], sigleRadioPackHeader);
                        _devInfo.BMPRadioFPInfo.AddRadioFPInfo(slotAddrArry[i], sigleRadioPackHeader);
                    }
                    if (aSlot != 0)
                    {
                        emptySlots.Add(aSlot);
                        _devInfo.BMPRadioFPInfo.AddSlots(aSlot);
                    }
                }
                emptySlots.Sort();
            }
        }

        /// <summary>
        /// Font, language and local language packs are optional, and every other type counts as
        /// mandatory. Both outputs are empty for a null or empty input.
        /// </summary>
        protected void SplitRadioPacks(Dictionary<UInt32, PackHeader> radioPacksHeader,
            out Dictionary<UInt32, PackHeader> mandatoryPacks, out Dictionary<UInt32, PackHeader> notmandatoryPacks)
        {
            mandatoryPacks = new Dictionary<uint, PackHeader>();
            notmandatoryPacks = new Dictionary<uint, PackHeader>();
            if (radioPacksHeader == null || radioPacksHeader.Values.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<uint, PackHeader> ph in radioPacksHeader)
            {
                if (ph.Value.type == fp_pack_type_t.FP_PACK_TYPE_FONT
                    || ph.Value.type == fp_pack_type_t.FP_PACK_TYPE_LANGUAGE_PACK
                    || ph.Value.type == fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                {
                    notmandatoryPacks.Add(ph.Key, ph.Value);
                }
                else
                {
                    mandatoryPacks.Add(ph.Key, ph.Value);
                }
            }
        }

        /// <summary>
        /// Creates a pack object for every flash pack image in the software file for the current
        /// hardware configuration. A file with none gives an empty list, while any image that
        /// cannot be built throws FileError.
        /// </summary>
        protected void ScanPacks(Z19File swFile, ReleaseID resID, out List<FPBase> packs)
        {
            packs = new List<FPBase>();
            Dictionary<String, SRecord> packsImages = swFile.FlashPacks(HwConfigString);
            if (packsImages == null) return;
            foreach (KeyValuePair<String, SRecord> packImage in packsImages)
            {
                FPBase tempPack = CreatePack(packImage.Value.Image, resID);
                if (tempPack == null)
                {
                    throw new CCustomException(CommRC.FileError.ToString(), "Bad sw image");
                }
                packs.Add(tempPack);
            }
        }

        /// <summary>
        /// Gives false for a release with no flash packs. Example: an area of 100000 bytes,
        /// optional packs of 30000 and 20000 and new mandatory packs of 40000, each with a 32-byte
        /// header, need 90096 bytes, which fits.
        /// </summary>
        protected bool CanWriteMandatoryFPtoRadio(ReleaseID resID, Dictionary<UInt32, PackHeader> notmandatoryPacks,
             List<FPBase> swMandatoryPacks)
        {
            bool returnValue = false;
            if (swMandatoryPacks == null || swMandatoryPacks.Count == 0)
            {
                throw new CCustomException("RD5062", "Invalide sw flash pack");
            }
            if (resID.HasFP)
            {
                UInt32 maxFPSize = 0;
                UInt32 notmandatorySize = 0;
                UInt32 swMandatorySize = 0;
                int currentEmptySlot = 0;
                int swNeededSlotNumber = 0;
                int notmandatoryPackNum = 0;

                if (notmandatoryPacks != null)
                {
                    notmandatoryPackNum = notmandatoryPacks.Count;
                }

                // The space check counts the image header of every pack. The slot check compares
                // the number of new mandatory packs with the slots that remain after the optional
                // packs.
                maxFPSize = resID.FPInfo.pFPEndAdd - resID.FPInfo.pFPStartAdd;
                currentEmptySlot = TetraCommConstants.FLASHPACK_SLOTS_NUMBER - notmandatoryPackNum;
                swNeededSlotNumber = swMandatoryPacks.Count;
                // notmandatoryPacks is used here without the null check used above.
                foreach (PackHeader notmandatoryPacksItem in notmandatoryPacks.Values)
                {
                    notmandatorySize += notmandatoryPacksItem.size + TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE;
                }
                foreach (FPBase swMandatoryPack in swMandatoryPacks)
                {
                    swMandatorySize += swMandatoryPack.PackSize + TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE;
                }
                if (swMandatorySize + notmandatorySize <= maxFPSize &&
                    swNeededSlotNumber <= currentEmptySlot)
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gives back the pack's data with its image header in front, the form each slot holds.
        /// </summary>
        protected byte[] PreparePack(FPBase pack)
        {
            Byte[] header = InitFPImageHeader(pack.Data);

            Byte[] rawSoftData = new Byte[header.Length + pack.Data.Length];//including the flash pack header
            Array.Copy(header, 0, rawSoftData, 0, header.Length);
            Array.Copy(pack.Data, 0, rawSoftData, header.Length, pack.Data.Length);
            return rawSoftData;
        }

        /// <summary>
        /// Example: two packs and empty slots [A, B, C] put the packs at A and B and leave [C] in
        /// the list.
        /// </summary>
        protected void CreateFPImage2Write(List<FPBase> swMandatoryPacksList, ref List<UInt32> emptySlots, out MemoryImage image)
        {
            image = new MemoryImage();
            //Prepare FP image head and data image
            byte[] rawData = null;
            FlashMemoryUnit memUnit = null;
            List<UInt32> deleteEmptySlot = new List<uint>();
            for (int i = 0; i < swMandatoryPacksList.Count; i++)
            {
                memUnit = new FlashMemoryUnit();
                FPBase pack = swMandatoryPacksList[i];
                rawData = PreparePack(pack);
                // Packs fill the lowest empty slots in order. The list must hold at least as many
                // slots as there are packs. Used slots are removed from the list that was passed
                // in.
                memUnit.ChargeUnit(emptySlots[i].ToString(), rawData, (byte)0, 1); // 1 block
                image.AddItem(memUnit);
                deleteEmptySlot.Add(emptySlots[i]);
            }
            foreach (UInt32 deleteEmpty in deleteEmptySlot)
            {
                lock (emptySlots)
                {
                    emptySlots.Remove(deleteEmpty);
                }
            }
        }

        /// <summary>
        /// Erases each slot to be removed and puts it back in the empty list, sorted so that
        /// CreateFPImage2Write uses the lowest slots first.
        /// </summary>
        protected void RemoveSlotsFromRadio(Dictionary<UInt32, PackHeader> needRemovedPacks, ref List<UInt32> emptySlots)
        {
            foreach (UInt32 slot in needRemovedPacks.Keys)
            {
                ErasePackFromSlot(slot);
                emptySlots.Add(slot);
            }
            emptySlots.Sort();
        }

        /// <summary>
        /// Returns true whenever it does not throw. An image with no units writes nothing.
        /// </summary>
        protected bool DoWriteRadioFP(ReleaseID resID, MemoryImage imgToWrite, ProgressStatus status)
        {
            int writeOk = 1;
            // The whole image must fit in the flash pack area given in the release ID.
            if (imgToWrite.Size > resID.FPInfo.pFPEndAdd - resID.FPInfo.pFPStartAdd)
            {
                throw new CCustomException("RD5051", "FlashPack area exceeded!");
            }
            if (writeOk != 0 && imgToWrite.Count >= 1)
            {
                DoWriteImage(imgToWrite, this._devInfo.UseCompress, true, status);
            }
            return (writeOk != 0);
        }

        /// <summary>
        /// Only write Mandatory FP to radio.
        /// </summary>
        /// <param name="resID"></param>
        /// <param name="swPath"></param>
        /// <param name="mandatoryPacks"></param>
        /// <param name="notmandatoryPacks"></param>
        /// <param name="emptySlots"></param>
        protected void WriteMandatoryFP(ReleaseID resID, string swPath,
            Dictionary<UInt32, PackHeader> mandatoryPacks, ref Dictionary<UInt32, PackHeader> notmandatoryPacks,
            ref List<UInt32> emptySlots)
        {
            // Replaces the radio's mandatory packs with those in the software file: the old ones
            // are erased first, and the new ones go into the lowest empty slots. If the space
            // check fails, notmandatoryPacks is shrunk and handed back through ref, so WriteLP
            // plans the optional packs without the erased ones. Any failure becomes RD5072.
            try
            {
                // Without a software file there is nothing to write, and the radio is left
                // unchanged.
                if (!String.IsNullOrEmpty(swPath))
                {
                    List<FPBase> swPacksList = null;
                    List<FPBase> swMandatoryPacks = null;
                    Z19File swFile = FPTools.LoadSoftwareFile(swPath);
                    // Get packs from sw file.
                    ScanPacks(swFile, resID, out swPacksList);
                    GetMandatoryPacksfromFile(swPacksList, out swMandatoryPacks);
                    if (swMandatoryPacks == null || swMandatoryPacks.Count == 0)
                    {
                        return;
                    }
                    //Earse old mandatory packs
                    if (mandatoryPacks != null && mandatoryPacks.Values.Count != 0)
                    {
                        // Old mandatory packs are erased before the new ones are placed, so their
                        // slots can be used again.
                        foreach (UInt32 eraseAdd in mandatoryPacks.Keys)
                        {
                            ErasePackFromSlot(eraseAdd);
                            emptySlots.Add(eraseAdd);
                            emptySlots.Sort();
                        }
                    }
                    if (CanWriteMandatoryFPtoRadio(resID, notmandatoryPacks, swMandatoryPacks))
                    {
                        MemoryImage tempImageToWrite = null;
                        CreateFPImage2Write(swMandatoryPacks, ref emptySlots, out tempImageToWrite);
                        DoWriteRadioFP(resID, tempImageToWrite, ProgressStatus.WriteMandatoryFPDone);
                    }
                    else
                    {
                        // When space runs short, every optional pack except the local language
                        // pack is erased before the mandatory packs are written.
                        List<UInt32> removeNotmandatoryPacks = new List<uint>();
                        foreach (KeyValuePair<UInt32, PackHeader> item in notmandatoryPacks)
                        {
                            if (item.Value.type != fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                            {
                                removeNotmandatoryPacks.Add(item.Key);
                            }
                        }
                        foreach (UInt32 notmd in notmandatoryPacks.Keys)
                        {
                            if (notmandatoryPacks[notmd].type != fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                            {
                                ErasePackFromSlot(notmd);
                                emptySlots.Add(notmd);
                            }
                        }
                        emptySlots.Sort();
                        foreach (UInt32 toremoveAdd in removeNotmandatoryPacks)
                        {
                            if (notmandatoryPacks.ContainsKey(toremoveAdd))
                            {
                                notmandatoryPacks.Remove(toremoveAdd);
                            }
                        }

                        {
                            MemoryImage tempImageToWrite = null;
                            CreateFPImage2Write(swMandatoryPacks, ref emptySlots, out tempImageToWrite);
                            DoWriteRadioFP(resID, tempImageToWrite, ProgressStatus.WriteMandatoryFPDone);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new CCustomException("RD5072", "Write Mandatory FP Failed", e);
            }
        }

        /// <summary>
        /// Picks from the software file the packs whose image name is among the requested ones.
        /// Requested names not found in the file are left out without an error.
        /// </summary>
        protected void CheckPacksWithSw(List<PackHeader> packs, List<FPBase> packsList, out List<FPBase> addedPacks)
        {
            addedPacks = new List<FPBase>();
            if (packs == null || packs.Count == 0)
            {
                // Nothing to do.
                return;
            }
            if (packsList == null || packsList.Count == 0)
            {
                throw new CCustomException("RD5071", "No FP in sw file");
            }
            List<string> selImageName = new List<string>();
            foreach (PackHeader ph in packs)
            {
                selImageName.Add(ph.imageName);
            }
            for (int i = 0; i < packsList.Count; i++)
            {
                if (selImageName.Exists(x => { return string.Equals(x, packsList[i].GetImageName()); }))
                {
                    addedPacks.Add(packsList[i]);
                }
            }
        }

        /// <summary>
        /// Runs in order: read the layout, split it, refresh the mandatory packs, plan the optional
        /// packs against the selection, then erase and write. When both progress bounds are 0, the
        /// progress scope is not changed.
        /// </summary>
        protected void WriteLP(ReleaseID releaseID, UInt32[] slotAddrArry, List<PackHeader> packs, string swPath,
            int startPosition, int endPosition, bool bResetProgress)
        {
            try
            {
                int scalPro = 0;
                int findStart = 0;
                if (bResetProgress)
                {
                    ResetProgress();
                }
                if (startPosition != 0 || endPosition != 0)
                {
                    // The first 30% of the caller's progress range goes to mandatory packs. For a
                    // range of 71-100, mandatory packs take 71-79 and language packs take 80-100.
                    scalPro = (endPosition - startPosition) * 3 / 10 + startPosition;
                    findStart = scalPro + 1;
                    SetCurrentScope(startPosition, scalPro);
                }
                Dictionary<UInt32, PackHeader> radioPacksHeader = null;
                Dictionary<UInt32, PackHeader> mandatoryPacks = null;
                Dictionary<UInt32, PackHeader> notmandatoryPacks = null;
                Dictionary<UInt32, PackHeader> needRemovedPacks = null;
                List<UInt32> emptySlots = null;
                List<PackHeader> needAddedPacks = null;

                // The layout comes from the cache when one exists. WriteMandatoryFP then changes
                // the radio, so emptySlots and notmandatoryPacks are updated by reference along
                // the way.
                ReadRadioFPInfo(releaseID, slotAddrArry, out radioPacksHeader, out emptySlots);
                SplitRadioPacks(radioPacksHeader, out mandatoryPacks, out notmandatoryPacks);

                WriteMandatoryFP(releaseID, swPath, mandatoryPacks, ref notmandatoryPacks, ref emptySlots);

                if (startPosition != 0 || endPosition != 0)
                {
                    SetCurrentScope(findStart, endPosition);
                }
                CheckPacksWithRadio(packs, notmandatoryPacks, out needRemovedPacks, out needAddedPacks);
                // When there is no software file, packs can only be removed. Asking to add one
                // throws.
                if (string.IsNullOrEmpty(swPath))
                {
                    if (needAddedPacks != null && needAddedPacks.Count != 0)
                    {
                        throw new CCustomException("RD5056", "Invalide flash pack selected");
                    }
                    if (needRemovedPacks != null && needRemovedPacks.Values.Count != 0)
                    {
                        RemoveSlotsFromRadio(needRemovedPacks, ref emptySlots);
                    }
                }
                else
                {
                    List<FPBase> packsList = null;
                    List<FPBase> addedPacks = null;
                    Z19File swFile = FPTools.LoadSoftwareFile(swPath);
                    ScanPacks(swFile, releaseID, out packsList);
                    CheckPacksWithSw(needAddedPacks, packsList, out addedPacks);
                    if (needRemovedPacks != null && needRemovedPacks.Values.Count != 0)
                    {
                        foreach (UInt32 eraseAdd in needRemovedPacks.Keys)
                        {
                            ErasePackFromSlot(eraseAdd);
                            emptySlots.Add(eraseAdd);
                        }
                        emptySlots.Sort();
                    }

                    if (addedPacks != null && addedPacks.Count != 0)
                    {
                        // Every pack to be added needs its own empty slot after the removals.
                        if (addedPacks.Count > emptySlots.Count)
                        {
                            throw new CCustomException("RD5069", "Not enough flash pack slots");
                        }
                        MemoryImage imageToWrite = null;
                        CreateFPImage2Write(addedPacks, ref emptySlots, out imageToWrite);// add new packs
                        DoWriteRadioFP(releaseID, imageToWrite, ProgressStatus.WriteMandatoryFPDone);
                    }
                }

            }
            finally
            {
                // The layout cache is dropped whatever the outcome, because the slots may have
                // changed.
                _devInfo.BMPRadioFPInfo = null;
                UpdateProgress(1, ProgressStatus.UpdateLPDone);
            }
        }

        #region write Local Language Related ***********************************************************

        /// <summary>
        /// Reads the header summary of the pack in slot 0, whatever its type, or gives null when
        /// the release has no flash packs or the slot holds no valid pack.
        /// </summary>
        protected void ReadPackfromFirstSlot(ReleaseID resID, UInt32[] slotAddrArry, out PackHeader pack)
        {
            pack = null;
            if (resID.HasFP)
            {
                UInt32 pointerOfLLP = 0;
                pointerOfLLP = slotAddrArry[0];
                pack = ReadAnalizellpInfo(pointerOfLLP, resID);
            }
        }


        protected UInt32 FindfirstEmptySlots(UInt32[] slotAddrArry)
        {
            UInt32 emptyPackSlot = 0;
            for (int i = 0; i < slotAddrArry.Length; i++)
            {
                // The first slot with no readable header counts as empty. When there is none, 0 is
                // given back, and the caller rejects it.
                if (this.ReadImageWithExactAddrSize(slotAddrArry[i].ToString(), TetraCommConstants.FLASHPACK_IMAGE_HEADER_SIZE).Size == 0)
                {
                    emptyPackSlot = slotAddrArry[i];
                    break;
                }
            }
            return emptyPackSlot;
        }

        protected void MoveSlotData(UInt32[] slotAddrArry, ReleaseID resID)
        {
            UInt32 emptyPackSlot = 0;
            UInt32 fpAdd = slotAddrArry[0];
            emptyPackSlot = FindfirstEmptySlots(slotAddrArry);
            if (emptyPackSlot < TetraCommConstants.FLASHPACK_START_ADDRESS || emptyPackSlot > TetraCommConstants.FLASHPACK_END_ADDRESS)
            {
                throw new CCustomException("RD5069", "No enough flash pack slot");
            }
            // Before a local language pack is written into slot 0, the pack already there is
            // copied whole into the first empty slot.
            MemoryImage image = ReadImage(fpAdd.ToString(), TetraCommConstants.FLASHPACK_SLOT_SIZE, true);
            MemoryImage tempImageToWrite = new MemoryImage();
            FlashMemoryUnit tempMemUnit = new FlashMemoryUnit();
            Byte[] imageData = new Byte[image.Size];
            int index = 0;
            for (int i = 0; i < image.Count; i++)
            {
                Array.Copy(image[i].Data, 0, imageData, index, image[i].Data.Length);
                index += image[i].Data.Length;
            }
            tempMemUnit.ChargeUnit(emptyPackSlot.ToString(), imageData, 0, 1);
            tempImageToWrite.AddItem(tempMemUnit);
            DoWriteRadioFP(resID, tempImageToWrite, ProgressStatus.WriteMandatoryFPDone);
        }

        protected void WriteLLP(ReleaseID resID, UInt32[] slotAddrArry, byte[] llpData)
        {
            PackHeader pack = null;
            UInt32 pointerOfLLP = slotAddrArry[0];

            Dictionary<UInt32, PackHeader> radioPacksHeader = null;
            List<UInt32> emptySlots = null;
            // A null or empty pack returns before anything is read, so the layout cache is not
            // cleared on this path.
            if (llpData == null || llpData.Length == 0)
            {
                return;
            }
            try
            {
                ReadRadioFPInfo(resID, slotAddrArry, out radioPacksHeader, out emptySlots);
                UInt32 maxFPSize = 0;
                UInt32 newFPSize = 0;
                // Example: an area of 50000 bytes, a new pack of 8000 and other packs of 30000
                // give 38000, which fits.
                maxFPSize = resID.FPInfo.pFPEndAdd - resID.FPInfo.pFPStartAdd;
                newFPSize = (UInt32)llpData.Length;
                // Only packs other than the local language pack count against the space, because
                // the new local language pack replaces the old one. The sizes here leave out image
                // headers.
                if (radioPacksHeader.Count != 0)
                {
                    foreach (PackHeader ph in radioPacksHeader.Values)
                    {
                        if (ph.type != fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                        {
                            newFPSize += ph.size;
                        }
                    }
                }
                if (newFPSize > maxFPSize)
                {
                    throw new CCustomException(CommRC.WriteLPFailed.ToString(), "flash pack exceed,Write llp error");
                }
                ReadPackfromFirstSlot(resID, slotAddrArry, out pack);
                // Every branch writes the local language pack into slot 0. A different pack found
                // there is moved first.
                if (pack != null && pack.type == fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                {
                    MemoryImage imageToWrite = PrepareLLpImage(llpData, pointerOfLLP);
                    DoWriteRadioFP(resID, imageToWrite, ProgressStatus.WriteNewLLPDone);
                }
                else if (pack != null && pack.type != fp_pack_type_t.FP_PACK_TYPE_LOCAL_LANGUAGE)
                {
                    MoveSlotData(slotAddrArry, resID);
                    MemoryImage imageToWrite = PrepareLLpImage(llpData, pointerOfLLP);
                    DoWriteRadioFP(resID, imageToWrite, ProgressStatus.WriteNewLLPDone);
                }
                else
                {
                    MemoryImage imageToWrite = PrepareLLpImage(llpData, pointerOfLLP);
                    DoWriteRadioFP(resID, imageToWrite, ProgressStatus.WriteNewLLPDone);
                }
            }
            catch (CCustomException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new CCustomException("RD5073", "Write llp failed");
            }
            finally
            {
                // The cache is cleared whatever the outcome, since a pack may have been moved or
                // written.
                _devInfo.BMPRadioFPInfo = null;
            }
        }
        #endregion

        /// <summary>
        /// Same cache-or-scan logic as ReadRadioFPInfo, but it sets up the release ID and slot
        /// addresses itself, and only when the cache is empty.
        /// </summary>
        protected void ReadRadioInfo(
            out Dictionary<UInt32, PackHeader> packsHeader, out List<UInt32> emptySlots)
        {
            packsHeader = new Dictionary<uint, PackHeader>();
            emptySlots = new List<uint>();
            if (_devInfo.BMPRadioFPInfo != null)
            {
                foreach (KeyValuePair<uint, PackHeader> item in _devInfo.BMPRadioFPInfo.RadioFlashPack)
                {
                    packsHeader.Add(item.Key, item.Value);
                }
                foreach (uint aSlot in _devInfo.BMPRadioFPInfo.EmptySlots)
                {
                    emptySlots.Add(aSlot);
                }
                emptySlots.Sort();
            }
            else
            {
                CreateReleaseID();
                CreateFPSlot();
                ReadRadioFPInfo(_releaseID, _devInfo.BMPRadioFPSlots, out packsHeader, out emptySlots);
            }
        }

        #region Verify Language Pack
        /// <summary>
        /// Checks that the selected language packs can go on the radio: no two may conflict, and
        /// the packs to add must not outnumber the usable slots. Each selected name is first looked
        /// up in allPacks. Example: 3 packs to add with 1 empty slot and 1 removal give 3 &gt; 2,
        /// so the result is false.
        /// </summary>
        protected override bool VerifyLanguagePacks(List<PackHeader> returnPacks, List<PackHeader> allPacks)
        {
            bool isOverLap = true;
            List<PackHeader> allRadioFP = new List<PackHeader>();// the ultimate ready to write language packs 
            foreach (PackHeader item in returnPacks)
            {
                allRadioFP.Add(CommonFPHelper.FindInfo(item.imageName, allPacks));
            }
            PackHeader pack1 = null;
            PackHeader pack2 = null;
            for (int i = 0; i < allRadioFP.Count; i++)
            {
                pack1 = allRadioFP[i];
                for (int j = i + 1; j < allRadioFP.Count; j++)
                {
                    pack2 = allRadioFP[j];
                    // Any conflict between two selected packs makes the check fail.
                    if (pack1.IsGemstoneBMPFPConflict(pack2))
                    {
                        isOverLap = false;
                        break;
                    }
                }
            }
            if (isOverLap)
            {
                Dictionary<UInt32, PackHeader> radioPacksInfo = null;
                Dictionary<UInt32, PackHeader> mandatoryPacks = null;
                Dictionary<UInt32, PackHeader> notmandatoryPacks = null;
                List<PackHeader> needAddedPacks = null;
                Dictionary<UInt32, PackHeader> needRemovedPacks = null;
                List<PackHeader> noChangedPacks = null; // No use
                List<UInt32> emptySlots = null;
                int emptySlotNum = 0;
                int removeFPsNum = 0;
                int writeFPsNum = 0;
                ReadRadioInfo(out radioPacksInfo, out emptySlots);
                SplitRadioPacks(radioPacksInfo, out mandatoryPacks, out notmandatoryPacks);
                CheckPacksWithRadio(allRadioFP, notmandatoryPacks, out needAddedPacks, out needRemovedPacks, out noChangedPacks);

                if (emptySlots != null)
                {
                    emptySlotNum = emptySlots.Count;
                }
                if (needRemovedPacks != null)
                {
                    removeFPsNum = needRemovedPacks.Count;
                }
                // Usable slots are the empty slots plus those freed by removing packs that are not
                // selected.
                writeFPsNum = emptySlotNum + removeFPsNum;

                if (needAddedPacks != null && needAddedPacks.Count != 0)
                {
                    if (needAddedPacks.Count <= writeFPsNum)
                    {
                        isOverLap = true;
                    }
                    else
                    {
                        isOverLap = false;
                    }
                }
            }
            return isOverLap;
        }

        protected override bool VerifyLanguagePacks(List<PackHeader> returnPacks, List<PackHeader> allPacks, List<PackHeader> mandatoryPacks, UInt32 fpSize)
        {
            // Delegates to CommonFPHelper with the mandatory packs and the flash pack size; this
            // overload reads nothing from the radio itself.
            return CommonFPHelper.VerifyGemstoneBMPLanguagePacks(returnPacks, allPacks, mandatoryPacks, fpSize);
        }

        #endregion

        #endregion
    }
}
