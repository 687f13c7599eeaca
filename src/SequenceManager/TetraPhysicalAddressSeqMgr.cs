/*
 * Reads, writes and updates the flash of a Tetra radio by physical address: full device updates,
 * software, flashstrap, codeplug, key area and flash (language) packs, plus the FDT units that
 * record each partition's state. Software, flashstrap, codeplug and language-pack writes sit
 * between BeginUpdateFDT, which marks the matching FDT unit FDT_UPDATED and rebuilds a corrupted
 * table, and EndUpdateFDT, which marks it FDT_READY. Both reset the cached PartionHealthState to
 * -1, so a unit left in the updated state shows up as unhealthy on the next health read. Radio
 * identity values (serial number, model number, home MCC/MNC, ISSI, versions, ARP) are read lazily
 * from the codeplug root block through ReadCPData. They are cached in the shared TetraDeviceInfo
 * under _propertyAccessLock and reset to an unread marker on failure instead of throwing. Flash
 * packs are walked as a chain of headers from the release ID's flash-pack start address, each step
 * advancing by the pack size until the address becomes 0.
 */
namespace Pritatro.Common.Communication.SequenceManager
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Collections.Generic;
    using System.IO.Ports;

    using Pritatro.Common.Communication.TetraUtility;
    using Pritatro.Common.Communication.FDT;
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.CommunicationPipe;
    using Pritatro.Common.Communication.Pba;
    using Pritatro.Common.LogUtility;
    using Pritatro.Common.Communication.DeviceDiscovery;
    using System.Xml.Serialization;
    using Pritatro.Common.Communication.TetraMessage;
    using FDISystem;

    using FDIBlockList = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<uint, byte[]>>;

    /// <summary>
    /// Sequence manager for radios addressed by physical flash address. Its working state lives in
    /// shared fields: _transport and _devInfo from the constructor, _forceWrite and the _recover*
    /// values set by UpdateDevice, the root-block cache used by ReadCPData and WriteCodeplug, and
    /// _releaseID, which CreateReleaseID refreshes before each flash-pack walk. Property getters
    /// and the health cache take _propertyAccessLock. C# locks are re-entrant on one thread, so a
    /// getter can read other locked getters (HomeMCC reads ARP) without deadlock.
    /// </summary>
    public class TetraPhysicalAddressSeqMgr : TetraBaseSbepSeqManager
    {
        #region Class Constructor
        /// <summary> Class TetraPhysicalAddressSeqMgr Constructor </summary>
        public TetraPhysicalAddressSeqMgr(ICommunicationPipe transport, DeviceInfo devInfo)
        {
            // Both casts use as, so an argument of a different concrete type is stored as null
            // instead of being rejected. The constructor does nothing else; every radio read
            // happens lazily later.
            _transport = transport as TetraCommPipe;
            _devInfo = devInfo as TetraDeviceInfo;
        }
        #endregion Class Constructor

        #region Override Methods

        /// <summary>
        /// UpdateDevice
        /// </summary>
        /// <param name="pbaObject">Radio image package</param>
        /// <param name="sessionId">sessionId</param>
        /// <param name="hostedDepotOperation">if hosted depot operation </param>
        public override void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation)
        {
            // Progress is reset before the argument checks, so even a rejected call clears the
            // progress of any earlier operation.
            this.ResetProgress();

            // The three null checks sit outside the try block, so their CCustomException reaches
            // the caller unwrapped. The finally block that clears _forceWrite and writes the
            // performance log does not run for them.
            if (pbaObject == null)
            {
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Input pba are null");
            }

            if (pbaObject.CodeplugData == null)
            {
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Input codeplug are null");
            }

            if (pbaObject.LanguagePackData == null)
            {
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Input language pack are null");
            }
            // Every failure inside this block, including the CCustomException thrown for empty
            // parameters or a missing memory map, is logged and rethrown as a new COMM_ERROR with
            // the original as inner exception. Callers must therefore look at InnerException to
            // find the specific code.
            try
            {

                // get parameter form pbaobj
                string flashStrapFilePath = null;
                string modelNum = null;
                string serialNum = null;
                string swFilePath = null;
                // cpVer starts empty rather than null. The later check uses IsNullOrWhiteSpace for
                // it, so a CP version made only of spaces is rejected as well.
                string cpVer = string.Empty;

                bool eraseKeys = false;

                // Each image contributes by its type. A later image of the same type overwrites
                // the earlier value, so with two SOFTWARE_FIRMWARE entries the last file path
                // wins. Images of any other type are ignored.
                foreach (RadioImage img in pbaObject.UpdateData.MemoryImages)
                {
                    switch (img.FileType)
                    {
                        case RadioImage.UpdateFileType.FLASH_STRAP:
                            flashStrapFilePath = img.FilePath;
                            break;
                        case RadioImage.UpdateFileType.SOFTWARE_FIRMWARE:
                            swFilePath = img.FilePath;
                            break;
                        case RadioImage.UpdateFileType.COMMON:
                            // Only a COMMON image that is a TetraMemoryImage supplies the target
                            // model, serial number, CP version and force-write flag. A COMMON
                            // image of another class is skipped silently, which leaves those
                            // values empty and fails the validation below.
                            TetraMemoryImage tetraImage = img as TetraMemoryImage;
                            if (tetraImage != null)
                            {
                                modelNum = tetraImage.TargetModelNumber;
                                serialNum = tetraImage.TargetSerialNumber;
                                cpVer = tetraImage.TargetCPVersion;
                                // _forceWrite stays set for the rest of this update and is cleared
                                // in the finally block. While it is set, WriteSoftware takes the
                                // model type for the software FDT unit from _recoverModelNumbel
                                // instead of ModelInfo.
                                _forceWrite = tetraImage.ForceWrite;
                            }
                            break;
                    }
                }

                // The flashstrap path is optional; model number, serial number, software path and
                // CP version are required. For example, a package holding only a firmware file
                // fails here with "Upgrade input parameter are empty" before anything is erased.
                if (string.IsNullOrEmpty(modelNum) || string.IsNullOrEmpty(serialNum)
                    || string.IsNullOrEmpty(swFilePath) || string.IsNullOrWhiteSpace(cpVer))
                {
                    throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Upgrade input parameter are empty");
                }

                // In force-write mode the target identity is kept in the _recover* fields. The
                // memory-map lookup below and WriteSoftware then resolve configuration from the
                // target values instead of from what the radio reports.
                if (_forceWrite) //use target mode,specific pdv2.0
                {
                    _recoverModelNumbel = modelNum;
                    _recoverCPversion = cpVer;
                    _recoverSerialNumber = serialNum;
                }

                MemoryImage keyImage = null;
                MemMapRecord memMapRecord = null;
                // Normal mode takes the memory map the radio itself reports through MemoryMap.
                // Force-write mode looks the map up in configuration by the target CP version and
                // model number.
                if (!_forceWrite)
                {
                    memMapRecord = MemoryMap;
                }
                else
                {
                    memMapRecord = TetraUtil.GetMemMapConfig(
                        TetraUtil.GetMemMapVersionMapRecord(_recoverCPversion, _recoverModelNumbel).MemMapID);
                }

                // A missing memory map ends the update here, before FDT migration or any erase.
                if (memMapRecord == null)
                {
                    throw new CCustomException(CommRC.COMM_ERROR.ToString(), "MemMap is null");
                }

                if (eraseKeys)
                {
                    keyImage = ReadKeys();
                }
                // The target model number's model type comes from configuration and stays 0 when
                // the model is unknown. MigrateFDT and BeginUpdateFDT both return without touching
                // the FDT when a model type is 0, so an unknown target model is flashed with no
                // FDT bookkeeping.
                TetraRadioModelInfo tetraModel = CommConfigManager.Instance.GetModel(modelNum);
                ushort srcModelType = 0;
                if (tetraModel != null)
                {
                    srcModelType = (ushort)tetraModel.ModelType;
                }
                // Migration goes from the radio's current ModelType and CodeplugVersion to the
                // target model type and CP version, so the FDT layout matches the new CP before
                // units are marked. For example, a current CP without FDT support and a target CP
                // with it erases the FDT area and writes a fresh table header unit.
                this.MigrateFDT(ModelType, srcModelType, CodeplugVersion, cpVer);

                // The CP and SW units are marked as being updated before the erase, and they stay
                // flagged as incorrect in PartionHealthState until an EndUpdateFDT marks them
                // ready. The SW unit's info is the version string that GetSwVerFromSwFile derives
                // from the firmware file.
                this.BeginUpdateCodeplugAndSoftwareFdt(cpVer, srcModelType, serialNum, GetSwVerFromSwFile(swFilePath));
                List<string> eraseRegionList = new List<string>();
                eraseRegionList.Add(TetraCommConstants.MEM_REGION_SOFTWARE);
                eraseRegionList.Add(TetraCommConstants.MEM_REGION_CODEPLUG);
                // Progress for the update is split into scopes given as start and end positions:
                // 0–20 for this erase, 0–10 for the optional flashstrap, then 11 or 0 up to 60 for
                // software, 61–70 for the codeplug and 71–100 for language packs.
                this.SetCurrentScope(0, 20);
                this.EraseRadio(eraseRegionList);

                // The flashstrap is written only when the package includes one. Its scope restarts
                // at 0, which is why the software write below starts at 11 in that case and at 0
                // otherwise.
                if (!string.IsNullOrEmpty(flashStrapFilePath))
                {
                    this.SetCurrentScope(0, 10);
                    // A throwaway PbaObject carries only the flashstrap path, so UpgradeFlashstrap
                    // sees no codeplug or software data from the input package.
                    PbaObject pbatemp = new PbaObject();
                    pbatemp.FlashStrapPath = flashStrapFilePath;
                    //update flashstrap
                    this.UpgradeFlashStrap(pbatemp, false);
                }

                // A separate PbaObject likewise carries only the firmware path to doWriteSoftware.
                // The original package goes to doWriteDevice below, together with the target
                // serial number.
                PbaObject pbaObj = new PbaObject();
                pbaObj.FWpath = swFilePath;
                if (!string.IsNullOrEmpty(flashStrapFilePath))
                {
                    this.doWriteSoftware(pbaObj, cpVer, 11, 60, false);
                }
                else
                {
                    this.doWriteSoftware(pbaObj, cpVer, 0, 60, false);
                }

                // The codeplug and device data from the input package are written after the
                // software, in progress range 61–70.
                this.doWriteDevice(pbaObject, serialNum, 61, 70, false);
                if (eraseKeys)
                {
                    this.WriteKeys(keyImage);
                }


                string cpVersion = cpVer;

                // Language packs are written only when the target model and CP version support
                // flash packs. The check uses the target values, not the radio's current ones.
                if (CommonFPHelper.IsRadioSupportFP(modelNum, cpVersion))
                {
                    List<PackHeader> packs = null;
                    List<PackHeader> returnPacks = null;
                    // ConstructRadioPacks turns the package's language-pack data and the firmware
                    // file into pack lists; only returnPacks is passed on to the write.
                    ConstructRadioPacks(pbaObject.LanguagePackData, swFilePath, out packs, out returnPacks);

                    //NOTE: even if returnPacks.Count == 0 ,might user just want to delete the pack
                    this.doWriteLanguagePacks(returnPacks, swFilePath, 71, 100, false);
                }
                return;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                // _forceWrite is cleared here on both success and failure, so later calls on this
                // instance, such as a standalone WriteSoftware, run in normal mode. The _recover*
                // fields keep their values.
                _forceWrite = false;
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                    Performance("TetraPhysicalAddressSeqMgr.UpdateDevice", string.Empty);
            }
        }

        /// <summary>
        /// Dispatches a generic command. The input buffer is deserialized into the object type that
        /// command expects, and any result is serialized into outputBuffer. A buffer holding the
        /// wrong type fails the cast and surfaces as COMM_ERROR. An unknown command throws
        /// OPERATION_NOT_RECOGNIZED, which passes through the first catch unchanged.
        /// </summary>
        public override void GeneralOperation(TetraGeneralCommandCode commandCode, byte[] inputBuffer, out byte[] outputBuffer)
        {
            // Commands that produce no result leave outputBuffer null.
            outputBuffer = null;

            FDTParameters parameters = null;

            try
            {
                switch (commandCode)
                {
                    case TetraGeneralCommandCode.ERASE_KEYS:
                        EraseKeys();
                        break;
                    case TetraGeneralCommandCode.WRITE_KEYS:
                        MemoryImage img = (MemoryImage)DeserializeBinary(inputBuffer);
                        WriteKeys(img);
                        break;
                    case TetraGeneralCommandCode.READ_KEYS:
                        // READ_KEYS returns a null buffer when the memory map has no key section,
                        // because ReadKeys then returns null.
                        MemoryImage outputImg = ReadKeys();
                        if (outputImg != null)
                        {
                            outputBuffer = SerializeBinary(outputImg);
                        }
                        else
                        {
                            outputBuffer = null;
                        }
                        break;
                    case TetraGeneralCommandCode.BEGIN_UPDATE_FDT:
                        // The same FDTParameters shape feeds both BEGIN_UPDATE_FDT and
                        // END_UPDATE_FDT; only the begin call also receives FixFDTError.
                        parameters = (FDTParameters)DeserializeBinary(inputBuffer);
                        BeginUpdateFDT(parameters.Type, parameters.Version, parameters.ModelType, parameters.Info, parameters.FixFDTError);
                        break;
                    case TetraGeneralCommandCode.END_UPDATE_FDT:
                        parameters = (FDTParameters)DeserializeBinary(inputBuffer);
                        EndUpdateFDT(parameters.Type, parameters.Version, parameters.ModelType, parameters.Info);
                        break;
                    case TetraGeneralCommandCode.SWITCH_MODE:
                        DeviceMode mode = (DeviceMode)DeserializeBinary(inputBuffer);
                        this.SwitchModeNoWait(mode);
                        break;
                    case TetraGeneralCommandCode.RESTORE_PDV2_RADIO:
                        RestorePDV2Radio();
                        break;
                    case TetraGeneralCommandCode.MIGRATE_FDT:
                        // MIGRATE_FDT takes source and destination model types and CP versions
                        // from the buffer, in the order MigrateFDT expects.
                        MigrateFDTPatrameters modelMigratePatrameters = (MigrateFDTPatrameters)DeserializeBinary(inputBuffer);
                        this.MigrateFDT(modelMigratePatrameters.SrcModelType, modelMigratePatrameters.DstModelType, modelMigratePatrameters.SrcCPVersion, modelMigratePatrameters.DstCPVersion);
                        break;
                    case TetraGeneralCommandCode.GET_FDT_INFO:
                        break;
                    case TetraGeneralCommandCode.TEST_FDT_CMD:
                        // TEST_FDT_CMD serializes a string result. TestFdtCmd replaces the empty
                        // initial value, and reports "Command not executed" for command codes it
                        // does not handle.
                        TestFDTCmdInfo fdtInfo = (TestFDTCmdInfo)DeserializeBinary(inputBuffer);
                        string result = string.Empty;
                        this.TestFdtCmd(fdtInfo, out result);
                        outputBuffer = SerializeBinary(result);
                        break;
                    case TetraGeneralCommandCode.OPEN_PIPE:
                        OpenPipe();
                        break;
                    case TetraGeneralCommandCode.CLOSE_PIPE:
                        ClosePipe();
                        break;
                    case TetraGeneralCommandCode.VERIFY_LP:
                        // VERIFY_LP serializes the boolean from CanWriteLanguagePacks, which is
                        // checked against the target firmware file, software version and model
                        // type given in the buffer.
                        LanguagePackParameters languagePackParameters = (LanguagePackParameters)DeserializeBinary(inputBuffer);
                        bool retBool = CanWriteLanguagePacks(languagePackParameters.Packs, languagePackParameters.AllPacks,
                            languagePackParameters.TargetFwFilePath,languagePackParameters.TargetSoftwareVersion, languagePackParameters.TargetModelType);
                        outputBuffer = SerializeBinary(retBool);
                        break;
                    case TetraGeneralCommandCode.AR:
                        // The AR payload must be a serialized byte array. A payload of any other
                        // type becomes null through the as cast and is passed on as null.
                        byte[] retArBuffer = DeserializeBinary(inputBuffer) as byte[];
                        this.AR(retArBuffer);
                        break;
                    case TetraGeneralCommandCode.DR:
                        this.DR();
                        break;
                    case TetraGeneralCommandCode.READ_BOOT_READY_STATUS:
                        // The status message is built directly on _transport with the flag the
                        // inline comment describes.
                        SBEPStatus sbep30StatusMsg = new SBEPStatus(_transport, true); // true because only used in bootloader
                        sbep30StatusMsg.ExecuteMessage();
                        // A failed status read is reported as 0xFF instead of an exception, so the
                        // caller gets a byte either way. Any result other than OpSuccess yields
                        // 0xFF; success yields the radio's status byte.
                        byte readStatus = (sbep30StatusMsg.OperationResult == TetraMsgOpResult.OpSuccess) ? sbep30StatusMsg.Status : (byte)0xFF;
                        outputBuffer = SerializeBinary(readStatus);
                        break;
                    default:
                        throw new CCustomException(CommRC.OPERATION_NOT_RECOGNIZED.ToString());
                }
            }
            catch (CCustomException customException)
            {
                // Custom exceptions are logged to both the transport log and the communication log
                // and rethrown as they are; any other exception is wrapped as COMM_ERROR.
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// WriteSoftware
        /// </summary>
        /// <param name="swFilePath">fullpath of software file</param>
        /// <param name="bResetProgress">Wether reset progress bar, default value true</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by <see cref="PrepareSWImage"/>,
        /// <see cref="BeginUpdateFDT"/>,<see cref="DoEraseImage"/>,<see cref="DoWriteImage"/>,<see cref="EndUpdateFDT"/> is rethrown directly.
        /// Other errors are wrapped with the code COMM_ERROR.
        /// </exception>
        /// <remarks>
        /// 
        ///  bResetProgress=true=====ResetProgress
        ///  Call <see cref="PrepareSWImage"/>
        ///  modelType=ModelInfo.ModelType
        ///  BeginUpdateFDT(FDTType.Radio_SW,z19.CPVer,modelType,swVerStr)
        ///  <see cref="DoEraseImage"/>
        ///  <see cref="DoWriteImage"/>
        ///  EndUpdateFDT(FDTType.Radio_SW,z19.CPVer,modelType,swVerStr)
        ///  In force write mode the model type of the recover model number is used.
        /// </remarks>
        public override void WriteSoftware(string swFilePath, bool bResetProgress = true)
        {
            // Sets the timestamp label that pairs with the performance entry written in the
            // finally block.
            LoggerUtil.SetTimeStampLabel("TetraPhysicalAddressSeqMgr.WriteSoftware");
            if (bResetProgress)
            {
                ResetProgress();
            }
            try
            {
                // Looked up from _recoverModelNumbel, which UpdateDevice sets in force-write mode.
                // The result is consulted only when _forceWrite is set.
                TetraRadioModelInfo modeInfo = CommConfigManager.Instance.GetModel(_recoverModelNumbel);

                Z19File swFile = null;
                SRecord swImage = null;
                MemoryImage swMemoryImage = null;
                string swVerStr = string.Empty;
                // PrepareSWImage parses the file once, outside the retry, so every retry reuses
                // the same parsed image and version string.
                PrepareSWImage(swFilePath, out swFile, out swImage, out swMemoryImage, out swVerStr);
                // For normal mode the model type comes from ModelInfo and stays 0 when ModelInfo
                // is null. A 0 makes BeginUpdateFDT and EndUpdateFDT return without writing.
                ushort modelType = 0;
                if (ModelInfo != null)
                {
                    modelType = (ushort)ModelInfo.ModelType;
                }

                // The begin-erase-write-end sequence is retried as a unit. A failed write
                // therefore restarts with a fresh BeginUpdateFDT and a new erase rather than
                // resuming.
                base.RetryMethod(() =>
                {
                    // FDT bookkeeping happens only when the file yielded a version string;
                    // otherwise the software is still erased and written, but no FDT unit changes.
                    // In force-write mode with no configured model for the recover model number,
                    // the FDT calls are skipped the same way.
                    if ((swFile != null) && (!string.IsNullOrEmpty(swVerStr)))
                    {
                        if (!_forceWrite)
                        {
                            this.BeginUpdateFDT(FDTType.Radio_SW, swFile.CPVer, modelType, swVerStr, true);
                        }
                        else if (modeInfo != null)
                        {
                            this.BeginUpdateFDT(FDTType.Radio_SW, swFile.CPVer, (ushort)modeInfo.ModelType, swVerStr, true);
                        }
                        
                    }
                    // The erase must come before the write. DoWriteImage then writes the same
                    // image over the freshly erased ranges, compressed when the device info
                    // enables it.
                    this.DoEraseImage(swMemoryImage, ProgressStatus.STATUS_ERASE_SWFILE);
                    this.DoWriteImage(swMemoryImage, _devInfo.UseCompress, true, ProgressStatus.STATUS_WRITE_SWFILE);
                    if ((swFile != null) && (!string.IsNullOrEmpty(swVerStr)))
                    {
                        if (!_forceWrite)
                        {
                            this.EndUpdateFDT(FDTType.Radio_SW, swFile.CPVer, modelType, swVerStr);
                        }
                        else if (modeInfo != null)
                        {
                            this.EndUpdateFDT(FDTType.Radio_SW, swFile.CPVer, (ushort)modeInfo.ModelType, swVerStr);
                        }
                        // The extra progress step is counted only when the file had a version
                        // string, so a file without one advances progress by one step less.
                        this.UpdateProgress(1, ProgressStatus.STATUS_END_UPDATE_FDT);
                    }
                });
                return;
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                  Performance("LegacyRadio.WriteSoftware", string.Empty);
            }
        }

        /// <summary>
        /// Read the codeplug for the specified block in the logical structure of data.
        /// </summary>
        /// <param name="blockID">The data block identifier.</param>
        /// <param name="offset">The logical address offset.</param>
        /// <param name="size">The data block size.</param>
        /// <returns>Returns the codeplug data.</returns>
        public override byte[] ReadCPData(string blockID, uint offset, ushort size)
        {
            LoggerUtil.SetTimeStampLabel("TetraPhysicalAddressSeqMgr.ReadCPData");
            // A codeplug that the FDT flags as incorrect is refused with INVALID_PARAMETER. The
            // first PartionHealthState read after a reset may itself read the FDT from the radio.
            try
            {
                // codeplug could be present for this transport (SBEP up to 3.0 as support for CP)
                // then check if CP is available (not corrupted FDT area)
                if ((this.PartionHealthState & (int)CommonUtil.FdtHealthState.INCORRECT_CODEPLUG) == (int)CommonUtil.FdtHealthState.INCORRECT_CODEPLUG)
                {
                    throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "codeplug is missing");
                }

                // first check if it is rootBlock read, if so and rootBlock cache is populated, then return info from cache
                if (blockID == "RT" && (offset + size - 1) <= ROOT_BLOCK_CACHE_SIZE)
                {
                    // Root-block reads within the cache range are served from a cache filled by
                    // one device read of ROOT_BLOCK_CACHE_SIZE bytes from offset 0. The flag is
                    // true while the fill runs, so a re-entrant root-block read does not start a
                    // second fill. If the fill throws, the flag stays true and the cache stays
                    // null, so later cached reads fail in Array.Copy and surface as COMM_ERROR.
                    if (this._rootBlockCache == null && !this._rootBlockIsBad)
                    {
                        this._rootBlockIsBad = true; // this flag will prevent loop of ReadRadioLP() ("ReadRootBlock"-><"ReadCPData">-<"ReadRootBlock">)
                        this._rootBlockCache = this.DoReadCPData(blockID, 0, ROOT_BLOCK_CACHE_SIZE);
                        this._rootBlockIsBad = false;
                    }

                    // A fresh array is returned, so callers cannot alter the cache through it. For
                    // example, offset 10 and size 4 ends at 13 and, if within the cache size,
                    // returns cache bytes 10 to 13. With offset 0 and size 0 the unsigned
                    // subtraction wraps to uint.MaxValue, so that request goes to the device
                    // instead.
                    byte[] cachedData = new byte[size];
                    Array.Copy(this._rootBlockCache, offset, cachedData, 0, size);
                    return cachedData;
                }

                // Other blocks, and root-block ranges past the cache, are read from the device on
                // every call.
                return this.DoReadCPData(blockID, offset, size);
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                  Performance("TetraPhysicalAddressSeqMgr.ReadCPData", string.Empty);
            }
        }

        /// <summary>
        /// Checks whether a local language pack is present in the radio.
        /// </summary>
        /// <returns>true if a local language pack exists</returns>
        public override bool IsLLPAvailable()
        {
            try
            {
                // The release ID is refreshed first because ReadInfo starts its walk from the
                // release ID's flash-pack start address. A release ID without flash packs yields
                // an empty list, and so false.
                CreateReleaseID();
                List<PackHeader> radioPacks = null;
                ReadInfo(_releaseID, out radioPacks);
                foreach (PackHeader pack in radioPacks)
                {
                    if (pack.type == fp_pack_type_t.PACK_LOCAL_LANG)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Pritatro.Common.Communication.TetraUtility.CCustomException cex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(cex, cex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                // Generic failures use the fixed code RD0001 here, unlike the CommRC codes used by
                // the codeplug and FDT methods.
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// GetFdtInfo
        /// </summary>
        /// <param name="fdtType">FdtType</param>
        /// <returns> Fdt info </returns>
        public override FDTInfo GetFdtInfo(FDTType fdtType)
        {
            // Copies the out values of the five-argument overload into an FDTInfo. Any exception
            // from reading the unit propagates unchanged.
            FDTInfo fdtInfo = new FDTInfo();
            bool     healthState;
            string   version = string.Empty;
            ushort   modelType;
            string   info = string.Empty;
            this.GetFdtInfo(fdtType, out healthState, out version, out modelType, out info);
            fdtInfo.HealthState = healthState;
            fdtInfo.Version = version;
            fdtInfo.ModelType = modelType;
            fdtInfo.Info = info;

            return fdtInfo;
        }
        #endregion

        #region Public Methods
        public CommRC DoReadFDT(out byte[] fdtRaw)
        {
            fdtRaw = null;
            // A missing transport is reported as INVALID_PARAMETER rather than an exception, and
            // fdtRaw stays null.
            if (Transport == null)
            {
                return CommRC.INVALID_PARAMETER;
            }

            SBEPReadFDTTable sbepReadFDT = new SBEPReadFDTTable(Transport);
            sbepReadFDT.ExecuteMessage();
            // The message result is mapped to a CommRC. A successful read with an empty table
            // still returns OK but leaves fdtRaw null, so callers must check both.
            CommRC ret = SbepOpResultToCommRC.Covert(sbepReadFDT.OperationResult);
            if (ret == CommRC.OK && sbepReadFDT.FDTTable.Length > 0)
            {
                // The table is cloned, so the caller owns its copy independently of the message
                // object.
                fdtRaw = (byte[])sbepReadFDT.FDTTable.Clone();
            }
            return ret;
        }

        public CommRC DoWriteFDT(byte[] fdtRaw)
        {
            // Null or empty data and a missing transport all return INVALID_PARAMETER without
            // sending anything.
            if ((fdtRaw == null) || (fdtRaw.Length == 0) || (Transport == null))
            {
                return CommRC.INVALID_PARAMETER;
            }

            SBEPWriteFDTTable sbepWriteFDT = new SBEPWriteFDTTable(Transport);
            // The array is cloned, so changes the caller makes to its array after this call cannot
            // alter the message payload.
            sbepWriteFDT.FDTTableData = (byte[])fdtRaw.Clone();
            sbepWriteFDT.ExecuteMessage();

            return SbepOpResultToCommRC.Covert(sbepWriteFDT.OperationResult);
        }

        /// <summary>
        /// Begin to updateFDT
        /// </summary>
        /// <param name="fdtType">fdt type</param>
        /// <param name="version">unit version</param>
        /// <param name="modelType">model type</param>
        /// <param name="info">Reserved</param>
        /// <param name="fixFDTError"> retry to fix FDT error </param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by write fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        public void BeginUpdateFDT(FDTType fdtType, string version, ushort modelType, string info, bool fixFDTError)
        {
            // The health cache is invalidated first, even when the method then returns early, so
            // the next PartionHealthState read recomputes from the FDT.
            this.PartionHealthState = -1; // reset FdtEntriesArr

            // An empty version or a zero model type makes the whole call a silent no-op.
            // UpdateDevice reaches this path when the target model is not configured.
            if ((string.IsNullOrEmpty(version)) || (modelType == 0))
            {
                return;
            }

            try
            {
                // Only flashstrap, software, CP and language-pack units are handled, and only for
                // CP versions whose range supports an FDT for this model type. Every other case
                // returns without writing.
                if (((fdtType != FDTType.Radio_Flashstrap) && (fdtType != FDTType.Radio_SW) &&
                            (fdtType != FDTType.Radio_CP) && (fdtType != FDTType.Radio_LLP)) ||
                            (!FDTBase.IsFDTSupportedbyCPRange(modelType, version)))
                {
                    return;
                }

                // A new FDTBase is created and initialized for each call. Initialization failure
                // is reported as COMM_BUFFER_TOO_SHORT.
                FDTBase fdtTable = new FDTBase(); // base on actual CP

                // initialize FDT
                if (!fdtTable.Init(this, false))
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "BeginUpdateFDT - Init FDT base failed");
                }

                // ModelType and CPVersion are set once and shared by the repair write below and
                // the final unit write.
                FDTUnit fdtUnit = new FDTUnit();
                fdtUnit.ModelType = modelType;
                fdtUnit.CPVersion = version;

                // check FDT status
                CommRC ret = CommRC.OK;
                FDTTableState fdtTableState = FDTTableState.FDTTABLE_CORRUPTED;
                // fdtTableState starts as corrupted, but GetState overwrites it. A non-OK result
                // stops here, before anything is written.
                ret = fdtTable.GetState(ref fdtTableState);
                if (ret != CommRC.OK)
                {
                    throw new CCustomException(ret.ToString(), "Begin Update FDT - Get FDT state failed");
                }

                // A corrupted table is rebuilt before the target unit is marked. The FDT area for
                // this CP version and model type is erased, then a Radio_FDT header unit is
                // written in the ready state with version "0001".
                if (fdtTableState == FDTTableState.FDTTABLE_CORRUPTED)
                {
                    this.EraseFDTArea(version, modelType);
                    fdtUnit.State = FDTState.FDT_READY;
                    fdtUnit.FdtType = FDTType.Radio_FDT;
                    fdtUnit.Version = "0001";

                    ret = fdtTable.WriteUnit(fdtUnit);
                    if (ret != CommRC.OK)
                    {
                        throw new CCustomException(ret.ToString(), "Begin Update FDT - Write FDT unit failed");
                    }
                }

                // change unit status to "Not Compatible" before start to update
                Encoding encoding = CodepageUtil.GetEncoding(1252);
                byte[] buffer = null;
                // Each unit type is marked FDT_UPDATED. The SW unit's version is the version
                // parsed from info by SoftWareName, and its Reserved holds the full info text in
                // code page 1252. The CP unit uses the CP version, with info in Reserved;
                // WriteCodeplug and UpdateDevice pass the serial number as info. Flashstrap and
                // language-pack units use the fixed version "0001".
                switch (fdtType)
                {
                    case FDTType.Radio_Flashstrap:
                        fdtUnit.State         = FDTState.FDT_UPDATED;
                        fdtUnit.FdtType       = FDTType.Radio_Flashstrap;
                        fdtUnit.Version       = "0001";
                        break;
                    case FDTType.Radio_SW:
                        fdtUnit.State         = FDTState.FDT_UPDATED;
                        fdtUnit.FdtType       = FDTType.Radio_SW;
                        SoftWareName swName = new SoftWareName(info);
                        fdtUnit.Version = swName.PureVersionStr;
                        buffer = encoding.GetBytes(info);
                        fdtUnit.Reserved      = buffer;
                        break;
                    case FDTType.Radio_CP:
                        fdtUnit.State         = FDTState.FDT_UPDATED;
                        fdtUnit.FdtType = FDTType.Radio_CP;
                        fdtUnit.Version = version;
                        buffer = encoding.GetBytes(info);
                        fdtUnit.Reserved      = buffer;
                        break;
                    case FDTType.Radio_LLP:
                        fdtUnit.State         = FDTState.FDT_UPDATED;
                        fdtUnit.FdtType       = FDTType.Radio_LLP;
                        fdtUnit.Version = "0001";
                        break;
                   case FDTType.App:
                        fdtUnit.State = FDTState.FDT_UPDATED;
                        fdtUnit.FdtType = FDTType.App;
                        fdtUnit.Version = version;
                        buffer = encoding.GetBytes(info);
                        fdtUnit.Reserved = buffer;
                        break;
                    default:
                        throw new CCustomException(CommRC.PARAMETER_FAIL.ToString(), "Begin Update FDT - Invalid FDT type");
                }

                // This write is what flags the partition as being updated. A failure throws with
                // the returned CommRC as the error code.
                ret = fdtTable.WriteUnit(fdtUnit);
                if (ret != CommRC.OK)
                {
                    throw new CCustomException(ret.ToString(), "Begin Update FDT - Update FDT status failed");
                }
            }
            catch (CCustomException customException)
            {
                // Custom errors are logged and rethrown unchanged; any other exception becomes
                // COMM_ERROR.
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// End Update FDT
        /// </summary>
        /// <param name="fdtType">fdt type</param>
        /// <param name="version">unit version</param>
        /// <param name="modelType">model type</param>
        /// <param name="info">Reserved</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by write fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        public void EndUpdateFDT(FDTType fdtType, string version, ushort modelType, string info)
        {
            // As in BeginUpdateFDT, the health cache is invalidated before any early return.
            this.PartionHealthState = -1; // reset FdtEntriesArr

            if ((string.IsNullOrEmpty(version)) || (modelType == 0))
            {
                return;
            }

            try
            {
                // The accepted set also includes App units, which MigrateFDT marks ready. Unlike
                // BeginUpdateFDT, this method does not check for or rebuild a corrupted table; it
                // writes the unit directly.
                if (((fdtType != FDTType.Radio_Flashstrap) && (fdtType != FDTType.Radio_SW) &&
                  (fdtType != FDTType.Radio_CP) && (fdtType != FDTType.Radio_LLP) && (fdtType != FDTType.App)) ||
                  (!FDTBase.IsFDTSupportedbyCPRange(modelType, version)))
                {
                    return;
                }

                FDTBase fdtTable = new FDTBase(); // base on actual CP

                // initialize FDT
                if (!fdtTable.Init(this, false))
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "End Update FDT - Init FDT base failed");
                }

                FDTUnit fdtUnit = new FDTUnit();
                fdtUnit.ModelType = modelType;
                fdtUnit.CPVersion = version;

                // change to "Complete" after finishing updating
                Encoding encoding = CodepageUtil.GetEncoding(1252);
                byte[] buffer = null;
                // Each unit is set to FDT_READY with the same version and Reserved rules as in
                // BeginUpdateFDT, so the ready unit carries the same identifying data. App units
                // take the CP version as their unit version and get no Reserved data.
                switch (fdtType)
                {
                    case FDTType.Radio_Flashstrap:
                        fdtUnit.State = FDTState.FDT_READY;
                        fdtUnit.FdtType = FDTType.Radio_Flashstrap;
                        fdtUnit.Version = "0001";
                        break;
                    case FDTType.Radio_SW:
                        fdtUnit.State = FDTState.FDT_READY;
                        fdtUnit.FdtType = FDTType.Radio_SW;
                        SoftWareName swName = new SoftWareName(info);
                        fdtUnit.Version = swName.PureVersionStr;
                        buffer = encoding.GetBytes(info);
                        fdtUnit.Reserved = buffer;
                        break;
                    case FDTType.Radio_CP:
                        fdtUnit.State = FDTState.FDT_READY;
                        fdtUnit.FdtType = FDTType.Radio_CP;
                        fdtUnit.Version = version;
                        buffer = encoding.GetBytes(info);
                        fdtUnit.Reserved = buffer;
                        break;
                    case FDTType.Radio_LLP:
                        fdtUnit.State = FDTState.FDT_READY;
                        fdtUnit.FdtType = FDTType.Radio_LLP;
                        fdtUnit.Version = "0001";
                        break;
                    case FDTType.App:
                        fdtUnit.State = FDTState.FDT_READY;
                        fdtUnit.FdtType = FDTType.App;
                        fdtUnit.ModelType = modelType;
                        fdtUnit.Version = version;
                        break;
                    default:
                        throw new CCustomException(CommRC.PARAMETER_FAIL.ToString(), "End Update FDT - Invalid FDT type");
                }

                // Writing the ready state is what clears the partition's incorrect flag the next
                // time PartionHealthState is computed.
                CommRC ret = fdtTable.WriteUnit(fdtUnit);
                if (ret != CommRC.OK)
                {
                    throw new CCustomException(ret.ToString(), "End Update FDT - Write FDT unit failed");
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Get fdt information
        /// </summary>
        /// <param name="fdtType">Type of fdt,PDATA/SW/CP ...</param>
        /// <param name="healthState">healthState</param>
        /// <param name="version">Version of fdt</param>
        /// <param name="modelType">model type</param>
        /// <param name="info"> software version name</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        public void GetFdtInfo(FDTType fdtType, out bool healthState, out string version, out ushort modelType, out string info)
        {
            // The unit is read through GetFDTUnitData, which opens a fresh FDTBase on every call.
            FDTUnit fdtUnit = new FDTUnit();
            this.GetFDTUnitData(fdtType, fdtUnit);

            // Both FDT_READY and FDT_UNINITIAL count as healthy, so a unit that was never written
            // is not reported as broken. A unit left FDT_UPDATED by a BeginUpdateFDT with no
            // matching EndUpdateFDT is unhealthy.
            healthState = ((fdtUnit.State == FDTState.FDT_READY) || (fdtUnit.State == FDTState.FDT_UNINITIAL));
            version = fdtUnit.Version;
            modelType = fdtUnit.ModelType;
            // The Reserved bytes are decoded as ASCII, and spaces and NULs are trimmed from both
            // ends. For example, the bytes for "ABC" followed by three zero bytes give "ABC".
            info = Encoding.ASCII.GetString(fdtUnit.Reserved).Trim(new char[] { (char)32, (char)0 });
        }

        /// <summary>
        /// Get fdt information
        /// </summary>
        /// <param name="fdtType">Type of fdt,PDATA/SW/CP ...</param>
        /// <param name="healthState">healthState</param>
        /// <param name="startAddress">Address of FDT</param>
        /// <param name="size">size of the unit</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        public void GetFdtInfo(FDTType fdtType, out bool healthState, out uint startAddress, out uint size)
        {
            FDTUnit fdtUnit = new FDTUnit();
            // Same health rule as the other overload, but it returns the unit's flash start
            // address and size instead of its version data.
            this.GetFDTUnitData(fdtType, fdtUnit);

            healthState = ((fdtUnit.State == FDTState.FDT_READY) || (fdtUnit.State == FDTState.FDT_UNINITIAL));
            startAddress = fdtUnit.StartAddress;
            size = fdtUnit.Size;
        }

        /// <summary>
        /// Read all Codeplug and general store their addresses and sizes in memory map file.
        /// </summary>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by <see cref="GetCPAddressSize"/>, 
        /// <see cref="DoReadImage"/>,<see cref="FDIUtilImpl.Unpack"/> is wrapped directly.If the error is not caused by <see cref="GetCPAddressSize"/>, 
        /// <see cref="DoReadImage"/>,<see cref="FDIUtilImpl.Unpack"/> or FDI,remap the code and message of CCustomException.
        /// If the size of memoryImage is not 1, throw CCustomException coded with PDV2_MULTIPLE_CODEPLUG_IMAGES.
        /// </exception>
        /// <remarks>
        /// 
        /// Get byteOrder by GetByteOrder.
        /// Call <see cref="GetCPAddressSize"/> and <see cref="DoReadImage"/> with retry
        /// if(size(image)==1)
        ///		using<see cref="FDIUtilImpl.Unpack"/>,Using ByteOrder,---BlockList
        ///	else
        ///		Throw CCustomException
        /// return BlockList
        /// </remarks>
        public override List<KeyValuePair<ushort, byte[]>> ReadCodeplug()
        {
            List<KeyValuePair<ushort, byte[]>> fdiBlockList = null;
            try
            {
                LoggerUtil.SetTimeStampLabel("LegacyRadio.ReadCodeplug");

                // The byte order is read once, before the retry loop, and used when the FDI image
                // is unpacked.
                ByteOrder byteOrder = base.GetByteOrder();

                LoggerUtil.SetTimeStampLabel("LegacyRadio.ReadCodeplug.GetCPAddressSize");
                uint cpAddress = 0;
                uint cpSize = 0;
                FDIVersion fdiVersion = FDIVersion.VERSION_1_1;
                MemoryImage image = null;

                // The address lookup and the image read are retried together, so each attempt
                // re-derives the CP area from CodeplugVersion, ModelNumber and the memory map.
                base.RetryMethod(() =>
                {
                    this.GetCPAddressSize(out cpAddress, out cpSize, out fdiVersion);
                    CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                        Performance("LegacyRadio.ReadCodeplug.GetCPAddressSize", string.Empty);

                    LoggerUtil.SetTimeStampLabel("LegacyRadio.ReadCodeplug.ReadImage");
                    image = this.DoReadImage(cpAddress.ToString(), cpSize, _devInfo.UseCompress, true, ProgressStatus.STATUS_READ_CP);
                });
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                    Performance("LegacyRadio.ReadCodeplug.ReadImage", string.Empty);

                // CompactUnits merges adjacent units. The CP area must come back as exactly one
                // contiguous unit; otherwise the read is rejected with
                // PDV2_MULTIPLE_CODEPLUG_IMAGES.
                image.CompactUnits();
                if (image.Count == 1)
                {
                    LoggerUtil.SetTimeStampLabel("LegacyRadio.ReadCodeplug.UnpackFDI");
                    // Unpack splits the raw FDI image into block-key and data pairs, using the FDI
                    // version mapped from the CP version. GetCpBlock later finds blocks by these
                    // keys.
                    fdiBlockList = FDIUtilImpl.Unpack(image, fdiVersion, byteOrder);
                    CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                        Performance("LegacyRadio.ReadCodeplug.UnpackFDI", string.Empty);
                }
                else
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_CODEPLUG_IMAGES.ToString());
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (FDIException fdiException)
            {
                // FDI parsing errors are logged and mapped to FDI_ERROR, which keeps them apart
                // from transport errors.
                TransportLogger.Error(fdiException, RadioProfile.Path, "FDI Error");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(fdiException, "FDI Error");
                throw new CCustomException(CommRC.FDI_ERROR.ToString(), "FDI exception", fdiException);
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                    Performance("LegacyRadio.ReadCodeplug", string.Empty);
            }
            return fdiBlockList;
        }
        
        /// <summary>
        /// Write all Codeplug and general store their addresses and sizes in memory map file.
        /// </summary>
        /// <param name="fdiBlockList">Logical structure of Codeplug</param>
        /// <param name="cpSize">CP size</param>
        /// <param name="serialNum">serial number</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by 
        /// <see cref="Invalidate"/>, <see cref="DoEraseImage"/>, <see cref="DoWriteImage"/>,<see cref="FDIUtilImpl.Pack"/> is wrapped directly.
        /// If the error is not caused by 
        /// <see cref="Invalidate"/> ,<see cref="DoEraseImage"/>, <see cref="DoWriteImage"/>,<see cref="FDIUtilImpl.Pack"/> or FDI,remap the code and message of CCustomException.
        /// </exception>
        public override void WriteCodeplug(List<KeyValuePair<ushort, byte[]>> fdiBlockList, uint cpSize, string serialNum)
        {
            try
            {
                // This empty image is replaced by the packed FDI image before it is used.
                var image = new MemoryImage();

                // Invalidate runs before the argument check, so it happens even when the call is
                // then rejected.
                this.Invalidate(true);

                LoggerUtil.SetTimeStampLabel("LegacyRadio.WriteCodeplug");

                // A null or empty block list is rejected before any flash access.
                if ((fdiBlockList == null) || (fdiBlockList.Count == 0))
                {
                    throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "fidBlockList is empty");
                }

                #region read config

                LoggerUtil.SetTimeStampLabel("LegacyRadio.WriteCodeplug.GetConfig");
                // Get rootBlock to retrieve CP version, which is required to get memoryMap record for this CP.
                byte[] rootBlock = this.GetCpBlock(fdiBlockList, TetraCommConstants.FDI_ROOT_BLOCK_ID);
                // The root-block cache is replaced with the first ROOT_BLOCK_CACHE_SIZE bytes of
                // the new codeplug, so later identity reads through ReadCPData see the written
                // values without a device read. A root block shorter than the cache size makes
                // Array.Copy throw, which is reported as COMM_ERROR.
                this._rootBlockCache = new byte[ROOT_BLOCK_CACHE_SIZE];
                Array.Copy(rootBlock, 0, this._rootBlockCache, 0, ROOT_BLOCK_CACHE_SIZE);

                // CP version, model number and home MCC all come from the root block of the
                // codeplug being written, not from the radio. A codeplug for another model
                // therefore selects that model's memory map.
                string cpVer = GetCPVerFromFDIBlock(fdiBlockList);

                string modelNumber = GetModelNumberFromFDIBlock(fdiBlockList);
                ushort homeMCC = GetHomeMCCFromFDIBlock(fdiBlockList);
                // The common model number is built from the model number and home MCC, and it keys
                // both the memory-map and FDI-version lookups.
                string commonModelNumber = ComposeCommonModelNumber(modelNumber, homeMCC);
                // The model configuration is looked up by model number and the home MCC as a
                // string. An unknown model stops the write, because its ModelType is needed for
                // the CP FDT unit.
                TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(modelNumber, MCCConverter.ToString((uint)homeMCC));
                if (model == null)
                {
                    throw new CCustomException(CommRC.COMM_ERROR.ToString(), "model interface is null!");
                }
                // The memory map must define exactly one codeplug section. Its address and size
                // set where the FDI image is placed.
                MemMapRecord memMapRecord = TetraUtil.GetMemMapConfig(TetraUtil.GetMemMapVersionMapRecord(cpVer, commonModelNumber).MemMapID);
                if (!memMapRecord.MapDefinition.ContainsKey(TetraCommConstants.MEM_MAP_CP_SECTION) ||
                    memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION].Count != 1)
                {
                    throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(),
                        string.Format("memory map {0} has the wrong codeplug section definition", memMapRecord.MemMapID));
                }
                uint fdiAddr = Convert.ToUInt32(memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION][0].Address);
                uint fdiSize = Convert.ToUInt32(memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION][0].Size);

                // Get FDI version from version map record
                FDIVersion fdiVersion = TetraUtil.GetFDIVersionMapRecordByCPVer(cpVer, commonModelNumber).FDIVersion;
                uint blockSize = GetFlashTypeConfig().BlockSize;
                // The FDI area must be a whole number of flash blocks. For example, fdiSize
                // 0x40000 with blockSize 0x10000 gives padBlock 4, while 0x48000 leaves a
                // remainder and is rejected.
                if ((fdiSize % blockSize) != 0)
                {
                    throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), string.Format("fdiSize={0},blockSize={1}", fdiSize, blockSize));
                }
                // padBlock is the area size counted in blocks, passed to Pack along with the block
                // size.
                uint padBlock = fdiSize / blockSize;

                ByteOrder byteOrder = this.GetByteOrder();
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                    Performance("LegacyRadio.WriteCodeplug.GetConfig", string.Empty);
                #endregion

                #region create fdi
                LoggerUtil.SetTimeStampLabel("LegacyRadio.WriteCodeplug.CreateFDI");
                // Pack lays out the blocks for the FDI area at fdiAddr using cpSize, the block
                // geometry, the FDI version and the radio byte order. An FDIException from it is
                // mapped to FDI_ERROR below.
                image = FDIUtilImpl.Pack(fdiBlockList, cpSize, fdiAddr, blockSize, padBlock, fdiVersion, byteOrder);
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                    Performance("LegacyRadio.WriteCodeplug.CreateFDI", string.Empty);
                #endregion

                #region write fdi
                // Begin, erase, write and end are retried as a unit; the packed image is built
                // once and reused on every attempt.
                RetryMethod(() =>
                {
                    // Update CP FDT
                    this.BeginUpdateFDT(FDTType.Radio_CP, cpVer, (ushort)model.ModelType, serialNum, true); // For migration to visitor 3 mode, otherwise NGCH FDT struct becomes uninitialized

                    LoggerUtil.SetTimeStampLabel("LegacyRadio.WriteCodeplug.EraseImage");
                    // The erase covers the ranges of the packed image and must come before the
                    // write.
                    DoEraseImage(image, ProgressStatus.STATUS_ERASE_CPDATA);
                    CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                        Performance("LegacyRadio.WriteCodeplug.EraseImage", string.Empty);

                    LoggerUtil.SetTimeStampLabel("LegacyRadio.WriteCodeplug.WriteImage");
                    DoWriteImage(image, _devInfo.UseCompress, true, ProgressStatus.STATUS_WRITE_CPDATA);
                    CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                        Performance("LegacyRadio.WriteCodeplug.WriteImage", string.Empty);

                    // Complete the CP FDT
                    this.EndUpdateFDT(FDTType.Radio_CP, cpVer, (ushort)model.ModelType, serialNum);
                });

                #endregion

                // ARP is obtained from the rootBlock in CP; "Invalidate(true)" resets it, so reload it here.
                // If the radio read fails, the rootBlock of the written image is used instead.
                _devInfo.ARP = null;
                // The ARP getter is evaluated here, so the device read is tried first. The
                // fallback copies CP_RPP_SIZE bytes and throws if the root block is shorter than
                // the chosen offset plus that size.
                if (ARP == null && rootBlock != null)
                {
                    CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("ARP is null, get rootblock fail, cache from fdi");
                    _devInfo.ARP = new byte[TetraCommConstants.CP_RPP_SIZE];
                    int cp_rpp_offset = TetraCommConstants.FDI_CP_RPP_OFFSET;

                    // Filter out radio models which store ARP in a different offset
                    if (TetraUtil.IsMilan2Radio(model))
                    {
                        cp_rpp_offset = TetraCommConstants.FDI_CP_RPP_OFFSET_MILAN2;
                    }

                    Array.Copy(rootBlock, cp_rpp_offset, _devInfo.ARP, 0, TetraCommConstants.CP_RPP_SIZE);
                }

                // We need to update password!
                this.SynchronizeUserPassword();

                return;
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (FDIException fdiException)
            {
                TransportLogger.Error(fdiException, RadioProfile.Path, "FDI Error");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(fdiException, "FDI Error");
                throw new CCustomException(CommRC.FDI_ERROR.ToString(), "FDI exception", fdiException);
            }
            catch (Exception exception)
            {
                TransportLogger.Error(exception, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(exception, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", exception);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                    Performance("LegacyRadio.WriteCodeplug", string.Empty);
            }
        }

        /// <summary>
        /// Restore common pdv2.0 to target pdv2.0
        /// </summary>
        /// <remarks>
        /// 
        ///  Read E_Flag  at General Memory Address 278396928 for the size of 131072 
        ///  image.CompactUnits()
        ///  image [0] [512] =255
        ///  writeImage(image)
        /// </remarks>
        public override void RestorePDV2Radio()
        {
            // Reads a fixed general-memory region, sets byte 512 of the first compacted unit to
            // byte.MaxValue, and writes the whole region back. The region must compact into a
            // first unit of at least 513 bytes, or the index throws. Progress is reported under
            // STATUS_WRITE_KEYS.
            MemoryImage memoryImage = ReadImage(278396928.ToString(), 131072u, false);
            memoryImage.CompactUnits();
            memoryImage[0].Data[512] = byte.MaxValue;
            this.WriteImage(memoryImage, ProgressStatus.STATUS_WRITE_KEYS, true);
        }
        
        #region Keys Management
        /// <summary>
        /// ReadKeys
        /// </summary>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by <see cref="DoReadImage"/> is wrapped directly.
        /// If the key map unit count is not 1, throw CCustomException coded with PDV2_MULTIPLE_KEY_IMAGES.
        /// If the size of memoryImage is not 1, throw CCustomException coded with PDV2_MULTIPLE_CODEPLUG_IMAGES.
        /// </exception>
        /// <remarks>
        /// 
        /// Call memMap, Get mapUnitList from MAP_DEFINITION[MEM_MAP_KEY_SECTION].
        /// if(MAP_DEFINITION not contains[keys])
        ///		retrun null
        ///	if(mapUnitList count !=1)
        ///		error
        ///	call <see cref="DoReadImage"/>
        ///	if (memoryImage size==1)
        ///		return memoryImage
        ///	else
        ///		error
        /// </remarks>
        public MemoryImage ReadKeys()
        {
            MemoryImage memoryImage = null;
            try
            {
                LoggerUtil.SetTimeStampLabel("TetraPhysicalAddressSeqMgr.ReadKeys");

                // Uses the memory map the radio reports. A map without a key section returns null,
                // which UpdateDevice and the READ_KEYS command treat as no keys.
                MemMapRecord memMapRecord = this.MemoryMap;
                if (!memMapRecord.MapDefinition.ContainsKey(TetraCommConstants.MEM_MAP_KEY_SECTION))
                {
                    return memoryImage;
                }

                List<MemMapUnit> keyMapUnitList = memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_KEY_SECTION];
                // Exactly one key unit is required, because the read below uses only the first
                // entry's address and size.
                if (keyMapUnitList.Count != 1)
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_KEY_IMAGES.ToString());
                }

                // The key range is read with its address passed as a decimal string, and progress
                // is reported under STATUS_EARSE_KEYS.
                memoryImage = DoReadImage(keyMapUnitList[0].Address.ToString(), keyMapUnitList[0].Size, _devInfo.UseCompress, false, ProgressStatus.STATUS_EARSE_KEYS);
                memoryImage.CompactUnits();
                // A read that does not compact to one unit is rejected with
                // PDV2_MULTIPLE_CODEPLUG_IMAGES, the same code ReadCodeplug uses.
                if (memoryImage.Count != 1)
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_CODEPLUG_IMAGES.ToString());
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception exception)
            {
                TransportLogger.Error(exception, RadioProfile.Path, "Generic Error");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", exception);
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", exception);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                  Performance("AbsCOMPortRadio.ReadKeys", string.Empty);
            }
            return memoryImage;
        }

        /// <summary>
        /// WriteKeys
        /// </summary>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by <see cref="DoEraseImage"/> and <see cref="DoWriteImage"/> is wrapped directly.
        /// If the size of image is not 1, throw CCustomException coded with <see cref="CommRC.PDV2_MULTIPLE_CODEPLUG_IMAGES"/>.
        /// If key map unit count is not 1 or image size is not key map unit size,
        /// throw CCustomException coded with <see cref="CommRC.PDV2_MULTIPLE_KEY_IMAGES"/>.
        /// </exception>
        /// <remarks>
        /// 
        /// image.CompactUnits 
        /// if image count !=1
        ///     throw CCustomException(multipleImage)
        /// Call <see cref="MemoryMap"/> to get the MemMap record.
        /// if  count of MEM_MAP_KEY_SECTION list !=1(related to <see cref="MemoryMap"/>)
        ///     throw CCustomException(multipleImage)   
        /// if count of image.Size of MEM_MAP_KEY_SECTION  !=image.Size---mem map and image
        ///     throw CCustomException(multipleImage)             
        /// Construct MemoryImage eraseImg.
        /// Construct the radioImg
        /// Set its unit data to imgage[0] with keyMapUnitList[0] address.
        /// Add the radioImg to eraseImage
        /// Call <see cref="DoEraseImage"/>
        /// Call <see cref="DoWriteImage"/>
        /// </remarks>
        public void WriteKeys(MemoryImage image)
        {
            try
            {
                LoggerUtil.SetTimeStampLabel("LegacyRadio.WriteKeys");

                // The input is compacted first, and an image that is not one contiguous unit is
                // rejected before the memory map is read.
                image.CompactUnits();
                if (image.Count != 1)
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_CODEPLUG_IMAGES.ToString());
                }

                MemMapRecord memMapRecord = this.MemoryMap;
                // Unlike ReadKeys, a map with no key section is not tolerated here: the dictionary
                // indexer throws, and the error surfaces as COMM_ERROR.
                List<MemMapUnit> keyMapUnitList = memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_KEY_SECTION];
                if (keyMapUnitList.Count != 1)
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_KEY_IMAGES.ToString());
                }

                // The key data must be exactly the size of the key unit. For example, 0x2000 bytes
                // of keys against a 0x1000-byte key unit are rejected.
                if (keyMapUnitList[0].Size != image.Size)
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_KEY_IMAGES.ToString());
                }

                base.RetryMethod(() =>
                {
                    // The image is rebuilt on each attempt and placed at the key unit's address
                    // from the memory map, whatever address the input unit had. Keys read from one
                    // radio are therefore written to this radio's key address.
                    MemoryImage eraseImage = new MemoryImage();
                    FlashMemoryUnit radioImage = new FlashMemoryUnit();
                    radioImage.ChargeUnit(keyMapUnitList[0].Address.ToString(), image[0].Data);
                    eraseImage.AddItem(radioImage);

                    // Erase, then write the same image; the erase progress is reported under
                    // STATUS_ERASE_SWFILE.
                    this.DoEraseImage(eraseImage, ProgressStatus.STATUS_ERASE_SWFILE);

                    this.DoWriteImage(eraseImage, _devInfo.UseCompress, false, ProgressStatus.STATUS_WRITE_KEYS);
                });
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (Exception exception)
            {
                TransportLogger.Error(exception, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(exception, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", exception);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                  Performance("LegacyRadio.WriteKeys", string.Empty);

            }
        }

        /// <summary>
        /// EraseKeys
        /// </summary>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs.Exception throwed by <see cref="EraseFromTo"/> is wrapped directly.
        /// If the size of keyMapUnitList != 1, throw CCustomException coded with <see cref="CommRC.PDV2_MULTIPLE_KEY_IMAGES"/>.
        /// </exception>
        /// <remarks>
        /// 
        /// Call <see cref="MemoryMap"/> to get the MemMap record.
        /// if mem map has no key map section
        ///     return
        /// if  count of keyMapUnitList count !=1(related to <see cref="MemoryMap"/>)
        ///     throw CCustomException(multipleImage)   
        /// Call <see cref="EraseFromTo"/> ，Get address and size from keyMapUnitList[0]
        /// </remarks>
        public virtual void EraseKeys()
        {
            try
            {
                LoggerUtil.SetTimeStampLabel("TetraBaseSbepSeqManager.EraseKeys");

                // A missing key section means there is nothing to erase, so it returns without
                // error, as ReadKeys does.
                MemMapRecord memMapRecord = this.MemoryMap;
                if (!memMapRecord.MapDefinition.ContainsKey(TetraCommConstants.MEM_MAP_KEY_SECTION))
                {
                    return;
                }
                List<MemMapUnit> keyMapUnitList = memMapRecord.MapDefinition[TetraCommConstants.MEM_MAP_KEY_SECTION];
                if (keyMapUnitList.Count != 1)
                {
                    throw new CCustomException(CommRC.PDV2_MULTIPLE_KEY_IMAGES.ToString());
                }

                base.RetryMethod(() =>
                {
                    // The range is passed as decimal strings, from the unit address to address
                    // plus size. For example, address 0x1000 and size 0x200 pass "4096" and
                    // "4608".
                    EraseFromTo(keyMapUnitList[0].Address.ToString(), (keyMapUnitList[0].Address + keyMapUnitList[0].Size).ToString());
                });
                return;
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception exception)
            {
                TransportLogger.Error(exception, RadioProfile.Path, "Generic Error");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", exception);
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", exception);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                  Performance("AbsCOMPortRadio.ReadKeys", string.Empty);
            }
        }
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Model type
        /// </summary>
        /// <remarks>
        /// 
        ///  Taken from the model configuration, or from the CP FDT unit if the codeplug is not available.
        ///  Returns 0 on error.
        /// </remarks>
        public override ushort ModelType
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    // GetModelType never throws; any failure yields 0, which makes FDT begin and
                    // end calls return without writing.
                    return this.GetModelType();
                }
            }
        }
        
        /// <summary>
        /// HomeMCC
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception>
        public override uint HomeMCC
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        // -1 marks the value as unread. A failed read sets it back to -1, so the
                        // next access tries again.
                        if (_devInfo.HomeMCC == -1)
                        {
                            // The raw two-byte value is cached as read, whether or not it is
                            // encrypted.
                            uint directHomeMcc = this.GetDirectHomeMcc();

                            _devInfo.HomeMCC = (int)directHomeMcc;
                            // Support legacy direct MCC and encrypted CRC-MCC for V3 mode
                            if (MCCConverter.IsHomeMccEncrypted(directHomeMcc))
                            {
                                // An encrypted value turns codeplug authentication on. A plain
                                // value turns it off and makes sure DUP is at least a 32-byte
                                // array before it is used below.
                                _devInfo.IsCodeplugAuthenticationEnabled = true;
                            }
                            else
                            {
                                if (DUP == null)
                                {
                                    DUP = new byte[32];
                                }

                                _devInfo.IsCodeplugAuthenticationEnabled = false;
                            }
                        }
                    }
                    catch (CCustomException customException)
                    {
                        // OPERATION_NOT_RECOGNIZED failures are not logged. Every failure still
                        // resets the cache to -1, and the getter returns a value instead of
                        // throwing.
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.HomeMCC = -1;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.HomeMCC = -1;
                    }

                    // The result is computed by CPAUtil.AMC from ARP, DUP and the cached raw
                    // value, including when the cache is -1. Reading ARP here may start its own
                    // device read under the same lock.
                    return CPAUtil.AMC(ARP, DUP, _devInfo.HomeMCC);
                }
            }
        }

        /// <summary>
        /// Home MNC
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception> 
        public override uint HomeMNC
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (_devInfo.HomeMNC == -1)
                        {
                            // Reads two root-block bytes. For a big-endian radio they are reversed
                            // before BitConverter, which uses host order. On a little-endian host,
                            // bytes 0x01 0x02 give 0x0102 = 258 from a big-endian radio and 0x0201
                            // = 513 from a little-endian one.
                            byte[] homeMNC = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_HOME_MNC_OFFSET, 2);
                            ushort value = 0;
                            if (GetByteOrder() == ByteOrder.BIG_ENDIAN)
                            {
                                Array.Reverse(homeMNC);
                                value = System.BitConverter.ToUInt16(homeMNC, 0);
                            }
                            else
                            {
                                value = System.BitConverter.ToUInt16(homeMNC, 0);
                            }
                            // Stored in an int field that uses -1 as the unread marker. After a
                            // failed read the getter returns (uint)-1, that is 4294967295.
                            _devInfo.HomeMNC = value;
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.HomeMNC = -1;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.HomeMNC = -1;
                    }

                    return (uint)_devInfo.HomeMNC;

                }
            }
        }

        /// <summary>
        /// Serial Number of radio
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception>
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
                            // Reads 11 bytes and stops at the first zero byte, mapping each byte
                            // straight to a char. A serial number that fills all 11 bytes has no
                            // terminator and is used whole.
                            byte[] serialNumber = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_SERIAL_NUM_OFFSET, 11);
                            int i = 0;
                            StringBuilder sb = new StringBuilder();
                            for (; i < serialNumber.Length && serialNumber[i] != 0; ++i)
                            {
                                sb.Append((char)serialNumber[i]);
                            }

                            // The raw string is cached. An empty result, from a failure or a
                            // leading zero byte, is read again on the next access.
                            _devInfo.SerialNumber = sb.ToString();
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.SerialNumber = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.SerialNumber = string.Empty;
                    }

                    // Every non-word character is stripped on return, so "12AB-34 " becomes
                    // "12AB34"; letters, digits and underscores remain. The cache keeps the
                    // unstripped string.
                    return Regex.Replace(_devInfo.SerialNumber, @"[^\w]", "");
                }
            }
        }

        /// <summary>
        /// Issi
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception>
        /// <remarks>
        /// 
        /// Call <see cref="GetByteOrder"/>
        /// Call<see cref="ReadCPData"/>---data,root,offset,4
        /// byte[]---Uint
        /// </remarks>
        public override uint Issi
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (_devInfo.Issi == -1)
                        {
                            // Four bytes, reversed for a big-endian radio before BitConverter. For
                            // example, 00 01 E2 40 from a big-endian radio gives 0x0001E240 =
                            // 123456 on a little-endian host.
                            byte[] data = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_ISSI_OFFSET, 4);
                            if (GetByteOrder() == ByteOrder.BIG_ENDIAN)
                            {
                                Array.Reverse(data);
                            }
                            // The value is stored as an int, so an ISSI of 0xFFFFFFFF equals the
                            // -1 marker and is re-read on every access. The uint cast on return
                            // restores values above int.MaxValue.
                            _devInfo.Issi = (int)System.BitConverter.ToUInt32(data, 0);
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.Issi = -1;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.Issi = -1;
                    }

                    return (uint)_devInfo.Issi;
                }
            }
        }

        /// <summary>
        /// Get software version of radio
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception>
        public override string SoftwareVersion
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_devInfo.SoftwareVersion))
                        {
                            // Reads SOFTWARE_NAME_LENGTH bytes, up to the first zero byte.
                            byte[] data = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_RADIO_VER_OFFSET, SOFTWARE_NAME_LENGTH);
                            int i = 0;
                            StringBuilder sb = new StringBuilder();
                            for (; i < data.Length && data[i] != 0; ++i)
                            {
                                sb.Append((char)data[i]);
                            }

                            _devInfo.SoftwareVersion = sb.ToString();
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.SoftwareVersion = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.SoftwareVersion = string.Empty;
                    }

                    // Non-ASCII characters are removed and surrounding whitespace trimmed on
                    // return; the cached raw string keeps them.
                    return Regex.Replace(_devInfo.SoftwareVersion, @"[^\u0000-\u007F]", "").Trim();
                }
            }
        }

        /// <summary>
        /// Get codeplug version
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception>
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
                            // The FDT health flag, not the root block, decides where the version
                            // comes from. Reading PartionHealthState here may itself read the FDT.
                            if ((this.PartionHealthState & (int)FdtHealthState.INCORRECT_CODEPLUG) == 0)
                            {
                                ByteOrder byteOrder = this.GetByteOrder();

                                byte[] data = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_STRUCT_VER_OFFSET, 2);
                                byte[] structVerDefault = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_DEFAULT_VER_OFFSET, 2);

                                // The reversal is the opposite of the other properties:
                                // little-endian data is reversed, so both arrays reach CPVersion
                                // in big-endian order whatever the radio's order. For example, a
                                // little-endian radio storing 0x0105 as 05 01 passes 01 05.
                                if (byteOrder != ByteOrder.BIG_ENDIAN)
                                {
                                    Array.Reverse(data);
                                    Array.Reverse(structVerDefault);
                                }

                                CPVersion cpVersion = new CPVersion(data, structVerDefault);
                                _devInfo.CodeplugVersion = cpVersion.ToString();
                            }
                            else // read version from FDT table for radios that does not support CP
                            {
                                FDTUnit fdtUnit = new FDTUnit();
                                this.GetFDTUnitData(FDTType.Radio_CP, fdtUnit);
                                // The FDT unit's version string is used as it is.
                                _devInfo.CodeplugVersion = fdtUnit.Version;
                            }
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.CodeplugVersion = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.CodeplugVersion = string.Empty;
                    }

                    // A failure leaves an empty string, which also makes the next access read
                    // again.
                    return _devInfo.CodeplugVersion;
                }
            }
        }

        /// <summary>
        /// Update flashstrap.
        /// </summary>
        /// <param name="modelType">Model type of radio</param>
        /// <param name="cpVersion">CP version of radio </param>
        /// <param name="flashstrapFilePath">FlashString file path</param>
        /// <param name="bResetProgress">Indicating if reset status of progress</param>
        /// <exception cref="CCustomException">
        ///  Thrown when a Communication error condition occurs. Exception throwed by <see cref="PrepareFlashstrap"/>,
        /// <see cref="BeginUpdateFDT"/>,<see cref="DoEraseImage"/>,<see cref="DoWriteImage"/>,
        /// <see cref="EndUpdateFDT"/> is wrapped directly.If the error is not caused by<see cref="PrepareFlashstrap"/>,
        /// <see cref="BeginUpdateFDT"/>,<see cref="DoEraseImage"/>,<see cref="DoWriteImage"/>,<see cref="EndUpdateFDT"/> or FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        /// If bResetProgress, Call <see cref="ResetProgress"/>
        /// Call<see cref="PrepareFlashstrap"/>==s19
        /// Call <see cref="BeginUpdateFDT"/> with the flashstrap FDT type
        /// Call <see cref="DoEraseImage"/> to erase current flashstrap image of flash device
        /// Call <see cref="DoWriteImage"/> to write flashstrap image into flash device
        /// Call <see cref="EndUpdateFDT"/> with the flashstrap FDT type
        /// </remarks>
        public override void UpdateFlashstrap(ushort modelType, string cpVersion, string flashstrapFilePath, bool bResetProgress)
        {
            LoggerUtil.SetTimeStampLabel("LegacyRadio.UpdateFlashstrap");
            try
            {
                if (bResetProgress)
                {
                    this.ResetProgress();
                }

                // The flashstrap file is parsed inside the retry, so every attempt reparses it
                // before marking the FDT unit, erasing and writing. A file that fails to parse
                // fails every attempt.
                base.RetryMethod(() =>
                {
                    SRecord fsImage = null;
                    this.PrepareFlashstrap(flashstrapFilePath, out fsImage);

                    // The FDT calls get empty info, and the flashstrap unit uses version "0001".
                    // Both calls are no-ops when cpVersion is empty or modelType is 0.
                    this.BeginUpdateFDT(FDTType.Radio_Flashstrap, cpVersion, modelType, string.Empty, true);
                    this.DoEraseImage(fsImage.Image, ProgressStatus.STATUS_ERASE_SWFILE);
                    this.DoWriteImage(fsImage.Image, _devInfo.UseCompress, true, ProgressStatus.STATUS_WRITE_FLASHSTRAP);
                    this.EndUpdateFDT(FDTType.Radio_Flashstrap, cpVersion, modelType, string.Empty);
                });
                return;
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                // The health cache is cleared after both success and failure, so the next health
                // read recomputes from the FDT.
                this.PartionHealthState = -1;
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).
                  Performance("LegacyRadio.UpdateFlashstrap", string.Empty);
            }
        }

        public override int PartionHealthState
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    // -1 means stale; in this class BeginUpdateFDT, EndUpdateFDT, MigrateFDT and
                    // UpdateFlashstrap set it. The value is a bit set in which INCORRECT_CODEPLUG,
                    // INCORRECT_SW and INCORRECT_SE flag the CP, SW and LLP units that are not
                    // FDT_READY.
                    if (_devInfo.PartionHealthState == -1)
                    {
                        // Because the value starts at 0 and the catch below discards the
                        // exception, a failure part-way keeps only the bits found so far. That
                        // value stays cached until something sets -1 again.
                        this._devInfo.PartionHealthState = 0; // Default, everything is healthy
                        try
                        {
                            FDTUnit fdtUnit = new FDTUnit();
                            int index = 0;

                            // get CP partition state
                            this.GetFDTUnitData(FDTType.Radio_CP, fdtUnit);
                            if (fdtUnit.State != FDTState.FDT_READY)
                            {
                                this._devInfo.PartionHealthState |= (int)FdtHealthState.INCORRECT_CODEPLUG;
                            }
                            // existCus records whether the CP unit was ever initialized; existWam
                            // extends that to the SW unit.
                            bool existCus = ((index != 0) || (fdtUnit.State != FDTState.FDT_UNINITIAL));

                            // get SW partition state
                            this.GetFDTUnitData(FDTType.Radio_SW, fdtUnit);
                            if (fdtUnit.State != FDTState.FDT_READY)
                            {
                                this._devInfo.PartionHealthState |= (int)FdtHealthState.INCORRECT_SW;
                            }
                            bool existWam = ((existCus) || (fdtUnit.State != FDTState.FDT_UNINITIAL));

                            this.GetFDTUnitData(FDTType.Radio_LLP, fdtUnit);
                            if (fdtUnit.State != FDTState.FDT_READY)
                            {
                                this._devInfo.PartionHealthState |= (int)FdtHealthState.INCORRECT_SE;
                            }

                            // If none of the three units was ever initialized, the FDT is treated
                            // as blank and every flag is cleared. For example, CP, SW and LLP all
                            // FDT_UNINITIAL give 0, while CP ready and SW updated give only
                            // INCORRECT_SW.
                            if ((!existWam) && (fdtUnit.State == FDTState.FDT_UNINITIAL))
                            {
                                this._devInfo.PartionHealthState = 0;
                            }
                        }
                        catch
                        {
                        }
                    }

                    return _devInfo.PartionHealthState;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    // Any value is stored as given; callers use -1 to force recomputation.
                    this._devInfo.PartionHealthState = value;
                }
            }
        }

        /// <summary>
        /// Get ARP 
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception>
        /// <remarks>
        /// 
        ///  Call <see cref="ReadCPData"/> on the root block with the RPP offset of the model and the size of ARP
        /// </remarks>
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
                            // The ARP offset in the root block depends on the model. The model is
                            // looked up from ModelNumber and the decrypted home MCC, and
                            // TetraUtil.IsMilan2Radio selects FDI_CP_RPP_OFFSET_MILAN2. An unknown
                            // model keeps the default offset.
                            int cp_rpp_offset = TetraCommConstants.FDI_CP_RPP_OFFSET;

                            uint directHomeMcc = this.GetDirectHomeMcc();
                            TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(ModelNumber,
                                MCCConverter.ToString(MCCConverter.DecrypteHomeMcc(directHomeMcc)));
                            if (model != null && TetraUtil.IsMilan2Radio(model))
                            {
                                cp_rpp_offset = TetraCommConstants.FDI_CP_RPP_OFFSET_MILAN2;
                            }

                            // CP_RPP_SIZE bytes are read and cached. A failure caches null, so the
                            // next access tries again.
                            byte[] rpp = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)cp_rpp_offset, TetraCommConstants.CP_RPP_SIZE);
                            _devInfo.ARP = rpp;
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                        }
                        _devInfo.ARP = null;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                        _devInfo.ARP = null;
                    }

                    return _devInfo.ARP;
                }
            }
        }
        #endregion

        #region Private Methods
        private uint GetDirectHomeMcc()
        {
            // Returns the raw stored value without decryption, with the same byte-order handling
            // as HomeMNC. HomeMCC caches this value, while ARP decrypts it before its model
            // lookup.
            byte[] homeMCC = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_HOME_MCC_OFFSET, 2);
            ushort value = 0;
            if (GetByteOrder() == ByteOrder.BIG_ENDIAN)
            {
                Array.Reverse(homeMCC);
                value = System.BitConverter.ToUInt16(homeMCC, 0);
            }
            else
            {
                value = System.BitConverter.ToUInt16(homeMCC, 0);
            }
            return (uint)(value);
        }

        #region FDT Related
        /// <summary>
        /// ReadRadioLLPHeader start
        /// </summary>
        public override void ReadRadioLLPHeader(out PackHeader packHeader)
        {
            try
            {
                // packHeader starts as null and stays null when no local-language pack is found.
                packHeader = null;
                FPLocalLanguage fPLocalLanguage = null;

                // Progress advances by a step of 0, so only the displayed status changes.
                IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK);

                // CreateReleaseID refreshes _releaseID, whose flash-pack start address ReadLLP
                // walks from.
                CreateReleaseID();
                base.RetryMethod(() =>
                {
                    this.ReadLLP(out fPLocalLanguage, _releaseID);
                    IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK_FIRST_POP);
                });
                if (fPLocalLanguage != null)
                {
                    packHeader = fPLocalLanguage.PackHeader;
                }
            }
            catch (Pritatro.Common.Communication.TetraUtility.CCustomException cex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(cex, cex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// ReadRadioLPHeader start
        /// </summary>
        public override void ReadRadioLPHeader(out List<PackHeader> packHeader)
        {
            try
            {
                List<PackHeader> tmpPackHeader = null;

                CreateReleaseID();
                base.RetryMethod(() =>
                {
                    this.ReadInfo(_releaseID, out tmpPackHeader);
                });
                //backup packages are located behind the overwrite by default.
                for (int i = tmpPackHeader.Count - 1; i >= 0; i--)
                {
                    // Every returned header is marked selected, so the list starts with every pack
                    // currently in the radio selected.
                    tmpPackHeader[i].select = true;
                }
                packHeader = tmpPackHeader;
            }
            catch (Pritatro.Common.Communication.TetraUtility.CCustomException cex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(cex, cex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// ReadRadioLLP start
        /// </summary>
        public override byte[] ReadRadioLLP()
        {
            try
            {
                IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK);

                FPLocalLanguage fPLocalLanguage = null;
                CreateReleaseID();
                base.RetryMethod(() =>
                {
                    this.ReadLLP(out fPLocalLanguage, _releaseID);
                    IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK_FIRST_POP);
                });
                // Returns the raw bytes of the first local-language pack, or null when the radio
                // has none.
                return fPLocalLanguage == null ? null : fPLocalLanguage.Data;
            }
            catch (Pritatro.Common.Communication.TetraUtility.CCustomException cex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(cex, cex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// WriteRadioLP start
        /// </summary>
        public override void WriteRadioLP(List<PackHeader> packs, string swPath, FDTParams fdtParams, int startPosition, int endPosition, bool bResetProgress = true)
        {
            try
            {
                if (bResetProgress)
                {
                    this.ResetProgress();
                }

                // A scope is set only when a bound is non-zero, so passing 0 and 0 keeps the scope
                // of the surrounding operation.
                if ((startPosition != 0) || (endPosition != 0))
                {
                    SetCurrentScope(startPosition, endPosition);
                }

                CreateReleaseID();
                // WriteLP is retried as a whole, so each attempt re-reads the packs and erases the
                // flash-pack area again.
                base.RetryMethod(() =>
                {
                    this.WriteLP(_releaseID, packs, swPath, fdtParams);
                });
                return;
            }
            catch (Pritatro.Common.Communication.TetraUtility.CCustomException cex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(cex, cex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }

        /// <summary>
        /// WriteRadioLLP start
        /// </summary>
        public override void WriteRadioLLP(byte[] llp)
        {
            try
            {
                CreateReleaseID();
                // WriteLLP is retried as a whole, re-reading the current local-language pack on
                // each attempt.
                base.RetryMethod(() =>
                {
                    this.WriteLLP(_releaseID, llp);
                });
                return;
            }
            catch (Pritatro.Common.Communication.TetraUtility.CCustomException cex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(cex, cex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException("RD0001", "Generic exception", ex);
            }
        }
        #endregion

        /// <summary>
        /// Get model number
        /// </summary>
        /// <exception cref="CCustomException">
        /// This property does not throw exception.
        /// </exception> 
        /// <remarks>
        /// 
        /// Get data from Call <see cref="ReadCPData"/>, size 17
        /// result is as ascll.
        /// </remarks>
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
                            // Reads 17 bytes, up to the first zero byte. An empty result, from a
                            // failure or a leading zero, is read again on the next access.
                            byte[] data = this.ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_MODEL_NUM_OFFSET, 17);
                            int i = 0;
                            StringBuilder sb = new StringBuilder();
                            for (; i < data.Length && data[i] != 0; ++i)
                            {
                                sb.Append((char)data[i]);
                            }

                            _devInfo.ModelNumber = sb.ToString();
                        }
                    }
                    catch (CCustomException customException)
                    {
                        if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                        {
                            TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                        }
                        _devInfo.ModelNumber = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", ex);
                        _devInfo.ModelNumber = string.Empty;
                    }

                    return _devInfo.ModelNumber;
                }
            }
        }

        /// <summary>
        /// Test fdt command
        /// </summary>
        /// <param name="fdtInfo">fdt info</param>
        /// <param name="strResult">str result</param>
        protected override void TestFdtCmd(TestFDTCmdInfo fdtInfo, out string strResult)
        {
            // The default text is returned for commands not handled below. WRITE and WRITE_READY
            // share WriteFdtData, which picks the unit state from the command.
            strResult = "Command not executed";
            switch (fdtInfo._fdtCmd)
            {
                case FDT_CMD.FDT_CMD_INITIALIZE:
                    this.InitializeFdtData(fdtInfo, out strResult);
                    break;
                case FDT_CMD.FDT_CMD_READ:
                    this.ReadFdtData(fdtInfo, out strResult);
                    break;
                case FDT_CMD.FDT_CMD_WRITE:
                case FDT_CMD.FDT_CMD_WRITE_READY:
                    this.WriteFdtData(fdtInfo, out strResult);
                    break;
                default:
                    break;
            }
        }

        #region CP操作
        private byte[] GetCpBlock(List<KeyValuePair<ushort, byte[]>> fdiBlockList, string blockID)
        {
            byte[] block = null;

            // Only two-character IDs can be turned into a 16-bit block key.
            if (blockID.Length != 2)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, CommRC.INVALID_PARAMETER.ToString() + " in GetCpBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString());
            }

            // The first character forms the low byte and the second the high byte: "AB" gives 0x41
            // | (0x42 << 8) = 0x4241.
            ushort key = (ushort)((Convert.ToUInt16(blockID[0])) | (Convert.ToUInt16(blockID[1]) << 8));
            // The first block with a matching key wins. A missing block is an INVALID_PARAMETER
            // error naming the ID.
            foreach (KeyValuePair<ushort, byte[]> element in fdiBlockList)
            {
                if (element.Key == key)
                {
                    block = element.Value;
                    break;
                }
            }
            if (block == null)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, string.Format("blockID={0}", blockID) + " in GetCpBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), string.Format("blockID={0}", blockID));
            }
            return block;
        }

        private void GetCPAddressSize(out uint address, out uint size, out FDIVersion fdiVersion)
        {
            // Reading CodeplugVersion and ModelNumber here may start device reads. If either is
            // empty the CP area cannot be located, and the error is reported as FDT_CORRUPTED.
            if (string.IsNullOrEmpty(this.CodeplugVersion) || string.IsNullOrEmpty(this.ModelNumber))
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "can't detect cp area in GetCPAddressSize");
                throw new CCustomException(CommRC.FDT_CORRUPTED.ToString(), "can't detect cp area in GetCPAddressSize");
            }
            string cpVer = this.CodeplugVersion;
            string modelNumber = CommonModelNumber;
            // The FDI version is looked up by CP version and common model number. Address and size
            // come from the first CP section entry of the radio's memory map.
            fdiVersion = TetraUtil.GetFDIVersionMapRecordByCPVer(cpVer, modelNumber).FDIVersion;
            List<MemMapUnit> cpSectionList = MemoryMap.MapDefinition[TetraCommConstants.MEM_MAP_CP_SECTION];
            address = cpSectionList[0].Address;
            size = cpSectionList[0].Size;
        }

        private string GetCPVerFromFDIBlock(List<KeyValuePair<ushort, byte[]>> fdiBlockList)
        {
            byte[] rootBlockData = this.GetCpBlock(fdiBlockList, TetraCommConstants.FDI_ROOT_BLOCK_ID);
            // The root block must reach past the two-byte default-version field before either
            // version is read.
            if (rootBlockData.Length < TetraCommConstants.FDI_CP_DEFAULT_VER_OFFSET + 2)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, CommRC.INVALID_PARAMETER.ToString() + " in GetCPVerFromFDIBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString());
            }

            ByteOrder byteOrder = GetByteOrder();
            // BitConverter reads in host order, and for a big-endian radio the bytes are swapped
            // back. On a little-endian host, stored bytes 01 05 first read as 0x0501 and become
            // 0x0105 after the swap.
            ushort v1 = BitConverter.ToUInt16(rootBlockData, TetraCommConstants.FDI_CP_STRUCT_VER_OFFSET);
            ushort v2 = BitConverter.ToUInt16(rootBlockData, TetraCommConstants.FDI_CP_DEFAULT_VER_OFFSET);

            if (byteOrder == ByteOrder.BIG_ENDIAN)
            {
                byte[] v1Bytes = BitConverter.GetBytes(v1);
                byte[] v2Bytes = BitConverter.GetBytes(v2);
                System.Array.Reverse(v1Bytes);
                System.Array.Reverse(v2Bytes);
                v1 = BitConverter.ToUInt16(v1Bytes, 0);
                v2 = BitConverter.ToUInt16(v2Bytes, 0);
            }

            // The version string is built from the structure version and default version together.
            return new CPVersion(v1, v2).ToString();
        }

        private string GetModelNumberFromFDIBlock(List<KeyValuePair<ushort, byte[]>> fdiBlockList)
        {
            StringBuilder modelNumber = new StringBuilder();
            if (fdiBlockList == null)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, CommRC.INVALID_PARAMETER.ToString() + " in GetModelNumberFromFDIBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "fdiBlockList is nll");
            }
            byte[] rootBlockData = this.GetCpBlock(fdiBlockList, TetraCommConstants.FDI_ROOT_BLOCK_ID);
            if (rootBlockData.Length < TetraCommConstants.FDI_CP_MODEL_NUM_OFFSET + 1)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, CommRC.INVALID_PARAMETER.ToString() + " in GetModelNumberFromFDIBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), string.Format("rootBlock.Lenght={0}", rootBlockData.Length));
            }
            // Characters are taken from the model-number offset up to the next zero byte, one byte
            // per char. An empty model number is rejected.
            int i = TetraCommConstants.FDI_CP_MODEL_NUM_OFFSET;//Get Model Number.
            while (rootBlockData[i] != 0)
            {
                modelNumber.Append((char)rootBlockData[i]);
                i++;
            }
            if (modelNumber.Length <= 0)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, CommRC.INVALID_PARAMETER.ToString() + " in if (modelNum.Length <= 0) of GetModelNumberFromFDIBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString());
            }
            return modelNumber.ToString();
        }

        private ushort GetHomeMCCFromFDIBlock(List<KeyValuePair<ushort, byte[]>> fdiBlockList)
        {
            if (fdiBlockList == null)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "fdiBlockList is null in GetHomeMCCFromFDIBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "fdiBlockList is nll");
            }
            byte[] rootBlockData = this.GetCpBlock(fdiBlockList, TetraCommConstants.FDI_ROOT_BLOCK_ID);
            if (rootBlockData.Length < TetraCommConstants.FDI_CP_HOME_MCC_OFFSET + 1)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, string.Format("rootBlock.Lenght={0}", rootBlockData.Length) + " in GetHomeMCCFromFDIBlock");
                throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), string.Format("rootBlock.Lenght={0}", rootBlockData.Length));
            }
            int v1 = TetraCommConstants.FDI_CP_HOME_MCC_OFFSET;//HomeMCC.
            ushort homeMCC = 0;
            // The two bytes are combined explicitly, so the result does not depend on host byte
            // order. Bytes 0x00 0xF0 give 0x00F0 = 240 for a big-endian radio and 0xF000 for a
            // little-endian one.
            if (this.GetByteOrder() == ByteOrder.BIG_ENDIAN)
            {
                homeMCC = (ushort)(rootBlockData[v1 + 1] | rootBlockData[v1] << 8);
            }
            else
            {
                homeMCC = (ushort)(rootBlockData[v1] | rootBlockData[v1 + 1] << 8);
            }
            // The stored value goes through MCCConverter.DecrypteHomeMcc before it is returned, so
            // callers get the decrypted form; GetDirectHomeMcc returns the raw one.
            return (ushort)MCCConverter.DecrypteHomeMcc(Convert.ToUInt32(homeMCC));
        }
        #endregion

        #region FDT Operation
        /// <summary>
        /// Get fdt unit data
        /// </summary>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        /// Call ReadUnit of fdtBase to get perticular type data from fdtUnit with the FDTType.
        /// if the reta==failed,Error
        /// </remarks>
        private void GetFDTUnitData(FDTType eRecordType, FDTUnit fdtUnit)
        {
            try
            {
                // The caller owns fdtUnit and receives the read values in it, which lets
                // PartionHealthState reuse one object for several reads.
                if (fdtUnit == null)
                {
                    throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "fdtUnit is null");
                }

                CommRC ret = CommRC.OK;
                // A new FDTBase is initialized on every call, so each read reflects the device at
                // that moment. Initialization failure maps to COMM_BUFFER_TOO_SHORT, and a read
                // failure uses the returned CommRC as the error code.
                FDTBase fdtBase = new FDTBase(); // base on default

                if (fdtBase.Init(this, false))
                {
                    ret = fdtBase.ReadUnit(eRecordType, fdtUnit);
                    if (ret != CommRC.OK)
                    {
                        throw new CCustomException(ret.ToString(), "Read FDT Unit failed");
                    }
                }
                else
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Init FDTBase failed");
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Communication Error", customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Set fdt unit data
        /// </summary>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        /// Call WriteUnit of fdtBase to write fdtunit
        /// if the reta==failed,Error
        /// </remarks>
        private void SetFDTUnitData(FDTUnit fdtUnit)
        {
            try
            {
                if (fdtUnit == null)
                {
                    throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "fdtUnit is null");
                }

                CommRC ret = CommRC.OK;
                FDTBase fdtBase = new FDTBase(); // base on default

                if (fdtBase.Init(this, false))
                {
                    ret = fdtBase.WriteUnit(fdtUnit);
                    // The pause follows every write attempt, successful or not, before the result
                    // is checked.
                    Thread.Sleep(100);     //for pdv2.0 r3
                    if (ret != CommRC.OK)
                    {
                        throw new CCustomException(ret.ToString(), "Write FDT Unit failed");
                    }
                }
                else
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Init FDTBase failed");
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Communication Error", customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Get radio fdt table state 
        /// </summary>
        /// <param name="State">fdt state</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation  is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        ///  Get fdt base and call getstate to get the FDTTableState State,
        /// </remarks>
        private void GetRadioFDTTableState(ref FDTTableState State)
        {
            try
            {
                // State is set to FDTTABLE_UNSUPPORT first, so it has a defined value if Init or
                // GetState fails. This FDTBase is initialized with true, unlike the other FDT
                // helpers here.
                State = FDTTableState.FDTTABLE_UNSUPPORT;
                CommRC ret = CommRC.OK;
                FDTBase fdtBase = new FDTBase(); // base on actual

                if (fdtBase.Init(this, true))
                {
                    ret = fdtBase.GetState(ref State);
                    if (ret != CommRC.OK)
                    {
                        throw new CCustomException(ret.ToString(), "Get FDT State failed");
                    }
                }
                else
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Init FDTBase failed");
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Communication Error", customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Erase the FDT area of the radio
        /// </summary>
        /// <param name="version">CP version</param>
        /// <param name="modeltype">model type</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation  is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        ///  Get fdt base, get start address and size of the FDT area and erase it
        /// </remarks>
        private void EraseFDTArea(string version, ushort modeltype)
        {
            try
            {
                FDTBase fdtTable = new FDTBase();
                if (fdtTable.Init(this, false))
                {
                    // The address lookup and the erase are retried together. A zero start address
                    // or size throws inside the retry, so it is retried before it is reported.
                    RetryMethod(() =>
                    {
                        uint startAddress = 0;
                        uint size = 0;
                        // Start address and size of the FDT area come from the layout for this
                        // model type and CP version, so callers pass the version whose layout is
                        // to be erased.
                        startAddress = fdtTable.GetStartAddress(FDTType.Radio_FDT, modeltype, version);
                        size = fdtTable.GetSize(FDTType.Radio_FDT, modeltype, version);

                        if (startAddress == 0 || size == 0)
                        {
                            throw new CCustomException(CommRC.INVALID_PARAMETER.ToString(), "FDT start address or size is zero.");
                        }

                        // Erases size bytes from the start address, which is passed as a decimal
                        // string.
                        DoEraseFlash(startAddress.ToString(), size, ProgressStatus.STATUS_ERASE_SWFILE);
                    });
                }
                else
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Init FDTBase failed");
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Communication Error", customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        ///  Migrate Fdt
        /// </summary>
        /// <param name="srcModelType">source model type</param>
        /// <param name="dstModelType">destination model type</param>
        /// <param name="srcCPVer">source CP version</param>
        /// <param name="dstCPVer">Destination CP version</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception throwed by fdt operation is wrapped directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        /// if neither of them is supported
        ///     return
        /// if only the source is supported
        ///     erase the source fdt area and return
        /// Get fdtBase
        /// Construct fdtUnit
        /// if source CP does not support,but destination does
        ///     erase the destination fdt area
        ///     construct the fdtUnit with model of destination
        ///     And write the fdtunit-FDTState.FDT_READY into fdt unit
        ///     If the return value of write unit is fail
        ///         error
        ///     return
        /// if both of them are supported
        ///     GetFDTState,
        ///      if fdtTable is corrupted, erase it and write a new FDT unit for the source
        /// Call GetStartAddress of fdtBase for the application unit
        /// if(appOffset !=0)
        ///     <see cref="EndUpdateFDT"/>
        /// </remarks>
        private void MigrateFDT(ushort srcModelType, ushort dstModelType, string srcCPVer, string dstCPVer)
        {
            // Cleared first, so the health cache is recomputed after migration, even after the
            // early returns.
            this.PartionHealthState = -1; // reset FdtEntriesArr
            // Any zero model type or empty CP version skips migration entirely.
            if (srcModelType == 0 || dstModelType == 0 || string.IsNullOrEmpty(srcCPVer) || string.IsNullOrEmpty(dstCPVer))
            {
                return;
            }

            try
            {
                bool srcCPSupportFDT = FDTBase.IsFDTSupportedbyCPRange(srcModelType, srcCPVer);
                bool dstCPSupportFDT = FDTBase.IsFDTSupportedbyCPRange(dstModelType, dstCPVer);
                // Neither CP uses an FDT, so there is nothing to migrate.
                if (!srcCPSupportFDT && !dstCPSupportFDT)
                {
                    return;
                }

                // Only the source CP uses an FDT: its area is erased and left erased, since the
                // destination layout has none.
                if (srcCPSupportFDT && !dstCPSupportFDT)
                {
                    this.EraseFDTArea(srcCPVer, srcModelType);
                    return;
                }

                FDTBase fdtTable = new FDTBase();
                if (!fdtTable.Init(this, false))
                {
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Migrate FDT - Init FDT base failed");
                }

                FDTUnit fdtUnit = new FDTUnit();
                CommRC ret = CommRC.OK;

                // Only the destination CP uses an FDT: its area is erased and a fresh Radio_FDT
                // header unit is written as ready, version "0001", for the destination model and
                // CP. No App unit handling follows in this case.
                if (!srcCPSupportFDT && dstCPSupportFDT)
                {
                    this.EraseFDTArea(dstCPVer, dstModelType);

                    fdtUnit.ModelType = dstModelType;
                    fdtUnit.CPVersion = dstCPVer;
                    fdtUnit.State = FDTState.FDT_READY;
                    fdtUnit.FdtType = FDTType.Radio_FDT;
                    fdtUnit.Version = "0001";

                    ret = fdtTable.WriteUnit(fdtUnit);
                    if (ret != CommRC.OK)
                    {
                        throw new CCustomException(ret.ToString(), "Migrate FDT - Write FDT unit failed");
                    }
                    return;
                }

                FDTTableState srcCpState = FDTTableState.FDTTABLE_CORRUPTED;
                // Both CPs use an FDT: the table is kept unless the radio reports it corrupted. A
                // corrupted table is rebuilt for the source model and CP, not the destination.
                if (srcCPSupportFDT && dstCPSupportFDT)
                {
                    this.GetRadioFDTTableState(ref srcCpState);
                    if (srcCpState == FDTTableState.FDTTABLE_CORRUPTED)
                    {
                        this.EraseFDTArea(srcCPVer, srcModelType);

                        fdtUnit.ModelType = srcModelType;
                        fdtUnit.CPVersion = srcCPVer;
                        fdtUnit.State = FDTState.FDT_READY;
                        fdtUnit.FdtType = FDTType.Radio_FDT;
                        fdtUnit.Version = "0001";

                        ret = fdtTable.WriteUnit(fdtUnit);
                        if (ret != CommRC.OK)
                        {
                            throw new CCustomException(ret.ToString(), "Migrate FDT - Write FDT unit failed");
                        }
                    }
                }

                // When the destination layout has an App unit, EndUpdateFDT marks it ready; a zero
                // start address means the layout has none. A migration between two FDT-capable
                // CPs, such as the one in UpdateDevice, ends here.
                if (dstCPSupportFDT)
                {
                    uint appOffset = fdtTable.GetStartAddress(FDTType.App, dstModelType, dstCPVer);
                    if (appOffset != 0)
                    {
                        this.EndUpdateFDT(FDTType.App, dstCPVer, dstModelType, string.Empty);
                    }
                }
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        #region Test function
        /// <summary>
        /// Test write CP FDT table
        /// </summary>
        /// <param name="fdtInfo">fdt info</param>
        /// <param name="strResult">str result</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception created  is throwed directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// </exception>
        /// <remarks>
        /// 
        ///  if radio model type and requested model type are both 0
        ///     return failed
        ///  if codeplugversion and forced cp version are both empty
        ///     return failed
        ///  Get fdtBase, init
        ///  construct the fdtUnit with model and version
        ///  erase the FDT area
        ///  set fdtUnit state into FDT_READY
        ///  if WriteUnitForTestFdt fails
        ///      failed
        ///  return succeed
        /// </remarks>
        private void InitializeFdtData(TestFDTCmdInfo fdtInfo, out string strResult)
        {
            strResult = string.Format("Command: Initialize FDT, Result: ");
            CommRC ret = CommRC.OK;
            // Model type and CP version come from the radio unless the request overrides them. If
            // neither source has a value, the failure is reported in strResult and the method
            // returns without throwing or writing.
            if ((ModelType == 0) && (fdtInfo._modelType == 0))
            {
                strResult += "Could not know the model type, initialize FDT failed";
                return;
            }
            if ((string.IsNullOrEmpty(CodeplugVersion)) && (string.IsNullOrEmpty(fdtInfo._forceCpVer)))
            {
                strResult += "Could not know the CP version, initialize FDT failed";
                return;
            }

            try
            {
                FDTBase fdtTable = new FDTBase();
                if (!fdtTable.Init(this, false))
                {
                    strResult += "Initialize fdtBase failed";
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "BeginUpdateFDT - Init FDT base failed");
                }

                FDTUnit fdtUnit = new FDTUnit();
                if (fdtInfo._modelType == 0)
                {
                    fdtUnit.ModelType = ModelType;
                }
                else
                {
                    fdtUnit.ModelType = fdtInfo._modelType;
                }
                if (string.IsNullOrEmpty(fdtInfo._forceCpVer))
                {
                    fdtUnit.CPVersion = CodeplugVersion;
                }
                else
                {
                    fdtUnit.CPVersion = fdtInfo._forceCpVer;
                }
                // The FDT area is erased using the request's CP version. Then a single Radio_FDT
                // unit with the requested unit version is written through WriteUnitForTestFdt.
                this.EraseFDTArea(fdtInfo._forceCpVer, fdtUnit.ModelType);

                fdtUnit.State = FDTState.FDT_READY;
                fdtUnit.FdtType = FDTType.Radio_FDT;
                fdtUnit.Version = fdtInfo._unitVersion;
                ret = fdtTable.WriteUnitForTestFdt(fdtUnit);
                if (ret != CommRC.OK)
                {
                    strResult += "Write FDT data failed";
                    throw new CCustomException(ret.ToString(), "Begin Update FDT - Write FDT unit failed");
                }

                // On success the whole result string is replaced with "Success". Failures append
                // to the prefix and then throw.
                strResult = "Success";
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Test read CP FDT table
        /// </summary>
        /// <param name="fdtInfo">fdt info</param>
        /// <param name="strResult">str result</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception created when failure caused by transport  is throwed directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// All message is used for strResult.
        /// </exception>
        /// <remarks>
        /// 
        /// Get fdtBase
        /// Initiliaze base failed
        /// construct fdtUnit
        /// Call  ReadUnit of fdtBase======result
        /// Failed
        /// read
        /// return success
        /// </remarks>
        private void ReadFdtData(TestFDTCmdInfo fdtInfo, out string strResult)
        {
            strResult = string.Format("Command: Read, FDT Unit: {0}, Result: ", fdtInfo._fdtType);
            CommRC ret = CommRC.OK;
            try
            {
                FDTBase fdtTable = new FDTBase();
                if (!fdtTable.Init(this, false))
                {
                    strResult += "Failed to initialize FDTBase";
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Read fdt - Init FDT base failed");
                }

                FDTUnit fdtUnit = new FDTUnit();
                // Any read failure is rethrown with READ_ERROR; the original CommRC appears only
                // in strResult.
                ret = fdtTable.ReadUnit(fdtInfo._fdtType, fdtUnit);
                if (ret != CommRC.OK)
                {
                    strResult += String.Format("Failed to read unit, error code = {0}", ret);
                    throw new CCustomException(CommRC.READ_ERROR.ToString(), "Read fdt - Can not read FDT");
                }

                // Only the unit's state and version are reported.
                strResult += String.Format("FDT State = {0}, Unit version = {1}", fdtUnit.State, fdtUnit.Version);
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Test Write CP FDT table
        /// </summary>
        /// <param name="fdtInfo">fdt info</param>
        /// <param name="strResult">str result</param>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception created when failure caused by transport  is throwed directly.
        /// If the error is not caused by FDI,remap the code and message of CCustomException.
        /// All message is used for strResult.
        /// </exception>
        /// <remarks>
        /// 
        ///  Construct fdtState with writeReady or others.
        ///  Get fdtBase, init
        ///  if modeltype or cpver is unknown.
        ///     output failed message.
        ///  construct fdt unit
        ///  set fdtstate type and version,model and cp
        ///  call WriteUnitForTestFdt of fdtTable===result
        ///  if result!=0
        ///     failed
        ///  output success
        /// </remarks>
        private void WriteFdtData(TestFDTCmdInfo fdtInfo, out string strResult)
        {
            FDTState fdtState;
            // WRITE_READY writes the unit as FDT_READY. Plain WRITE writes FDT_UPDATED, which
            // PartionHealthState reports as unhealthy for CP, SW and LLP units.
            if (fdtInfo._fdtCmd == FDT_CMD.FDT_CMD_WRITE_READY) { fdtState = FDTState.FDT_READY; }
            else { fdtState = FDTState.FDT_UPDATED; }

            strResult = string.Format("Command: Write, FDT State: {0}, FDT Unit: {1}, Result: ", fdtState, fdtInfo._fdtType);
            CommRC ret = CommRC.OK;
            try
            {
                FDTBase fdtTable = new FDTBase();
                if (!fdtTable.Init(this, false))
                {
                    strResult += "Failed to initialize FDTBase";
                    throw new CCustomException(CommRC.COMM_BUFFER_TOO_SHORT.ToString(), "Read fdt - Init FDT base failed");
                }

                FDTUnit fdtUnit = new FDTUnit();
                // A missing model type or CP version ends the command with a message and no write,
                // after FDTBase has already been initialized.
                if (ModelType == 0 && fdtInfo._modelType == 0)
                {
                    strResult += "Could not know the model type, Can not write FDT unit";
                    return;
                }
                if (string.IsNullOrEmpty(CodeplugVersion) && string.IsNullOrEmpty(fdtInfo._forceCpVer))
                {
                    strResult += "Could not know the CP version, Can not write FDT unit";
                    return;
                }

                if (fdtInfo._modelType == 0)
                {
                    fdtUnit.ModelType = ModelType;
                }
                else
                {
                    fdtUnit.ModelType = fdtInfo._modelType;
                }
                if (string.IsNullOrEmpty(fdtInfo._forceCpVer))
                {
                    fdtUnit.CPVersion = CodeplugVersion;
                }
                else
                {
                    fdtUnit.CPVersion = fdtInfo._forceCpVer;
                }

                fdtUnit.FdtType = fdtInfo._fdtType;
                fdtUnit.Version = fdtInfo._unitVersion;
                fdtUnit.State = fdtState;
                // The unit type, version and state all come from the request. A write failure
                // throws with READ_ERROR as the code and puts the CommRC in strResult.
                ret = fdtTable.WriteUnitForTestFdt(fdtUnit);
                if (ret != CommRC.OK)
                {
                    string errorString = String.Format("Failed to write unit, error code = {0}", ret);
                    strResult += errorString;
                    throw new CCustomException(CommRC.READ_ERROR.ToString(), "write fdt - Can not write FDT");
                }
                strResult += "Success";
            }
            catch (CCustomException customException)
            {
                TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException.ErrorID, customException);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.COMM_ERROR.ToString(), "Generic exception", ex);
            }
        }
        #endregion
        #endregion

        private ushort GetModelType()
        {
            try
            {
                // With a healthy codeplug the model type comes from configuration by model number
                // and home MCC; otherwise it comes from the CP FDT unit.
                if ((this.PartionHealthState & (int)FdtHealthState.INCORRECT_CODEPLUG) == 0)
                {
                    // An encrypted home MCC returns 0 without any configuration lookup.
                    if (MCCConverter.IsHomeMccEncrypted(HomeMCC))
                    {
                        return 0;
                    }
                    // An unknown model throws, and the catch below turns that into 0 after
                    // logging.
                    TetraRadioModelInfo modeInfo = CommConfigManager.Instance.GetModel(ModelNumber, MCCConverter.ToString(HomeMCC));
                    if (modeInfo == null)
                    {
                        throw new CCustomException(CommRC.COMM_ERROR.ToString(), "model interface is null!");
                    }
                    return (ushort)modeInfo.ModelType;
                }
                else // read value from FDT unit if CP is not supported
                {
                    FDTUnit fdtUnit = new FDTUnit();
                    this.GetFDTUnitData(FDTType.Radio_CP, fdtUnit);
                    return fdtUnit.ModelType;
                }
            }
            catch (CCustomException customException)
            {
                // Every failure yields 0; only OPERATION_NOT_RECOGNIZED failures go unlogged.
                if (customException.ErrorCode != CommRC.OPERATION_NOT_RECOGNIZED.ToString())
                {
                    TransportLogger.Error(customException, RadioProfile.Path, customException.ErrorID);
                    CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(customException, customException.ErrorID);
                }
                return 0;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                return 0;
            }
        }

        #region FDI Operation
        // ref Patition Info, patitioninfo decide the headers and headers with data position.

        /// <summary>
        /// Read Header
        /// </summary>
        /// <param name="addr">Address of the image</param>
        /// <param name="header">Header</param>
        /// <returns><c>true</c> if the header is not null.<c>False</c> Otherwise.</returns>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception created when failure caused by <see cref="DoReadImage"/>  is throwed directly.
        /// </exception>
        /// <remarks>
        /// 
        /// Call <see cref="ReadImage"/>,size =16
        /// read the image into header
        /// </remarks> 
        protected bool ReadHeader(uint addr, fp_header_t header)
        {
            // Reads a 16-byte header at addr and parses it from the first compacted unit. It
            // returns true or throws, never false.
            MemoryImage headerImage = ReadImage(addr.ToString(), 16u, false);
            headerImage.CompactUnits();
            header.GetHeaderfromRawData(headerImage[0].Data);
            return true;
        }

        /// <summary>
        /// Read Pack
        /// </summary>
        /// <param name="addr">Address of the image</param>
        /// <param name="size">Size to read</param>
        /// <param name="buffer">Buffer of image</param>
        /// <returns></returns>
        /// <exception cref="CCustomException">
        /// Thrown when a Communication error condition occurs. Exception created when failure caused by <see cref="DoReadImage"/>  is throwed directly.
        /// </exception>
        /// <remarks>
        /// 
        /// Call <see cref="ReadImage"/>, addr,size
        /// result in buffer
        /// </remarks> 
        protected bool ReadPack(uint addr, uint size, out byte[] buffer)
        {
            buffer = null;
            // Reads size bytes at addr and returns the data of the first compacted unit; for a
            // contiguous read that is the whole range.
            MemoryImage image = ReadImage(addr.ToString(), size, false);
            image.CompactUnits();
            buffer = image[0].Data;
            return true;
        }

        /// <summary>
        /// Create pack
        /// </summary>
        /// <param name="header">Header</param>
        /// <param name="data">Raw data of the Header</param>
        /// <returns></returns>
        /// <remarks>
        /// Construct FPBase by header, using language ,font,localpacket ,or mandatorypacket
        /// </remarks> 
        protected FPBase CreatePack(fp_header_t header, byte[] data)
        {
            // Missing data, or a header with a zero pack size, yields null.
            if ((data == null) || (data.Length == 0) || (header.pack_size == 0))
            {
                return null;
            }

            FPBase fPBase = null;
            // Language, font and local-language types each get their own class; the result and
            // status pack types share FPMandatoryPack. Unknown types yield null.
            switch (header.pack_type)
            {
                case (ushort)fp_pack_type_t.PACK_LANG:
                    fPBase = new FPLanguagePack(data, header.pack_size, ByteOrder);
                    break;
                case (ushort)fp_pack_type_t.PACK_FONT:
                    fPBase = new FPFontPack(data, header.pack_size, ByteOrder);
                    break;
                case (ushort)fp_pack_type_t.PACK_LOCAL_LANG:
                    fPBase = new FPLocalLanguage(data, header.pack_size, ByteOrder);
                    break;
                case (ushort)fp_pack_type_t.PACK_RES_READ_VERIFY:
                case (ushort)fp_pack_type_t.PACK_RES_READ:
                case (ushort)fp_pack_type_t.PACK_RES_WRITE:
                case (ushort)fp_pack_type_t.PACK_RES_STATE:
                case (ushort)fp_pack_type_t.PACK_RES_ERROR_INFO:
                case (ushort)fp_pack_type_t.PACK_RES_ID:
                    fPBase = new FPMandatoryPack(data, header.pack_size, ByteOrder);
                    break;

            }

            // A pack whose data does not initialize is discarded, so callers see only null or an
            // initialized pack.
            if ((fPBase != null) && (!fPBase.InitData()))
            {
                fPBase = null;
            }

            return fPBase;
        }

        protected FPBase CreatePack(MemoryImage fpImage, ReleaseID resID)
        {
            if ((fpImage == null) || (fpImage.Size == 0))
            {
                return null;
            }

            // The header is parsed from the start of the first compacted unit and checked against
            // the release ID. Only a header that passes produces a pack built from the same bytes.
            fpImage.CompactUnits();
            fp_header_t header = new fp_header_t();
            header.GetHeaderfromRawData(fpImage[0].Data);

            if (CommonFPHelper.AnalizeHeader(header, resID, ByteOrder))
            {
                return CreatePack(header, fpImage[0].Data);
            }

            return null;
        }

        /// <summary>
        /// Read analize info
        /// </summary>
        /// <param name="addr">Address of the image</param>
        /// <param name="resID">Release ID contain the information related to flash packs</param>
        /// <returns>Return the header of packs</returns>
        protected PackHeader ReadAnalizeInfo(ref uint addr, ReleaseID resID)
        {
            // Steps one link in the flash-pack chain and returns that pack's header info. addr is
            // both input and output: on success it advances by pack_size, and on any failure it
            // becomes 0, which ends callers' while (addr > 0) loops.
            PackHeader packInfo = null;
            FlashAttribute flashArea;
            // Without flash attributes, or with addr outside [startAddr, lastAddr), the walk ends.
            // For example, with startAddr 0x100000, an address of 0xFFFFF or of lastAddr itself
            // returns null and sets addr to 0.
            if (!GetFlashAttributes(out flashArea))
            {
                addr = 0;
                return packInfo;
            }

            // address is not in valid range, skip the loop
            if ((addr < flashArea.startAddr) || (addr >= flashArea.lastAddr))
            {
                addr = 0;
                return packInfo;
            }

            bool bRes = true;
            fp_header_t header = new fp_header_t();
            byte[] data = null;
            if (bRes && !this.ReadHeader(addr, header))
                bRes = false;
            if (bRes && !CommonFPHelper.AnalizeHeader(header, resID, ByteOrder))
                bRes = false;
            if (bRes && (header.pack_size == 0))
                bRes = false;
            // Only the first 48 bytes are read. CreateInfo builds the header info from them
            // without reading the whole pack.
            if (bRes && !this.ReadPack(addr, 48u, out data))
                bRes = false;
            if (bRes)
            {
                packInfo = CommonFPHelper.CreateInfo(header, data, resID.ByteOrder);
            }

            if (bRes && (packInfo != null))
            {
                // For example, a pack at 0x100000 with pack_size 0x8000 moves addr to 0x108000.
                addr += header.pack_size;
            }
            else
            {
                addr = 0;
            }

            return packInfo;
        }

        /// <summary>
        /// Read analize pack
        /// </summary>
        /// <param name="addr">Address of packs</param>
        /// <param name="resID">Release ID contain the information related to flash packs</param>
        /// <returns>Return the data of pack</returns>
        protected FPBase ReadAnalizePack(ref uint addr, ReleaseID resID)
        {
            // Same walk step as ReadAnalizeInfo, but it reads the full pack_size bytes and builds
            // the pack object through CreatePack.
            FPBase packInfo = null;
            FlashAttribute flashArea;
            if (!GetFlashAttributes(out flashArea))
            {
                addr = 0;
                return packInfo;
            }

            // address is not in valid range, skip the loop
            if ((addr < flashArea.startAddr) || (addr >= flashArea.lastAddr))
            {
                addr = 0;
                return packInfo;
            }

            bool bRes = true;
            fp_header_t header = new fp_header_t();
            byte[] data = null;
            if (bRes && !this.ReadHeader(addr, header))
                bRes = false;
            if (bRes && !CommonFPHelper.AnalizeHeader(header, resID, ByteOrder))
                bRes = false;
            if (bRes && (header.pack_size == 0))
                bRes = false;
            if (bRes && !this.ReadPack(addr, header.pack_size, out data))
                bRes = false;
            if (bRes)
            {
                packInfo = CreatePack(header, data);
            }

            if (bRes && (packInfo != null))
            {
                addr += header.pack_size;
            }
            else
            {
                addr = 0;
            }

            return packInfo;
        }

        /// <summary>
        /// Read LLP
        /// </summary>
        /// <param name="llpPack">Output LLP</param>
        /// <param name="resID">Release ID contain the information related to flash packs</param>
        protected void ReadLLP(out FPLocalLanguage llpPack, ReleaseID resID)
        {
            llpPack = null;

            // A release ID without flash packs leaves llpPack null.
            if (resID.HasFP)
            {
                uint addr = resID.FPInfo.pFPStartAdd;
                uint backupAddr = 0;
                PackHeader packInfo = null;
                while (addr > 0)
                {
                    // read Pack
                    backupAddr = addr;
                    // ReadAnalizeInfo advances addr past the pack, so the header's own address is
                    // kept in backupAddr. The whole pack is re-read from there when its type is
                    // local language.
                    packInfo = ReadAnalizeInfo(ref addr, resID);
                    if ((packInfo != null) && (packInfo.type == fp_pack_type_t.PACK_LOCAL_LANG))
                    {
                        llpPack = ReadAnalizePack(ref backupAddr, resID) as FPLocalLanguage;
                        // Only the first local-language pack that parses is returned; one that
                        // fails to parse does not stop the walk.
                        if (llpPack != null)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read info
        /// </summary>
        /// <param name="resID">Release ID contain the information related to flash packs</param>
        /// <param name="packs">Output packs</param>
        protected void ReadInfo(ReleaseID resID, out List<PackHeader> packs)
        {

            // The list is created even when there are no flash packs, so callers get an empty
            // list, never null.
            packs = new List<PackHeader>();

            if (resID.HasFP)
            {
                uint addr = resID.FPInfo.pFPStartAdd;
                PackHeader packInfo = null;
                while (addr > 0)
                {
                    // read Pack
                    packInfo = ReadAnalizeInfo(ref addr, resID);
                    // A successful step leaves addr non-zero unless the addition wraps, so every
                    // header the walk reaches is added.
                    if ((addr != 0) && (packInfo != null))
                    {
                        packs.Add(packInfo);
                    }
                }
            }
        }

        protected void CheckPackExists(List<PackHeader> packs, List<FPBase> packsList)
        {
            // Returns without checking when packs is null or packsList is empty.
            if (packs == null || packsList.Count == 0)
            {
                return;
            }
            if (packsList == null || packsList.Count == 0)
            {
                throw new CCustomException("RD5056", "Invalid flash packs selected.");
            }

            // Every requested header must match, by image name, some pack from the source. One
            // missing name fails the whole request with RD5056.
            List<string> fpImageNameList = new List<string>();
            foreach (FPBase fpPack in packsList)
            {
                fpImageNameList.Add(fpPack.GetImageName());
            }

            for (int i = 0; i < packs.Count; i++)
            {
                if (!fpImageNameList.Exists(p => string.Equals(p, packs[i].imageName)))
                {
                    throw new CCustomException("RD5056", "Invalid flash packs selected.");
                }
            }
        }

        protected bool DoReadRadioLP(ReleaseID resID, out List<FPBase> radioPacks)
        {
            radioPacks = new List<FPBase>();
            bool bRes = true;

            // Walks from the flash-pack start address, building full pack objects. It always
            // returns true; read errors propagate as exceptions.
            uint addr = resID.FPInfo.pFPStartAdd;
            FPBase packInfo = null;
            while (addr > 0)
            {
                packInfo = ReadAnalizePack(ref addr, resID);
                if ((addr != 0) && (packInfo != null))
                {
                    radioPacks.Add(packInfo);
                }
            }
            return bRes;
        }

        protected void ScanPacks(Z19File swFile, ReleaseID resID, out List<FPBase> packs)
        {
            packs = new List<FPBase>();
            // work with z19 packs scan
            Dictionary<string, SRecord> flashpacks = swFile.FlashPacks(HwConfigString);
            // Packs come from the software file for the current hardware configuration string; a
            // file with none yields an empty list.
            if (flashpacks == null)
            {
                return;
            }

            foreach (KeyValuePair<string, SRecord> pack in flashpacks)
            {
                // create Pack
                FPBase tmpPack = this.CreatePack(pack.Value.Image, resID);
                // Every pack in the file must parse and match the release ID. One bad pack rejects
                // the whole file with RD0003.
                if (tmpPack == null)
                {
                    throw new CCustomException("RD0003", "Common error, bad software image");
                }
                packs.Add(tmpPack);
            }
        }

        protected void CreateFPImage2Write(uint startAddr, List<PackHeader> packs, List<FPBase> packsList, out MemoryImage image, ReleaseID resID)
        {
            image = new MemoryImage();
            FlashMemoryUnit flashUnit = null;
            FPBase fpPack = null;
            // Packs are laid out back to back from startAddr, or from the release ID's flash-pack
            // start when startAddr is 0.
            uint addr = (startAddr > 0) ? startAddr : resID.FPInfo.pFPStartAdd;
            for (int i = 0; i < packs.Count; i++)
            {
                // First pass: language, font and local-language packs, in the order of packs, each
                // found in packsList by image name. Headers with no matching pack are skipped and
                // take no space.
                if (packs[i].type == fp_pack_type_t.PACK_FONT || packs[i].type == fp_pack_type_t.PACK_LANG
                    || packs[i].type == fp_pack_type_t.PACK_LOCAL_LANG)
                {
                    flashUnit = null;
                    for (int j = 0; j < packsList.Count; j++)
                    {
                        fpPack = packsList[j];
                        if (fpPack != null && string.Equals(fpPack.GetImageName(), packs[i].imageName, StringComparison.InvariantCulture))
                        {
                            flashUnit = new FlashMemoryUnit();
                            flashUnit.ChargeUnit(addr.ToString(), fpPack.Data);
                            break;
                        }
                    }

                    if (flashUnit != null)
                    {
                        image.AddItem(flashUnit);
                        addr += fpPack.PackSize;
                    }
                }
            }
            // Second pass: every mandatory pack in packsList is appended after the selected packs,
            // whether or not it was requested. For example, with start 0x200000, a 0x1000-byte
            // local-language pack and a 0x4000-byte language pack, the first mandatory pack lands
            // at 0x205000.
            for (int i = 0; i < packsList.Count; i++)
            {
                fpPack = packsList[i];
                if (fpPack is FPMandatoryPack)
                {
                    flashUnit = new FlashMemoryUnit();
                    flashUnit.ChargeUnit(addr.ToString(), fpPack.Data);
                    image.AddItem(flashUnit);
                    addr += fpPack.PackSize;
                }
            }
            // The assembled image must fit in the flash-pack area from pFPStartAdd to pFPEndAdd;
            // otherwise the error is RD5051.
            if (image.Size > (resID.FPInfo.pFPEndAdd - resID.FPInfo.pFPStartAdd))
            {
                throw new CCustomException("RD5051", "FlashPack area exceeded.");
            }
            image.CompactUnits();
        }

        protected override byte[] GetReleaseIDImageData()
        {
            FlashAttribute flashArea;
            // Without flash attributes there is no range to check the release ID address against,
            // so null is returned.
            if (!GetFlashAttributes(out flashArea))
            {
                return null;
            }

            // Three pointer locations are tried in order: the one configured for this CP version
            // and common model number, then the two fixed ones. The first that leads to a valid
            // release ID wins.
            var NGCH_VNMAddresses = new[] {
                TetraUtil.GetReleaseIDPointer(CodeplugVersion, CommonModelNumber),
                RELESE_ID_POINTER_NGCH_NMM,
                RELESE_ID_POINTER_NGCH_VNM
            };

            byte[] buff = null;

            foreach (uint relativeAddress in NGCH_VNMAddresses)
            {
                try
                {
                    uint releaseIDAddr = 0;
                    // Each location holds the 4-byte address of the release ID. A read that is not
                    // exactly one 4-byte unit moves on to the next location.
                    MemoryImage img = ReadImage(relativeAddress.ToString(), 0x04, false);
                    img.CompactUnits();

                    if (img.Count != 1 || img[0].Data.Length != 4)
                    {
                        continue;
                    }
                    releaseIDAddr = System.BitConverter.ToUInt32(img[0].Data, 0);
                    // An unknown radio byte order ends the search at once and returns buff, which
                    // is still null at this point.
                    if (ByteOrder == ByteOrder.UNKNOWN)
                    {
                        return buff;
                    }
                    // The address is read in host order and byte-swapped for big-endian radios.
                    if (ByteOrder == ByteOrder.BIG_ENDIAN)  // reverse Big Endian to little Endian
                    {
                        ByteOrderOp.ReverseBytesRaw(ref releaseIDAddr);
                    }

                    uint releaseIDSize = 0;
                    // The release ID size depends on whether this model and CP version have flash
                    // packs.
                    if (TetraUtil.CheckFPExisting(CommonModelNumber, CodeplugVersion))
                    {
                        releaseIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITH_FP;
                    }
                    else
                    {
                        releaseIDSize = TetraCommConstants.RELEASE_ID_SIZE_WITHOUT_FP;
                    }

                    // The whole release ID must lie within the flash area. For example, with
                    // lastAddr 0x1000000 and a size of 0x40, addresses above 0xFFFFC0 fail, and
                    // the loop moves on to the next candidate.
                    if (flashArea.startAddr <= releaseIDAddr && releaseIDAddr <= flashArea.lastAddr - releaseIDSize)
                    {
                        MemoryImage image = ReadImage(releaseIDAddr.ToString(), releaseIDSize, false);
                        image.CompactUnits();
                        if (image.Count != 1 || image[0].Data.Length != releaseIDSize)
                        {
                            continue;
                        }
                        buff = image[0].Data;
                        break;
                    }
                }
                catch
                {
                    // An exception for one candidate is discarded and the next is tried; if all
                    // fail, null is returned.
                    continue;
                }
            }
            return buff;
        }

        protected override bool VerifyLanguagePacks(List<PackHeader> returnPacks, List<PackHeader> allPacks)
        {
            // Null lists fail verification without reading the radio.
            if (returnPacks == null || allPacks == null)
            {
                return false;
            }
            List<PackHeader> radioPacks = null;
            // Mandatory packs already in the radio are counted as well, because
            // CreateFPImage2Write appends them alongside the selected packs.
            this.ReadRadioLPHeader(out radioPacks);

            List<PackHeader> mustKeepPacks = new List<PackHeader>();

            foreach (PackHeader radioPack in radioPacks)
            {
                if (CommonFPHelper.IsMandatoryPack(radioPack))
                {
                    mustKeepPacks.Add(radioPack);
                }
            }

            bool bOk = true;

            List<PackHeader> packs = new List<PackHeader>();
            // Each selected header is replaced by the full info found in allPacks under the same
            // image name.
            foreach (PackHeader pack in returnPacks)
            {
                packs.Add(CommonFPHelper.FindInfo(pack.imageName, allPacks));
            }
            int i = 0;
            PackHeader info1 = null;
            PackHeader info2 = null;
            // At most 39 packs in total: for example, 30 selected and 10 mandatory packs make 40
            // and fail.
            if (packs.Count + mustKeepPacks.Count > 39)
            {
                bOk = false;
            }
            if (bOk)
            {
                uint languageNum = 0;
                // Every pair of selected packs is checked with IsConflict, and one conflict fails
                // the check. LANG packs are counted along the way.
                for (i = 0; i < packs.Count; i++)
                {
                    info1 = packs[i];
                    for (int j = i + 1; j < packs.Count; j++)
                    {
                        info2 = packs[j];
                        if (info1.IsConflict(info2))
                        {
                            bOk = false;
                            break;
                        }
                    }
                    if (info1.type == fp_pack_type_t.PACK_LANG)
                        languageNum++;
                }
                // For example, 19 LANG packs among 25 selected fail here even with no conflicts.
                if (bOk && languageNum > 18)  //exceed max language number which radio supported
                {
                    bOk = false;
                }
            }

            return bOk;
        }

        protected override bool VerifyLanguagePacks(List<PackHeader> returnPacks, List<PackHeader> allPacks,
            List<PackHeader> mandatoryPacks, uint fpSize)
        {
            // This overload hands the whole check to CommonFPHelper, with the mandatory packs and
            // flash-pack size supplied by the caller.
            return CommonFPHelper.VerifyLanguagePacks(returnPacks, allPacks, mandatoryPacks, fpSize);
        }

        protected bool DoWriteRadioLP(bool eraseAllPacks, ReleaseID resID, MemoryImage imgToWrite, FDTParams fdtParams, ProgressStatus status)
        {
            bool bRes = true;

            // The image must fit in the flash-pack area; otherwise FLASHPACK_AREA_EXCEEDED is
            // thrown before any FDT or flash change.
            if (imgToWrite.Size > resID.FPInfo.pFPEndAdd - resID.FPInfo.pFPStartAdd)
            {
                throw new CCustomException(CommRC.FLASHPACK_AREA_EXCEEDED.ToString(), "FlashPack area exceeded,Write llp error");
            }

            if (bRes)
            {
                // The language-pack FDT unit is marked with the radio's own CP version and model
                // type, unless fdtParams supplies target values.
                if (fdtParams == null)
                {
                    this.BeginUpdateFDT(FDTType.Radio_LLP, CodeplugVersion, ModelType, string.Empty, true);
                }
                else
                {
                    this.BeginUpdateFDT(FDTType.Radio_LLP, fdtParams.cpVersion, fdtParams.modelType, string.Empty, true);
                }

                // With eraseAllPacks the whole flash-pack area is erased first. Without it, only
                // the image is written, onto flash that this method has not erased.
                if (eraseAllPacks)
                {
                    EraseFromTo(resID.FPInfo.pFPStartAdd.ToString(), resID.FPInfo.pFPEndAdd.ToString());
                }
                // An image with no units skips the write; combined with eraseAllPacks, that leaves
                // the area erased.
                if (imgToWrite.Count >= 1)
                {
                    WriteImage(imgToWrite, status, false);
                }
                if (fdtParams == null)
                {
                    this.EndUpdateFDT(FDTType.Radio_LLP, CodeplugVersion, ModelType, string.Empty);
                }
                else
                {
                    this.EndUpdateFDT(FDTType.Radio_LLP, fdtParams.cpVersion, fdtParams.modelType, string.Empty);

                }
            }

            // Always returns true; failures surface as exceptions.
            return bRes;
        }

        protected void WriteLP(ReleaseID releaseID, List<PackHeader> packs, string swPath, FDTParams fdtParams)
        {
            List<FPBase> packsList = null;
            // Without a software path the packs come from the radio, minus local-language packs,
            // since the current one is re-read and re-added below. With a path they come from the
            // software file.
            if (string.IsNullOrEmpty(swPath))
            {
                this.DoReadRadioLP(releaseID, out packsList);
                for (int i = packsList.Count - 1; i >= 0; i--)
                {
                    if ((byte)packsList[i].PackType == (ushort)fp_pack_type_t.PACK_LOCAL_LANG)
                    {
                        packsList.RemoveAt(i);
                    }
                }
            }
            else
            {
                Z19File swFile = FPTools.LoadSoftwareFile(swPath);
                this.ScanPacks(swFile, releaseID, out packsList);
            }

            // Every requested header must exist in that source before anything is erased.
            this.CheckPackExists(packs, packsList);
            // The list is copied, so the additions and reordering below do not change the caller's
            // list.
            packs = new List<PackHeader>(packs);

            #region Language Pack
            FPLocalLanguage llp = null;
            IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK);
            // The radio's current local-language pack is carried over, so rewriting the language
            // packs keeps it.
            this.ReadLLP(out llp, _releaseID);
            IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK_FIRST_POP);

            if (llp != null)
            {
                packsList.Add(llp);
                packs.Add(llp.PackHeader);
            }

            // Local-language headers are moved to the front, so CreateFPImage2Write places that
            // pack at the start of the flash-pack area, where WriteLLP writes it.
            for (int i = 0; i < packs.Count; i++)
            {
                if (packs[i].type == fp_pack_type_t.PACK_LOCAL_LANG)
                {
                    PackHeader tmpLlp = packs[i];
                    packs.RemoveAt(i);
                    packs.Insert(0, tmpLlp);
                }
            }
            #endregion

            MemoryImage image = null;
            // The image starts at the release ID's flash-pack start (startAddr 0) and is written
            // after the whole area is erased.
            this.CreateFPImage2Write(0, packs, packsList, out image, releaseID);
            this.DoWriteRadioLP(true, releaseID, image, fdtParams, ProgressStatus.STATUS_WRITE_FLASHPACK);
        }

        protected void WriteLLP(ReleaseID resID, byte[] llpData)
        {
            FPLocalLanguage llp = null;

            IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK);
            // The current local-language pack decides between an in-place overwrite and a full
            // rebuild of the area.
            this.ReadLLP(out llp, _releaseID);
            IncreaseProgress(0, ProgressStatus.STATUS_READ_FLASHPACK_FIRST_POP);

            // LLP exist, overwrite it at the start of the flash pack area
            if (llp != null)
            {
                // The new data is written at the flash-pack start without erasing the area; only
                // the new pack's bytes are written.
                MemoryImage image = new MemoryImage();
                uint addr = resID.FPInfo.pFPStartAdd;
                FlashMemoryUnit flashUnit = new FlashMemoryUnit();
                flashUnit.ChargeUnit(addr.ToString(), llpData);
                image.AddItem(flashUnit);
                image.CompactUnits();

                this.DoWriteRadioLP(false, resID, image, null, ProgressStatus.STATUS_WRITE_FLASHPACK_LLP_ONLY);
            }
            // LLP not exist, need to read other FPs to make a valid image
            else
            {
                // With no local-language pack yet, the existing packs are read back so they can be
                // shifted behind the new one.
                List<FPBase> radioPacks = null;
                if (this.DoReadRadioLP(resID, out radioPacks))
                {
                    // create new packages
                    MemoryImage image = new MemoryImage();
                    uint addr = resID.FPInfo.pFPStartAdd;
                    FlashMemoryUnit flashUnit = new FlashMemoryUnit();
                    flashUnit.ChargeUnit(addr.ToString(), llpData);
                    image.AddItem(flashUnit);
                    uint fpInfoSize = (uint)llpData.Length;

                    // add back other FPs
                    addr += fpInfoSize;
                    // The other packs follow directly after the new data. For example, with start
                    // 0x300000 and 0x800 bytes of new data, the first existing pack goes to
                    // 0x300800 and the next one follows after its pack size.
                    foreach (FPBase pack in radioPacks)
                    {
                        flashUnit = new FlashMemoryUnit();
                        flashUnit.ChargeUnit(addr.ToString(), pack.Data);
                        image.AddItem(flashUnit);
                        addr += pack.PackSize;
                    }
                    image.CompactUnits();
                    // Here the whole area is erased before the rebuilt image is written.
                    if (!this.DoWriteRadioLP(true, resID, image, null, ProgressStatus.STATUS_WRITE_FLASHPACK_LLP_ONLY))
                    {
                        throw new CCustomException(CommRC.FLASHPACK_AREA_EXCEEDED.ToString());
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Begin Update CP.
        /// </summary>
        /// <param name="sCpVer"></param>
        /// <param name="modelType"></param>
        /// <param name="sSerialNumber"></param>
        /// <param name="sRadioVersion"></param>
        protected void BeginUpdateCodeplugAndSoftwareFdt(string sCpVer, ushort modelType, string sSerialNumber, string sRadioVersion)
        {
            // Both units get the same CP version and model type. The CP unit stores the serial
            // number and the SW unit the software version string. A zero model type or empty
            // version makes both calls no-ops.
            string param = sCpVer;
            this.BeginUpdateFDT(FDTType.Radio_CP, param, modelType, sSerialNumber, true);

            this.BeginUpdateFDT(FDTType.Radio_SW, param, modelType, sRadioVersion, true);
        }
        #endregion
    }
    #endregion
}
