using System;
using System.Collections.Generic;
using System.Threading;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.FDT;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.TetraUtility;
using System.Diagnostics.CodeAnalysis;
using Pritatro.Common.Communication;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Pritatro.Common.Communication.CompressionWrapper;
using System.Globalization;
using System.Text; 
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.CustomException;
using Pritatro.Common.LogUtility;
using Pritatro.Common.Communication.TetraMessage;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <remarks>
    /// New error code is 8024 series
    /// </remarks>
    /// <summary>
    /// TetraSBEPSeqManager class
    /// </summary>
    public abstract class TetraBaseSbepSeqManager : ICpsSequenceManager, ISequenceManager, IFwdl, IUpdatesMacAddress, IRadioParamSupport, IQueryRadioStatus, IIshBlockSupport,
                                                IDifferentialWritable, ILanguagePackSupport, IFlashSequenceManager, IUpdatesDeviceForFlash, IDepotSequenceManager, ITetraSeqMgrSpecialOperation, IDisposable
        
    {
        #region Member variables
        protected TetraRadioType _switchedRadioType;
        /// <summary>
        /// _switchedRadioMode and _switchedRadioType hold the last mode and type that
        /// Instance_DeviceChanged saw at this radio's location.
        /// </summary>
        protected DeviceMode  _switchedRadioMode = DeviceMode.DEVICE_MODE_UNKOWN;
        private int _authRetriy = 0;
        protected bool _disposed;
       
        protected TetraCommPipe _transport;

        /// <summary>
        /// Represent the radio reset event. used for switch mode.
        /// </summary>
        protected AutoResetEvent _radioResetEvent;
        private AutoResetEvent _cancelSignal = new AutoResetEvent(false);

        protected byte[] _rootBlockCache;          // Cache the FM root block
        protected bool _rootBlockIsBad;
        protected TetraDeviceInfo _devInfo;        // Debug use
        protected TetraDeviceInfo _devInfoForForceWrite; // use it when force write
        protected RadioState _radioState;
        protected IProgressIndicator _progressIndicator;
         
        protected TetraRadioProfile _radioProfile;

        /// <summary>
        /// Represent the retry number of the current operation.
        /// </summary>
        int _retryNum = 2;
        /// <summary>
        /// Indicate whether this sbep sequence manager is in force write mode
        /// </summary>
        protected bool _forceWrite;
        
        /// <summary>
        /// Guards the cached device fields and the profile. Getters that query the radio hold it
        /// for the whole exchange.
        /// </summary>
        protected object _propertyAccessLock = new object();
        /// <summary>
        /// BYTE_ORDER_UNDEFINED means not yet determined; the ByteOrder property fills it in.
        /// </summary>
        protected ByteOrder _byteOrder = ByteOrder.BYTE_ORDER_UNDEFINED;
        protected ReleaseID _releaseID;
        protected const uint RELESE_ID_POINTER_NGCH_NMM = 0x0C050040;               // Address refer from NGCH Platform NGCH PSDT-341/0001-DSB Issue 03
        protected const uint RELESE_ID_POINTER_NGCH_VNM = 0x0C120040;              // Address refer from NGCH Platform NGCH PSDT-341/0001-DSB Issue 03
        protected string _recoverModelNumbel = string.Empty;
        protected string _recoverCPversion = "00.00";  // Any value of CP version will expect FP
        protected string _recoverSerialNumber = string.Empty;
        protected readonly uint SERIAL_NUMBER_LENGTH = 12;
        protected readonly ushort SOFTWARE_NAME_LENGTH = 14;        
        protected readonly ushort ROOT_BLOCK_CACHE_SIZE = 1024;
        /// <summary>
        /// Error IDs that RetryMethod treats as transient. Entries are CommRC names, matching the
        /// strings this class passes to CCustomException.
        /// </summary>
        protected List<string> NeedRetryExceptionList = new List<string> 
            {
                CommRC.SBEP_COMM_ERROR.ToString(),
                CommRC.SBEP_SENSE_AT_ERROR.ToString(),
                CommRC.SBEP_INVALID_MSG.ToString()
            };
        protected readonly string _retryStr = " Will try it again.";
        
        /// <summary>
        /// Flag indicating if any of the Blocking IO should be terminated
        /// </summary>
        protected bool _bCancelIO;

        protected const uint MAX_NUMBER_FLASH_PACKS_WITHOUT_LLP = 39;
        protected const uint MAX_NUMBER_LANGUAGE_PACKS = 18;
        #endregion

        #region constructor
        /// <summary>
        /// Retrun sequence manager.
        /// </summary>
        public TetraBaseSbepSeqManager()
        {
            // The event starts unsignalled, and SwitchRadioMode resets it again before each
            // switch.
            _radioResetEvent = new AutoResetEvent(false);
            _disposed = false;
        }
        #endregion

       #region
        public TetraRadioProfile RadioProfile
        {
            get { lock (_propertyAccessLock) { return _radioProfile; } }
            set { lock (_propertyAccessLock) { _radioProfile = value; } }
        }

        /// <summary>
        /// Instance of TetraCommPipe associated with the current sequence manager
        /// </summary>
        public CommunicationPipe.ICommunicationPipe Transport     
        {
            get { return _transport; }
        }

        /// <summary>
        /// Update the radio's Programming Status. 
        /// </summary>
        ///<see cref="Pritatro.Common.Communication.CommonUtil.ProgrammingStatus">ProgrammingStatus</see>
        public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            // Return true as the radio doesn't support this operation
            return true;
        }
        
        /// <summary>
        /// Set and get the current ProgressIndicator
        /// </summary>
        public IProgressIndicator ProgressIndicator
        {
            get { return _progressIndicator; }
            set { _progressIndicator = value; }
        }
        #region simulator
        /// <summary>
        /// Extended device information of the radio.
        /// </summary>
        public ExtendedDeviceInfo ExtendedDeviceInfo
        {
            get;set;
        }
        #endregion

        /// <summary>
        /// Get or Set value representing the boolean value DifferentialWriteCapableRadio 
        /// </summary>
        /// 
        public bool DifferentialWriteCapableRadio
        {
            get;set;
        }

        /// <summary>
        /// API to Open a session for read or write operation 
        /// </summary>
        /// <exception cref="CommonException">901 or 8525</exception>
        /// <param name="sessionID">(input) sessionId</param>
        /// <param name="operation">(input) Read, Write, DiffWrite, ForceWrite</param>

        public void OpenSession(ushort sessionID, RadioOperation operation)
        {
            // Clears the cancel flag left by the previous CloseSession; without this, every read
            // loop would stop before its first chunk.
            _bCancelIO = false;
            _transport.OpenPort();

            
        }

        /// <summary>
        /// API to close a session opened for a Read or Write operation
        /// </summary>
        /// <seealso cref="Pritatro.Common.Communication.CommonUtil.RadioOperation">RadioOperation</seealso>
        /// <exception cref="CommonException">4001 or 4408 or 8059</exception>
        /// <param name="sessionId">(input) sessionId</param>
        /// <param name="operation">(input) Read, Write, DiffWrite, ForceWrite</param>
        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            // The flag is set before the port closes, so a read loop on another thread stops at
            // its next chunk and sets CancelSignal.
            _bCancelIO = true;
            _transport.ClosePort();

        }
        public virtual bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
        {
            return false;
        }

        /// <summary>
        /// ReadDevice reads all necessary information from device. This includes Codeplug data, Root Block data and Image, etc.
        /// </summary>
        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            PbaObject outputObj = new PbaObject();
            byte[] flashPacksData = null;

            // Radio firstly should support fp. Secondly, radio should be healthy.
            if (CommonFPHelper.IsRadioSupportFP(ComposeCommonModelNumber(ModelNumber, HomeMCC), CodeplugVersion) && PartionHealthState == Convert.ToInt32(FlashPartionStatus.STATUS_FP_READY))
            {
                // The LLP is read before the codeplug. When it is skipped, the result has no LLP
                // set.
                flashPacksData = ReadRadioLLP();
            }

            if (flashPacksData != null)
            {
                outputObj.SetLlp(flashPacksData);
            }
            

            IncreaseProgress(0, ProgressStatus.PROG_CP_NAME);            
            // The codeplug is read regardless of the FP state.
            List<KeyValuePair<ushort, byte[]>> codeplugBlockList = ReadCodeplug();
            outputObj.SetCodeplug(codeplugBlockList);

            IncreaseProgress(0, ProgressStatus.PROG_CP_DONE);
            return outputObj;
        }        

        /// <summary>
        /// API to Write device
        /// </summary>
        public PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            // Force write is decided anew for each call. The finally below clears it again, so
            // later calls on this instance use the radio's own values.
            _forceWrite = false;
            string newSerialNumber = null;
            if (writePBA.UpdateData.MemoryImages.Count > 0)
            {
                string writeModelNumber = null;
                string writeCpVer = null;
                // Every CPS image is examined. The last TetraMemoryImage among them decides the
                // force write flag and the target serial number; non-Tetra CPS images are ignored.
                foreach (RadioImage image in writePBA.UpdateData.MemoryImages)
                {
                    if (image.FileType == RadioImage.UpdateFileType.UPDATE_FILE_TYPE_CPS_FILE)
                    {
                        TetraMemoryImage tetraImage = image as TetraMemoryImage;
                        if (tetraImage != null)
                        {
                            if (tetraImage.ForceWrite)
                            {
                                writeModelNumber = tetraImage.TargetModelNumber;
                                newSerialNumber = tetraImage.TargetSerialNumber;
                                writeCpVer = tetraImage.TargetCPVersion;
                            }
                            else
                            {
                                newSerialNumber = tetraImage.TargetSerialNumber;
                            }
                            _forceWrite = tetraImage.ForceWrite;
                        }
                    }
                }
                //mean recover flash
                if (_forceWrite)
                {
                    //check force write parameter
                    if (string.IsNullOrEmpty(writeModelNumber) || string.IsNullOrEmpty(newSerialNumber)
                        || string.IsNullOrWhiteSpace(writeCpVer))
                    {
                        // An empty model number or serial number, or a blank codeplug version, is
                        // rejected before anything is written.
                        throw new CCustomException(CommRC.GENERIC_ERROR.ToString(),
                            "Upgrade input parameter are empty");
                    }
                    // These recover values stay set after this call. UpgradeFlashStrap,
                    // WriteLanguagePacks and doWriteLanguagePacks read them whenever _forceWrite
                    // is set.
                    _recoverModelNumbel = writeModelNumber;
                    _recoverCPversion = writeCpVer;
                    _recoverSerialNumber = newSerialNumber;
                }
            }
            PbaObject retPbaObj = null;
            try
            {
                // The full 0-100 range is passed, and doWriteDevice resets the progress bar first.
                retPbaObj = doWriteDevice(writePBA, newSerialNumber, 0, 100);
            }
            finally
            {
                _forceWrite = false;
            }
            
            return retPbaObj;
        }

        /// <summary>
        /// Refresh and return radio information. Call to read radio info (RadioID, IMEI, Firmware ver, etc.)
        /// </summary>
        /// <returns>DeviceInfo</returns>
        /// <exception cref="CommonException">124 or 2 or 25 or 42 or 4008 or 51 or 52 or 66 or 67 or 3 or 4 or 8 or 8527</exception>
        /// <exception cref="CCustomException">1102</exception>
        public virtual DeviceInfo ReadDeviceInfo()
        {
            ConstructDeviceInfo();

            return _devInfo.Clone() as DeviceInfo;
        }

        /// <summary>
        /// API to switch radio to Normal Mode, CP Mode or ReadOnlyCP mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <exception cref="CCustomException">
        /// 205 or 4008
        /// </exception>
        /// <exception cref="CommonException">
        /// 124 or 2 or 25 or 42 or 4001 or 4010 or 4213 or 8092 or 8093 or 8507 or 8017 or 8022 or 4003 or 3 or 4 or 8
        /// </exception>
        public void SwitchRadioMode(DeviceMode mode)
        {
            //save current switching status
            string strCounterLabel = "TetraBaseSbepSeqManager.SwitchMode";

            TransportLogger.WriteInfo(RadioProfile.Path, "Enter TetraBaseSbepSeqManager.SwitchMode()");
            
            
            TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);

            try
            {
                // Always reset mode
                strCounterLabel = string.Format("TetraBaseSbepSeqManager.SwitchMode from mode {0} to mode {1}", Profile.DeviceMode, mode);
                LoggerUtil.SetTimeStampLabel(strCounterLabel);
                // The handler is attached and the event cleared before the reset is sent, so a
                // radio that re-enumerates quickly is not missed. The finally detaches the handler
                // on every path.
                TetraPnPMonitor.Instance.DeviceAttached += Instance_DeviceChanged;
                _radioResetEvent.Reset();
                DeviceMode profileMode = Profile.DeviceMode;
                //radio status may be changed by new radio arrvial
                switch (profileMode)
                {
                    // A switch is only started from CPS mode. Any other current mode fails with
                    // INVALID_DEVICE_STATE before anything is sent.
                    case DeviceMode.DEVICE_MODE_CPS:
                        DoResetProgramRadio(mode);
                        break;
                    default:
                        throw new CCustomException(CommRC.INVALID_DEVICE_STATE.ToString());
                }

                // For CPSWD no re-arrival is awaited. WaitForRadioReset logs a timeout but does
                // not throw, so this method returns once the wait ends either way.
                if (mode != DeviceMode.DEVICE_MODE_CPSWD)
                {
                    WaitForRadioReset();
                }
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                // Other exceptions are wrapped, so callers only ever see CCustomException.
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                TetraPnPMonitor.Instance.DeviceAttached -= Instance_DeviceChanged;
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(strCounterLabel, "");
                TransportLogger.WriteInfo(RadioProfile.Path, "Leave TetraBaseSbepSeqManager.SwitchMode()");
                TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
                
            }
        }

       
        /// <summary>
        /// Refresh and return extended radio information.
        /// </summary>
        /// <returns>DeviceInfo</returns>
        /// <exception cref="CommonException">124 or 2 or 25 or 42 or 4008 or 51 or 52 or 66 or 67 or 3 or 4 or 8 or 8527</exception>
        /// <exception cref="CCustomException">1102</exception>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            ConstructDeviceInfo();
            return _devInfo.Clone() as TetraDeviceInfo;
        }

        /// <summary>
        /// Software CPS interface
        /// Read languagePack info from device
        /// </summary>
        /// <returns>LanguagePackData</returns>
        /// <exception cref="CommonException">124 or 2 or 25 or 42 or 51 or 52 or 53 or 56 or 57 or 66 or 67 or 3 or 4 or 5 or 8</exception>
        public LanguagePackData ReadLanguagePacksInfo()
        {
            // When the partition is not ready, the result holds no packs rather than raising an
            // error.
            LanguagePackData outputObj = new LanguagePackData();
            // Language Pack is supported in FW part only.
            if (PartionHealthState == Convert.ToInt32(FlashPartionStatus.STATUS_FP_READY))
            {
                IncreaseProgress(0, ProgressStatus.PROG_LP_HEADER);
                List<PackHeader> returnPackHeader = null;
                ReadRadioLPHeader(out returnPackHeader);
                IncreaseProgress(0, ProgressStatus.PROG_LP_DONE);
                // A null header list from the radio fails with ARGUMENT_IS_NULL; the progress is
                // marked done before this check.
                UtilityMethods.CheckIfParameterIsNull(returnPackHeader, CommonErrorCode.ARGUMENT_IS_NULL);
                foreach (PackHeader packItem in returnPackHeader)
                {
                    TetraLanguagePackInfo info = new TetraLanguagePackInfo();
                    info.Initialize(packItem);
                    outputObj.LanguagePacks.Add(info);
                }
            }
            return outputObj;
        }

        /// <summary>
        /// Get the list of language packs in the db and subset of the packs from the about box in CPS to be downloaded
        /// Update and install language packs in the Radio
        /// </summary>
        /// <param name="langPackData"> which has the list of language packs to be downloaded</param>
        public void WriteLanguagePacks(LanguagePackData langPackData)
        {
            UtilityMethods.CheckIfParameterIsNull(langPackData, CommonErrorCode.ARGUMENT_IS_NULL);
            string toFwFilePathName = null;
            PackHeader packItem = null;
            List<PackHeader> packs = new List<PackHeader>();
            // The firmware source path comes from the last non-null entry. Each selected pack
            // becomes a header keyed by its numeric pack ID.
            foreach (TetraLanguagePackInfo item in langPackData.LanguagePacks)
            {
                if (item != null)
                {
                    packItem = new PackHeader();
                    packItem.compareID = (uint)Convert.ToInt32(item.PackID, CultureInfo.InvariantCulture);
                    packItem.type = item.PackType;
                    packItem.imageName = item.PackFilePath;
                    packs.Add(packItem);
                    toFwFilePathName = item.sourceFilePath;
                }
            }

            FDTParams fdtParams = new FDTParams();
            // Outside force write, no FDT parameters are passed and the radio's own identity
            // applies. In force write, the recover values from WriteDevice are passed instead.
            if (!_forceWrite)
            {
                WriteRadioLP(packs, toFwFilePathName, null, 0, 100);
            }
            else
            {
                // An unknown recover model number fails before anything is written.
                TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(_recoverModelNumbel);
                if (model == null)
                {
                    throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "model type is null!");
                }
                fdtParams.cpVersion = _recoverCPversion;
                fdtParams.modelType = (ushort)Convert.ToUInt32(model.ModelType);
                fdtParams.uniqueModelNumber = _recoverModelNumbel;
                fdtParams.serialNumber = _recoverSerialNumber;
                WriteRadioLP(packs, toFwFilePathName, fdtParams, 0, 100);
            }
        }

        public LanguagePackData ReadTTSLanguagePacksInfo()
        {
            throw new System.NotSupportedException();
        }

        public void DeleteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new System.NotSupportedException();
        }

        public void WriteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new System.NotSupportedException();
        }

        public  virtual bool TurnOffRadio()
        {
            try
            {
                // On a transport that is not Reliable, reads and writes are capped at 3000 ms. The
                // timeouts are not restored afterwards, so the cap also applies to later calls.
                if (!(Transport as TetraCommPipe).Reliable)
                {
                    (Transport as TetraCommPipe).WriteTimeout = 3000;
                    (Transport as TetraCommPipe).ReadTimeout = 3000;
                }
                return DoTurnOffRadio();
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic Exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Upgrade the flash strap of the radio. In force write mode the recover model and codeplug version are used.
        /// </summary>
        /// <param name="pbaObject">Pba Object holding the flash strap path</param>
        /// <param name="bResetProgress">(input) reset progress bar if true</param>
        public virtual void UpgradeFlashStrap(PbaObject pbaObject, bool bResetProgress = true)
        {
            if (!_forceWrite)
            {
                UpdateFlashstrap(ModelType, CodeplugVersion, pbaObject.FlashStrapPath, bResetProgress);
                return;
            }

            // In force write, the model type and codeplug version come from the recover values. An
            // unknown recover model writes nothing and returns without an error.
            TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(_recoverModelNumbel);
            if (model != null)
            {
                string cpVer = _recoverCPversion;
                UpdateFlashstrap((ushort)model.ModelType, cpVer, pbaObject.FlashStrapPath, bResetProgress);
            }
        }

        /// <summary>
        /// Erase the flash from the start address for the given size.
        /// </summary>
        /// <param name="startAddress">(input) start address</param>
        /// <param name="size">(input) number of bytes to erase</param>
        /// <param name="bForceErase">(input) force erase</param>
        public virtual void EraseRadioFromTo(uint startAddress, uint size, bool bForceErase = false)
        {
            LoggerUtil.SetTimeStampLabel("TetraPhysicalAddressSeqMgr.EraseFromTo");
            try
            {
                // The retry repeats the whole range, so after a transient failure every piece is
                // erased again.
                RetryMethod(() =>
                {
                    DoEraseFlash(startAddress.ToString(CultureInfo.InvariantCulture), size, ProgressStatus.PROG_CODEPLUG_ERASE);
                });
            }
            catch (CCustomException ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME)
                        .Performance("AbsCOMPortRadio.EraseFromTo", "");
            }
        }

        /// <summary>
        /// Set TG and FW version in authentication.
        /// </summary>
        /// <param name="tg">TG</param>
        /// <param name="version">Version</param>
        /// <returns>
        /// true: The API executed successfully
        /// false: Authentication failed
        /// </returns>
        public bool SetFWDLConfig(ushort tg, string version)
        {
            throw new CommonException(CommonErrorCode.UNSUPPORT_OPERATION);
        }

         /// <summary>
        /// API to switch radio to Normal Mode, CP Mode or ReadOnlyCP mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <exception cref="CCustomException">
        /// 205 or 4008
        /// </exception>
        /// <exception cref="CommonException">
        /// 124 or 2 or 25 or 42 or 4001 or 4010 or 4213 or 8092 or 8093 or 8507 or 8017 or 8022 or 4003 or 3 or 4 or 8
        /// </exception>
        public void SwitchModeNoWait(DeviceMode mode)
        {
            //save current switching status
            string strCounterLabel = "TetraBaseSbepSeqManager.SwitchModeNoWait";

            TransportLogger.WriteInfo(RadioProfile.Path, "Enter TetraBaseSbepSeqManager.SwitchMode()");
            
            
            TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            

            try
            {
                // Always reset mode
                strCounterLabel = string.Format("TetraBaseSbepSeqManager.SwitchModeNoWait from mode {0} to mode {1}", RadioProfile.DeviceMode, mode);
                LoggerUtil.SetTimeStampLabel(strCounterLabel);
                // Unlike SwitchRadioMode, this attaches no PnP handler and does not wait for the
                // radio to re-enumerate.
                DeviceMode profileMode = RadioProfile.DeviceMode;
                //radio status may be changed by new radio arrvial
                switch (profileMode)
                {
                    case DeviceMode.DEVICE_MODE_CPS:
                        DoResetProgramRadio(mode);
                        break;
                    default:
                        throw new CCustomException(CommRC.INVALID_DEVICE_STATE.ToString());
                }
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(strCounterLabel, "");
                TransportLogger.WriteInfo(RadioProfile.Path, "Leave TetraBaseSbepSeqManager.SwitchMode()");
                TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            }
        }

        /// <summary>
        /// Read radio firmware flash pack info from device, usage for PA software.
        /// </summary>
        /// <returns>LanguagePackData</returns>
        /// <exception cref="CommonException">124 or 2 or 25 or 42 or 51 or 52 or 53 or 56 or 57 or 66 or 67 or 3 or 4 or 5 or 8</exception>
        public LanguagePackData ReadRadioFirmwareDefinedFlashPacks()
        {
            LanguagePackData outputObj = new LanguagePackData();
            // Only a ready FP partition is read; otherwise an empty list is returned.
            if (PartionHealthState == Convert.ToInt32(FlashPartionStatus.STATUS_FP_READY))
            {
                UpdateProgress(0, ProgressStatus.PROG_READ_CP);
                fp_version_t[] returnFpHeader = null;
                GetFPVersion(out returnFpHeader);
                UpdateProgress(100, ProgressStatus.PROG_READ_CP);
                UtilityMethods.CheckIfParameterIsNull(returnFpHeader, CommonErrorCode.ARGUMENT_IS_NULL);
                for (int i = 0; i < returnFpHeader.Length; i++)
                {
                    fp_version_t fpVerItem = returnFpHeader[i];
                    TetraLanguagePackInfo info = new TetraLanguagePackInfo();
                    // Only the version fields are filled; pack ID and file path stay unset.
                    info.PackType = (fp_pack_type_t)fpVerItem.pack_type;
                    info.ProductPlatform = (int)fpVerItem.fp_product_platform;
                    info.ReleaseNumber = (int)fpVerItem.fp_release_num;
                    info.Revision = (int)fpVerItem.fp_revision_num;
                    info.SubRevision = (int)fpVerItem.fp_sub_revision_num;
                    outputObj.LanguagePacks.Add(info);
                }
            }
            return outputObj;
        }
        #endregion
        
        #region Members the Tetra radios do not offer
        /// <summary>
        /// Tetra radios have no local password; the codeplug is authenticated with AR instead.
        /// </summary>
        public PasswordStatus ValidateLocalPassword(string password)
        {
            throw new NotSupportedException();
        }

        public byte QueryRadioUpdateStatus()
        {
            throw new NotSupportedException();
        }

        public void ReadRadioParameters(RadioParameterPairs paramPairs)
        {
            throw new NotSupportedException();
        }

        public PbaObject ReadBlocks<T>(ICollection<T> blockList)
        {
            throw new NotSupportedException();
        }

        public void UpdateMACAddress(byte[] macAddress)
        {
            throw new NotSupportedException();
        }

        public void EnableFeatures(FileItem capabilityFile)
        {
            throw new NotSupportedException();
        }

        public void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
        {
            throw new NotSupportedException();
        }

        public string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList)
        {
            throw new NotSupportedException();
        }

        public void SendFPGAErase(RadioImage.UpdateFileType fileType)
        {
            throw new NotSupportedException();
        }

        public void SendFPGAReset(RadioImage.UpdateFileType fileType)
        {
            throw new NotSupportedException();
        }

        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Language packs are replaced as a set by WriteLanguagePacks; none is deleted alone.
        /// </summary>
        public void DeleteLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A Tetra update needs no preparation: UpdateDevice erases and writes everything itself.
        /// </summary>
        public void PreUpdateDevice(PbaObject pbaObject, ushort sessionID, bool hostedDepotOperation)
        {
        }

        public UpdateDeviceData ReadImage(UpdateDeviceData images)
        {
            throw new NotSupportedException();
        }

        public bool WriteRamdownloader(string filepath)
        {
            throw new NotSupportedException();
        }

        public void ValidateUpdate()
        {
            throw new NotSupportedException();
        }

        public void ForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            throw new NotSupportedException();
        }

        public void DepotForceWriteDevice(PbaObject writePBA, ushort sessionID)
        {
            throw new NotSupportedException();
        }

        public void UpdateSerialNumber(string serialNumber)
        {
            throw new NotSupportedException();
        }

        public void FactoryReset()
        {
            throw new NotSupportedException();
        }

        public void UnkillRadio(byte[] authenticationValue)
        {
            throw new NotSupportedException();
        }

        public byte[] ReadUnkillChallengeValue()
        {
            throw new NotSupportedException();
        }

        public void UpdateIMEType(byte ime)
        {
            throw new NotSupportedException();
        }

        public void UpdateDateCode(byte[] datecode, ushort source)
        {
            throw new NotSupportedException();
        }

        public void CBIProgramme()
        {
            throw new NotSupportedException();
        }

        public void EnrollBaseCertificate(int timeout)
        {
            throw new NotSupportedException();
        }

        public void EnrollAllCertificate(string ssid, string password, byte securityType, string firstNTPServer, string secondNTPServer, int timeout)
        {
            throw new NotSupportedException();
        }

        public void EnrollWiFiCertificate(string ssid, string password, byte securityType, string firstNTPServer, string secondNTPServer, int timeout)
        {
            throw new NotSupportedException();
        }

        public void ConnectToWiFiAccessPoint(string ssid, string password, byte securityType)
        {
            throw new NotSupportedException();
        }

        public byte[] ReadCMFESN()
        {
            throw new NotSupportedException();
        }

        public void EraseCertificateCN()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region abstract ICpsSequenceManager Implementation
        public abstract void UpdateDevice(PbaObject pbaObject, ushort sessionId, bool hostedDepotOperation);
        public abstract void GeneralOperation(TetraGeneralCommandCode commandCode, byte[] inputBuffer, out byte[] outputBuffer);
        /// <summary>
        /// API to write software
        /// </summary>
        /// <param name="swFilePath">(input) path to software data file</param>
        /// <param name="bResetProgress">(input) true reset progress bar to zero</param>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">2 or 25 or 15 or 16 or 24 or 87 or 91 or 93 or 4001 or 4307 or 4308 or 8504 or 8500 or 8501 or 8502 or 8503 or 8512 or 8513 or 8514 or 8527 or 8518 or 8521 or 8522 or 8523 or 51 or 52 or 53 or 56 or 57 or 66 or 67 or 3 or 4 or 8 or 8127 or 8140</exception>
        public abstract void WriteSoftware(string swFilePath, bool bResetProgress = true);
        /// <summary>
        /// API to Read Codeplug Data
        /// </summary>
        /// <param name="blockID">data block type FDT_BlockID or root block</param>
        /// <param name="offset">>Start offset where the FDI Data should be read</param>
        /// <param name="size">Number or Byte of  FDI Data required to be read</param>
        public abstract byte[] ReadCPData(string blockID, uint offset, ushort size);
        /// <summary>
        /// Method checks whether LLP is available in the radio or not.
        /// </summary>
        /// <returns>true if available, false if not available.</returns>
        public abstract bool IsLLPAvailable();
        /// <summary>
        /// This API used by the MNP sequence manager to get FDT information from the device. 
        /// For CPS sequence manager, This function should do no work. Instead of throwing not supported exception.
        /// </summary>
        public abstract FDTInfo GetFdtInfo(FDTType fdtType);

        /// <summary>
        /// API to Read Codeplug
        /// </summary>
        public abstract List<KeyValuePair<ushort, byte[]>> ReadCodeplug();

        /// <summary>
        /// API  To Write Codeplug
        /// </summary>
        public abstract void WriteCodeplug(List<KeyValuePair<ushort, byte[]>> fdiBlockList, uint cpSize, string serialNum);

        /// <summary>
        /// Restore the PD V2 radio.
        /// </summary>
        public abstract void RestorePDV2Radio();

        /// <summary>
        /// For SDK: List of available model numbers will be configurable by API.
        /// </summary>
        public abstract ushort ModelType { get; }
        /// <summary>
        /// Home MCC
        /// </summary>
        public abstract uint HomeMCC { get; }
        /// <summary>
        /// HomeMNC.
        /// </summary>
        public abstract uint HomeMNC { get; }
        /// <summary>
        ///CodeplugVersion
        /// </summary>
        public abstract string CodeplugVersion { get; }
        /// <summary>
        /// Represents the Serial Number of the radio
        /// </summary>
        public abstract string SerialNumber { get; }
        /// <summary>
        /// Represents the radio software version
        /// </summary>
        public abstract string SoftwareVersion { get; }

        /// <summary>
        /// The radio's ISSI (radio ID)
        /// </summary>
        public abstract uint Issi { get; }


        /// <summary>
        /// The Administrative Root Password (ARP) hash.
        /// </summary>
        public abstract byte[] ARP { get; }

        /// <summary>
        /// API to Update Flash strap
        /// </summary>
        /// <param name="modelType">(input) model type</param>
        /// <param name="cpVersion">(input) codeplug version</param>
        /// <param name="flashstrapFilePath">(input) flash strap full file name</param>
        /// <param name="bResetProgress">(input) reset progress bar if true</param>
        /// <exception cref="CommonException">2 or 25 or 42 or 51 or 52 or 53 or 56 or 57 or 66 or 67 or 3 or 4 or 8 or 5 or
        /// ICWORKS_COMMINTERFACEEXCEPTION_UPDATEFLASHSTRAP_PARAM_NOTSUPPORT_ALLSWAPTYPE or ICWORKYS_GENERAL_ERROR or ICWORKS_COMMINTERFACEEXCEPTION_GENERAL_GENERIC_FAILURE
        /// </exception>
        ///<exception cref="CommonException">8509 or 8510 or 8511 or 8512 or 8513 or 8514 or 8520 or 8521 or 8522 or 8522 or 8523 or 8524 or 8525 or 8526 or 8527 or 8506 or 8507 or 8508</exception>
        ///<exception cref="CCustomException">205 or 124</exception>
        public abstract void UpdateFlashstrap(ushort modelType, string cpVersion, string flashstrapFilePath, bool bResetProgress);

        /// <summary>
        /// Represent the patition health state of the device
        /// Must be in one of the following state.
        /// undefined = -1,
        /// FlashPartionOk = 0, /// ready
        /// FlashPartionNone = 1, /// not present
        /// FlashPartionNotInitialized = 2,  /// d_NVM
        /// FlahsPartionCorrupted = 3    /// corrupt
        /// </summary>
        public abstract int PartionHealthState { get; set; }          //throw exceptions, property can not throw too many exceptions.
        /// <summary>
        /// API  To Read Radio Low level Pack Header
        /// </summary>
        /// <returns>return PackHeader or null</returns>
        public abstract void ReadRadioLLPHeader(out PackHeader packHeader);
        /// <summary>
        /// API  To Read Low level Pack Header
        /// </summary>
        /// <returns>return PackHeader List or null</returns>
        public abstract void ReadRadioLPHeader(out List<PackHeader> packHeader);
        /// <summary>
        /// API to Read Low level Pack
        /// </summary>
        /// <returns>LLP blob</returns>
        public abstract byte[] ReadRadioLLP();
        /// <summary>
        /// API  To Write Language pack
        /// </summary>
        public abstract void WriteRadioLP(List<PackHeader> packs, string swPath, FDTParams paramters, int startPosition, int endPosition, bool bResetProgress = true);
        /// <summary>
        /// API  To Write Language pack
        /// </summary>
        public abstract void WriteRadioLLP(byte[] llp);
        #endregion

        #region abstract property
        /// <summary>
        /// ModelNumber
        /// </summary>
        protected abstract string ModelNumber { get; }

        /// <summary>
        /// Return Releade ID Area data
        /// </summary>
        /// <returns>Image data</returns>
        protected abstract byte[] GetReleaseIDImageData();

        /// <summary>
        /// Verify whether the packs will be downloaded into radio.
        /// </summary>
        /// <param name="returnPacks">The packs will be downloaded into radio. The pack header must be valid.</param>
        /// <param name="allPacks">The valid pack header which in the file to be downloaded and in the radio.</param>
        /// <returns>true if successful otherwise false</returns>
        protected abstract bool VerifyLanguagePacks(List<PackHeader> returnPacks, List<PackHeader> allPacks);
                
        /// <summary>
        /// Verify whether the packs will be downloaded into radio.
        /// </summary>
        /// <param name="returnPacks">The packs will be downloaded into radio. The pack header must be valid.</param>
        /// <param name="allPacks">The valid pack header which in the file to be downloaded and in the radio.</param>
        /// <param name="mandatoryPacks">The mandatory packs which already calculate out and will be added into pbaObject.FlashPacks</param>
        /// <param name="fpSize">fp size</param>
        /// <returns>true if successful otherwise false</returns>
        /// <exception cref="CommonException">8506 </exception>
        /// <exception cref="CCustomException">8059</exception>
        protected abstract bool VerifyLanguagePacks(List<PackHeader> returnPacks, List<PackHeader> allPacks, List<PackHeader> mandatoryPacks, uint fpSize);

        #endregion

        #region protected virtual memeber
        protected abstract void TestFdtCmd(TestFDTCmdInfo fdtInfo,out string strResult);

        /// <summary>
        /// Represents the current Software Version from the software Image file.
        /// </summary>
        /// <param name="swFilePath">input : path to the Software Image</param>
        /// <returns>software version string</returns>
        /// <exception cref="CCustomException">8056 or 205</exception>
        protected virtual string GetSwVerFromSwFile(string swFilePath)
        {
            string swVerStr = string.Empty;
            // check software file path
            if (string.IsNullOrEmpty(swFilePath))
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "software file path is null in GetSwVerFromSwFile");
                throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "software file path is null");
            }
            // Only .z19 and .s19 names are examined. Any other extension leaves the version empty,
            // which fails below.
            if (Path.GetExtension(swFilePath).ToLowerInvariant().Contains(".z19") || Path.GetExtension(swFilePath).ToLowerInvariant().Contains(".s19"))
            {

                FileInfo fi = new FileInfo(swFilePath);
                if (fi == null)
                {
                    TransportLogger.WriteInfo(RadioProfile.Path, string.Format("{0} in GetSwVerFromSwFile", CommRC.INVALID_PARAM.ToString()));
                    throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "software path is invalid!");
                }

                swVerStr = fi.Name;

                // get software version
                SoftWareName softVer = SoftWareName.ValidateSoftWareName(swVerStr);
                // A name that SoftWareName does not accept keeps the whole file name as the
                // version.
                if (softVer != null)
                {
                    swVerStr = softVer.SWVersion;
                }
            }
            if (string.IsNullOrEmpty(swVerStr))
            {
                TransportLogger.WriteInfo(RadioProfile.Path, string.Format("{0} in GetSwVerFromSwFile", CommRC.SBEP_INVALID_SWFILE.ToString()));
                throw new CCustomException(CommRC.SBEP_INVALID_SWFILE.ToString(), "Not supported software file format");
            }
            return swVerStr;
        }

        /// <summary>
        /// Prepare software image data from the software image file
        /// </summary>
        /// <param name="swFilePath">input : path to the Software Image</param>
        /// <param name="z19File">output : return z19 file if the format is z19</param>
        /// <param name="swS19File">output : return s19 file</param>
        /// <param name="swImage">output : return the software memory image</param>
        /// <param name="swVerStr">output : return the software version</param>
        /// <exception cref="CCustomException">8056 or 205 or 124</exception>
        protected virtual void PrepareSWImage(string swFilePath, out Z19File z19File, out SRecord swS19File, out MemoryImage swImage, out string swVerStr)
        {
            // check software file path
            if (string.IsNullOrEmpty(swFilePath))
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "software file path is null in PrepareSWImage");
                throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "software file path is null");
            }
            z19File = null;
            swS19File = null;
            swImage = null;
            swVerStr = string.Empty;
            if (Path.GetExtension(swFilePath).ToLowerInvariant().Contains(".z19"))
            {
                z19File = new Z19File(swFilePath);
                // A Z19 file without a firmware record is rejected.
                swS19File = z19File.FirmwareRecord;
                if (swS19File == null)
                {
                    TransportLogger.WriteInfo(RadioProfile.Path, string.Format("{0} in PrepareSWImage", CommRC.SBEP_INVALID_SWFILE.ToString()));
                    throw new CCustomException(CommRC.SBEP_INVALID_SWFILE.ToString(), "Invalid Z19 file");
                }
            }
            else if (Path.GetExtension(swFilePath).ToLowerInvariant().Contains(".s19"))
            {
                swS19File = new SRecord();
                swS19File.LoadFromFile(swFilePath);
            }
            else
            {
                TransportLogger.WriteInfo(RadioProfile.Path, string.Format("{0} in PrepareSWImage", CommRC.SBEP_INVALID_SWFILE.ToString()));
                throw new CCustomException(CommRC.SBEP_INVALID_SWFILE.ToString(), "Not supported software file format");
            }
            swImage = swS19File.Image;
            swVerStr = string.Empty;
            // Only Z19 files yield a version; for S19 files swVerStr stays empty.
            if (z19File != null)
            {
                FileInfo fi = new FileInfo(swFilePath);
                if (fi == null)
                {
                    TransportLogger.WriteInfo(RadioProfile.Path, string.Format("{0} in PrepareSWImage", CommRC.INVALID_PARAM.ToString()));
                    throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "software path is invalid!");
                }

                SoftWareName softVer = SoftWareName.ValidateSoftWareName(fi.Name);
                if (softVer != null)
                {
                    swVerStr = softVer.SWVersion;
                }
            }
        }

        /// <summary>
        /// Prepare flash strap data from flash strap file
        /// </summary>
        /// <param name="flashstrapName">input : path to the flash strap</param>
        /// <param name="flashstrapS19">output : return srecord</param>
        /// <exception cref="CommonException">8057</exception>
        protected virtual void PrepareFlashstrap(string flashstrapName, out SRecord flashstrapS19)
        {
            flashstrapS19 = new SRecord();

            if (string.IsNullOrEmpty(flashstrapName))
            {
                throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "flashstrapName is null");
            }
            // Load failures of any kind are reported as GENERIC_ERROR, with the original exception
            // kept as the inner exception.
            try
            {
                flashstrapS19.LoadFromFile(flashstrapName);
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "S19 file not exist", ex);
            }
        }


        /// <summary>
        /// Create ReleaseID directly from the memory image.
        /// </summary>
        /// <exception cref="CommonException">8023 or 8035</exception>
        protected void CreateReleaseID()
        {
            _releaseID = null;
            // A new ReleaseID is created even when no image data comes back; in that case Init is
            // never called on it.
            _releaseID = new ReleaseID(TetraUtil.GetGemstoneRadioType(HwID) == GemstoneRadioType.FRODO);
            byte[] releaseIDImage = GetReleaseIDImageData();
            if (releaseIDImage != null)
            {
                CommRC rc;
                // Don't Initialize Release ID if ByteOrder == BYTE_ORDER_UNKNOWN
                if (ByteOrder == ByteOrder.BYTE_ORDER_UNKNOWN)
                {
                    rc = CommRC.INVALID_BYTE_ORDER;
                    throw new CCustomException(rc.ToString());
                }

                CommRC innerRC = CommRC.NO_ERROR;
                if (!_releaseID.Init(ByteOrder, ModelType, CodeplugVersion, releaseIDImage, out innerRC))
                {
                    rc = CommRC.RELEASE_ID_PARSE_ERROR;
                    throw new CCustomException(rc.ToString(), "Internal Error is: " + innerRC.ToString());
                }
            }
        }

        /// <summary>
        /// serialize the input object
        /// </summary>
        /// <param name="request">request object</param>
        /// <returns>string of byte nn</returns>
        protected byte[] SerializeBinary(object request)
        {
            byte[] iR = null;
            using (MemoryStream ms = new MemoryStream())
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new
                                                 System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                serializer.Serialize(ms, request);
                byte[] data = ms.GetBuffer();
                iR = new byte[data.Length];
                Array.Copy(data, iR, data.Length);
            }
            return iR;
        }

        /// <summary>
        /// serialize the input string nn to the object
        /// </summary>
        /// <param name="buf">string nn</param>
        /// <returns>object</returns>
        protected object DeserializeBinary(byte[] buf)
        {
            object R = null;
            using (MemoryStream ms = new MemoryStream(buf))
            {
                ms.Position = 0;
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter serializer = new
                                                 System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                serializer.Binder = new AllowedTypesBinder();

                R = serializer.Deserialize(ms);
            }
            return R;
        }

        /// <summary>
        /// Restricts deserialization to the command parameter types of this assembly, simple
        /// values, and arrays and lists of them.
        /// </summary>
        private sealed class AllowedTypesBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && IsAllowed(type))
                {
                    return type;
                }
                throw new System.Runtime.Serialization.SerializationException("Type not allowed: " + typeName);
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsAllowed(type.GetGenericArguments()[0]);
                }
                return type.Assembly == typeof(TetraBaseSbepSeqManager).Assembly || type.IsPrimitive || type == typeof(string);
            }
        }
        /// <summary>
        /// open the pipe to make sure the sequence manager can communicate with the radio.
        /// </summary>
        protected void OpenPipe()
        {
            if (_transport != null)
            {
                _transport.OpenPort();
            }
        }

        /// <summary>
        /// close the pipe
        /// </summary>
        protected void ClosePipe()
        {
            if (_transport != null)
            {
                _transport.ClosePort();
            }
        }

        /// <summary>
        /// the common method to write software
        /// </summary>
        /// <param name="pbaObject">input: Pba Object holding the firmware path</param>
        /// <param name="bResetProgress">input: true reset progress bar to zero</param>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">2 or 25 or 15 or 16 or 24 or 87 or 91 or 93 or 4001 or 4307 or 4308 or 8504 or 8500 or 8501 or 8502 or 8503 or 8512 or 8513 or 8514 or 8527 or 8518 or 8521 or 8522 or 8523 or 51 or 52 or 53 or 56 or 57 or 66 or 67 or 3 or 4 or 8 or 8127 or 8140</exception>
        protected void doWriteSoftware(PbaObject pbaObject, string cpVer, int startPosition, int endPosition, bool bResetProgress = true)
        {
            try
            {
                // When both positions are 0, the progress scope is left to the caller.
                if (startPosition != 0 || endPosition != 0)
                {
                    // Reset progress bar internally and put the progress of writing software to the whole progress.
                    SetCurrentScope(startPosition, endPosition);
                }
                
                if (string.IsNullOrEmpty(pbaObject.FWpath))
                {
                    throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "software file path is null");
                }

                // Z19 files are written directly. Any other file is first converted to Z19 and
                // stamped with cpVer.
                if (IsExtMatch(pbaObject.FWpath, ".z19"))
                {
                    WriteSoftware(pbaObject.FWpath, bResetProgress);
                }
                else // It must be a bin file
                {
                    // Create a folder to place the convert file and make this folder clean
                    // Name of tmp folder may not conflict the sub folder names for tool box and CPS resources
                    string strTempOutputFwFolder = System.Windows.Forms.Application.StartupPath + "/" + Guid.NewGuid().ToString();
                    string strFileName = Path.GetFileNameWithoutExtension(pbaObject.FWpath) + ".z19";
                    string strDestFile = Path.Combine(strTempOutputFwFolder, strFileName);
                    if (!File.Exists(strDestFile))
                    {
                        Z19File.MakeZ19File(pbaObject.FWpath, cpVer, strDestFile);
                    }
                    // Although the folder is a tmp folder, it still may has some issue if 2 phases update tool called same time.

                    WriteSoftware(strDestFile, bResetProgress);
                    // Cleanup errors are ignored, since the software has already been written at
                    // this point.
                    try
                    {
                        File.Delete(strDestFile);
                        Directory.Delete(Path.GetDirectoryName(strDestFile));
                    }catch{}
                }
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
        }
        /// <summary>
        /// Construct the class instance deviceInfo
        /// </summary>
        protected void ConstructDeviceInfo()
        {
            // Many of the properties read below query the radio. Any exception ends the fill early
            // and is only logged, so callers get _devInfo with the fields set so far and no error.
            try
            {
                _devInfo.ConnectionInfo.Location = RadioProfile.Path;
                _devInfo.Location = RadioProfile.PhysicalLocation;
                _devInfo.DeviceMode = RadioProfile.DeviceMode;
                _devInfo.CompositeDeviceLocation = RadioProfile.UniqueLocation;
                _devInfo.ParentDevInstanceNum = RadioProfile.ParentDevInstanceNum;
                _devInfo.RadioType = RadioProfile.TetraRadioType;
                _devInfo.PID = RadioProfile.PID;
                _devInfo.VID = RadioProfile.VID;
                _devInfo.PreAttached = RadioProfile.PreAttached;
                _devInfo.DevInstanceNum = RadioProfile.DevInstanceNum;
                _devInfo.ParentDevInstanceNum = RadioProfile.ParentDevInstanceNum;
                _devInfo.ActiveTransRadioType = RadioProfile.PairedActiveRadioType;
                _devInfo.CpuID = CpuID;

                ////We needed this to connect between radio profile and USBCommPipe 
                RadioProfile.TetraUID = CpuID;
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, string.Format("CPU ID is: {0}", CpuID));
                }
                _devInfo.TEI = TEI;
                
                _devInfo.UsbHubInstance = RadioProfile.USBHubInstance;
                _devInfo.UsbHubPortNumber = RadioProfile.USBHubPortNumber;
                
                _devInfo.CodeplugVersion = CodeplugVersion;

                _devInfo.ModelNumber = ModelNumber;
                _devInfo.SerialNumber = SerialNumber;
                _devInfo.HomeMCC = (int)HomeMCC;
                _devInfo.HomeMNC = (int)HomeMNC;
                _devInfo.Issi = (int)Issi;
                _devInfo.SoftwareVersion = SoftwareVersion;
                _devInfo.PartionHealthState = PartionHealthState;
                _devInfo.HwID = HwID;
                // A hardware ID without a CPU type record is reported as CPU_TYPE_UNKNOWN instead
                // of failing.
                CPUTypeRecord cpuRecord = TetraUtil.GetCpuTypeConfig(_devInfo.HwID);
                if (cpuRecord == null)
                {
                    _devInfo.CpuType = CPUType.CPU_TYPE_UNKNOWN.ToString();
                }
                else
                {
                    _devInfo.CpuType = cpuRecord.CPUType.ToString();
                }

                uint vendorId = 0;
                uint sizeMap = 0;
                // Flash vendor and ID are queried from the radio on every call; they are not
                // cached like the identity fields.
                GetFlashType(out vendorId, out sizeMap);
                _devInfo.FlashID = sizeMap;
                _devInfo.FlashVID = vendorId;
                _devInfo.ModelNumber = ModelNumber;
                _devInfo.HardwareIdIsValid = RadioProfile.HardwareIdIsValid; 
            }
            catch
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "Error in constructDeviceInfo().");
                return;
            }
        }
        /// <summary>
        /// Return true if the ext Matches the file extension
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="ext"></param>
        /// <returns></returns>
        protected bool IsExtMatch(string filePath, string ext)
        {
            // The whole extension, dot included, is compared without regard to case. Example:
            // "FW.Z19" matches ".z19".
            return (Path.GetExtension(filePath).ToLowerInvariant() == ext.ToLowerInvariant());
        }

        /// <summary>
        /// Overwrite the second part of CP from first part
        /// </summary>
        protected virtual void SynchronizeUserPassword()
        {
            if (DUP == null)
            {
                return;
            }

            if (ARP != null)
            {
                // Copies ARP bytes 8 to 39 into DUP bytes 0 to 31, so ARP must hold at least 40
                // bytes and DUP at least 32.
                Array.Copy(ARP, 8, DUP, 0, 32);
            }
        }
        /// <summary>
        /// Authenticate the keyed radio (CP Authenticate)
        /// </summary>
        /// <exception cref="CCustomException">124</exception>
        protected virtual void AR(byte[] data)
        {
            if (data != null)
            {
                // DUP is replaced with a copy of data before verification, so it holds the new
                // value even when the check fails. Null data skips authentication entirely.
                _devInfo.DUP = data.Clone() as byte[];

                if (!CPAUtil.IsRpMatchUsp(_devInfo.ARP, _devInfo.DUP))
                {
                    throw new CCustomException(CommRC.CP_AUTH_FAIL.ToString(), "Codeplug Authenticate failed!");
                }
            }
        }

        /// <summary>
        /// Deauthenticate the radio (CP Deauthenticate)
        /// </summary>
        protected virtual void DR()
        {
            _devInfo.DUP = null;
            // Clear homeMCC which will re-read in authentication
            _devInfo.HomeMCC = -1;
        }
        
        protected void RetryMethod(Action action)
        {
            int i = 0;
            // With _retryNum = 2 the action runs at most three times. Only a CCustomException
            // whose ErrorID is in NeedRetryExceptionList is retried. Any other exception, or a
            // listed one on the third attempt, is rethrown unchanged.
            while (i <= _retryNum)
            {
                try
                {
                    action();
                    // A retry runs the whole action again from its first step. Anything wrapped
                    // here must therefore tolerate being repeated after a partial run.
                    break;
                }
                catch(Exception ex)
                {
                    CCustomException ccEx = ex as CCustomException;
                    if (ccEx != null)
                    {
                        if (NeedRetryExceptionList.Contains(ccEx.ErrorID) && i < _retryNum)
                        {
                            CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, action.ToString() + "\r\n" + ex.Message + _retryStr);
                            i += 1;
                            continue;
                        }
                    }
                    throw;
                }
            }
        }
        /// <summary>
        /// Dispose all unmanaged resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (_disposed)
            {
                return;
            }

            // The events are released only on an explicit Dispose. From the finalizer they are
            // left to their own finalization.
            if (disposing)
            {
                if (_radioResetEvent != null)
                {
                    _radioResetEvent.Dispose();
                    _radioResetEvent = null;
                }

                if (_cancelSignal != null)
                {
                    _cancelSignal.Dispose();
                    _cancelSignal = null;
                }
            }
            _disposed = true;
        }

        ~TetraBaseSbepSeqManager()
        {
            Dispose(false);
        }

        protected virtual ByteOrder GetByteOrder()
        {            
            // Byte order comes from the CPU type configured for the hardware ID. An unknown ID
            // throws INVALID_HWID, which the ByteOrder property turns into UNKNOWN.
            CPUTypeRecord cpuRecord = TetraUtil.GetCpuTypeConfig(HwID);
            if (cpuRecord == null)
            {                
                throw new CCustomException(CommRC.INVALID_HWID.ToString(), string.Format(CultureInfo.InvariantCulture, "Hardware ID is invalid and can't get CPU type record, HwID={0}", HwID));
            }
            return cpuRecord.ByteOrder;
        }

         
        
        /// <summary>
        /// Compose the unique model number from the model number and the home MCC
        /// </summary>
        /// <param name="modelNumber"></param>
        /// <param name="homeMCC"></param>
        /// <returns></returns>
        protected virtual string ComposeCommonModelNumber(string modelNumber, uint homeMCC)
        {
            // The model is looked up by model number together with the home MCC as a string. A
            // failed lookup is logged with the MCC in hex.
            TetraRadioModelInfo modelInfo = CommConfigManager.Instance.GetModel(modelNumber, MCCConverter.ToString(homeMCC));
            if (modelInfo == null)
            {
                string logMessage = string.Format("Model Number = {0}, HomeMCC= {1:X4}", modelNumber, homeMCC);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(logMessage);
                throw new CCustomException(CommRC.INVALID_PARAM.ToString(), logMessage);
            }
            return modelInfo.UniqueModelNumber;
        }
       
        /// <summary>
        /// Write the codeplug and, if supported, the low level pack to the device.
        /// </summary>
        /// <param name="writePBA"></param>
        /// <param name="serialNumber"></param>
        /// <param name="bResetProgress">Reset progress bar at begining if this value is true</param>
        /// <returns></returns>
        protected PbaObject doWriteDevice(PbaObject writePBA, 
                                                     string serialNumber,
                                                     int startPosition, int endPosition,
                                                     bool bResetProgress = true)
        {
            if (bResetProgress == true)
            {
                ResetProgress();
            }
            
            int cpStartPosition = 0;
            byte[] llp = writePBA.GetLlpData();
            // When both positions are 0, no scope is set for the codeplug and cpStartPosition
            // stays 0.
            if (startPosition != 0 || endPosition != 0)
            {
                if (llp != null)
                {
                    // With an LLP, the codeplug gets the first four fifths of the caller's
                    // progress range and the LLP gets the rest. Example: start 0 and end 100 give
                    // cpStartPosition 80, so the codeplug covers 0-80 and the LLP 80-100.
                    // Multiplying before dividing keeps the fraction under integer arithmetic, so
                    // a range of 20 to 30 splits at 20 + 10 * 4 / 5 = 28.
                    cpStartPosition = startPosition + (endPosition - startPosition) * 4 / 5;
                    SetCurrentScope(startPosition, cpStartPosition);
                }
                else
                {
                    cpStartPosition = endPosition;
                    SetCurrentScope(startPosition, cpStartPosition);
                }                
            }

            //Original dup may be overwritten, so we calculate it first
            List<KeyValuePair<ushort, byte[]>> outputCPBlockList = writePBA.GetCodeplugInFbiBlockList();
            uint inputCPSize = TetraUtil.CalculateCpSize(outputCPBlockList);
            WriteCodeplug(outputCPBlockList, inputCPSize, serialNumber);

            // If radio not support FP partition, then don't do anything about language pack.
            bool bIsFPSupported = false;
            // In force write, FP support is judged from the model number and codeplug version
            // supplied with the image. The radio's own values are not used.
            if (!_forceWrite)
            {
                uint tmpHomeMCC = MCCConverter.DecrypteHomeMcc(HomeMCC);
                bIsFPSupported = CommonFPHelper.IsRadioSupportFP(ComposeCommonModelNumber(ModelNumber, tmpHomeMCC), CodeplugVersion);
            }
            else
            {
                string cpVer = _recoverCPversion;
                bIsFPSupported = CommonFPHelper.IsRadioSupportFP(_recoverModelNumbel, cpVer);
            }

            // The LLP is written only after the codeplug, and only when an LLP was supplied and
            // the target supports FP. Otherwise it is skipped without an error.
            if (llp != null  & bIsFPSupported)
            {
                SetCurrentScope(cpStartPosition, endPosition);
                WriteRadioLLP(llp);
            }

            return writePBA;
        }

        /// <summary>
        /// Waits for radio reset until timeout error is thrown
        /// </summary>
        protected virtual void WaitForRadioReset()
        {
            // Waits up to RP_RESET_TIMEOUT for Instance_DeviceChanged to signal. On a timeout the
            // port status is added to the log for Reliable transports; nothing is thrown.
            if (!_radioResetEvent.WaitOne(TetraCommConstants.RP_RESET_TIMEOUT, false))
            {
               
                TransportLogger.WriteInfo(RadioProfile.Path, "TetraBaseSbepSeqManager.WaitForRadioReset: reset radio timed out");
                
                if ((Transport as TetraCommPipe).Reliable)
                {

                    // Note: When it not machine status, machine status hub ignores the IOCTL but returns STATUS_SUCCESS.
                    USB_CONNECTION_STATUS connectionStatus;
                    if (USBDiagnose.GetUSBPortStatus(RadioProfile.USBHubInstance, RadioProfile.USBHubPortNumber, RadioProfile.Path, out connectionStatus))
                    {
                        string connectStatusCode = USBDiagnose.ConnectionStatusCodeToStr(connectionStatus);                        
                        TransportLogger.WriteInfo(RadioProfile.Path, "Connection Status is: " + connectStatusCode);
                    }
                }
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("TetraBaseSbepSeqManager.WaitForRadioReset: reset radio timed out");
            }
        }
        /// <summary>
        /// TetraPnPMonitor device changed event handler
        /// </summary>
        /// <see cref="Pritatro.Common.Communication.TetraUtility.TetraPnPMonitor">TetraPnPMonitor</see>
        /// <param name="sender">TetraPnPMonitor</param>
        /// <param name="e">PnPEventArgs</param>
        protected virtual void Instance_DeviceChanged(object sender, TetraPnPMsgEventArgs e)
        {
            // Only get new radio mode when target radio is available.
            if (_disposed)
            {
                // Events that arrive after Dispose has released _radioResetEvent are ignored.
                return;
            }
            try
            {
                for (int i = 0; i < e.MsgList.Count; i++)
                {
                    // Only messages for this radio's physical location count. Mode and type are
                    // recorded for every such message, but the waiter is released only when the
                    // radio reappears in CPS, 1007 or 1006 mode.
                    if (e.MsgList[i].PhysicalLocation == RadioProfile.PhysicalLocation)
                    {
                        _switchedRadioMode = e.MsgList[i].DevMode;
                        _switchedRadioType = e.MsgList[i].RadioType;
                        if (e.MsgList[i].DevMode == DeviceMode.DEVICE_MODE_CPS || 
                            e.MsgList[i].DevMode == DeviceMode.DEVICE_MODE_1007 ||
                            e.MsgList[i].DevMode == DeviceMode.DEVICE_MODE_1006)
                        {
                        	_radioResetEvent.Set();
                        	break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so none escape into the PnP monitor's event
                // raise.
                TransportLogger.WriteInfo(RadioProfile.Path, "Exception in TetraBaseSbepSeqManager.Instance_DeviceChanged: " + ex.Message);
            }
        }
        /// <summary>
        /// API to get flash type from the memeory
        /// </summary>
        /// <returns>flash memory recoard</returns>
        /// <exception cref="CommonException">8527 or 4202 or 4008 or 42 or 51 or 52 or 53 or 56 or 57 or 5 or 66 or 67 or 24</exception>
        protected virtual FlashTypeRecord GetFlashTypeConfig()
        {
            FlashTypeRecord parameters = null;
            uint flashID = 0;
            uint vendorID = 0;
            GetFlashType(out vendorID, out flashID);
            foreach (FlashTypeRecord item in CommConfigManager.Instance.FlashTypeConfigTable.RecordsList)
            {
                // The first record matching both flash ID and vendor ID is used; no match throws
                // INVALID_PARAM.
                if (item.FlashID == flashID && item.VenderID == vendorID)
                {
                    parameters = item;
                    break;
                }
            }

            if (parameters == null)
            {
                string message = CommRC.INVALID_PARAM.ToString();
                string counterInfo = string.Format("venderID={0},flashID={1}", vendorID, flashID);
                TransportLogger.WriteInfo(RadioProfile.Path, message + " " + counterInfo + " in GetFlashTypeConfig()");
                throw new CCustomException(CommRC.INVALID_PARAM.ToString(), string.Format("venderID={0},flashID={1}", vendorID, flashID));
            }
            return parameters;
        }

        /// <summary>
        /// Get the flash attributes from the flash type, hardware id and CPU type configuration.
        /// </summary>
        /// <param name="flashAttr"></param>
        /// <returns></returns>
        protected bool GetFlashAttributes(out FlashAttribute flashAttr)
        {
            // The out attributes are zeroed first, so a false return always leaves them at 0. This
            // method returns false on a missing record or any exception and never throws.
            flashAttr.startAddr = 0;
            flashAttr.lastAddr = 0;
            flashAttr.blockSize = 0;
            try
            {
                uint vendorID = 0;
                uint flashID = 0;
                GetFlashType(out vendorID, out flashID);
                FlashTypeRecord flashRecord = null;
                foreach (FlashTypeRecord item in CommConfigManager.Instance.FlashTypeConfigTable.RecordsList)
                {
                    if (item.FlashID == flashID && item.VenderID == vendorID)
                    {
                        flashRecord = item;
                        break;
                    }
                }
                if (flashRecord == null)
                {
                    return false;
                }

                // CPU TYPE and startAddress
                HwIDRecord hwIDConfig = null;
                foreach (HwIDRecord item in CommConfigManager.Instance.HwIDTable.RecordsList)
                {
                    if (item.HwID == HwID)
                    {
                        hwIDConfig = item;
                        break;
                    }
                }
                if (hwIDConfig == null)
                {
                    return false;
                }

                CPUTypeRecord cpuTypeRecord = null;
                foreach (CPUTypeRecord item in CommConfigManager.Instance.CpuTypeConfigTable.RecordsList)
                {
                    if (item.CPUType == hwIDConfig.CPUType)
                    {
                        cpuTypeRecord = item;
                        break;
                    }
                }
                if (cpuTypeRecord == null)
                {
                    return false;
                }

                // lastAddr is one past the end: StartAddress + Size. Example: start 0x10000000 and
                // size 0x02000000 give 0x12000000.
                flashAttr.startAddr = cpuTypeRecord.StartAddress;
                flashAttr.lastAddr = cpuTypeRecord.StartAddress + flashRecord.Size;
                flashAttr.blockSize = flashRecord.BlockSize;
                return true;
            }
            catch(CCustomException ccEx)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ccEx, ccEx.ErrorID);
                return false;
            }catch(Exception ex)
            {
                LogManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error(ex,"Generic Error");
                return false;
            }
        }
        /// <summary>
        /// This method will be overrided if SDK test tool problem solved
        /// </summary>
        /// <returns></returns>
        protected virtual List<MemMapUnit> GetSWFlashRegionSet()
        {
            List<MemMapUnit> rets = new List<MemMapUnit>();
            
            try
            {
                if (MemoryMap.MapDefinition.ContainsKey(TetraCommConstants.MEM_MAP_FW_SECTION) == false)
                {
                    throw new CCustomException(CommRC.INVALID_PARAM.ToString(),
                                string.Format("memory map {0} has the wrong codeplug section definition", MemoryMap.MemMapID));
                }
                // Multi code plug sections
                for (int areaIndex = 0; areaIndex < MemoryMap.MapDefinition[TetraCommConstants.MEM_MAP_FW_SECTION].Count; ++areaIndex)
                {
                    MemMapUnit item = new MemMapUnit();
                    item.Address = MemoryMap.MapDefinition[TetraCommConstants.MEM_MAP_FW_SECTION][areaIndex].Address;
                    item.Size = MemoryMap.MapDefinition[TetraCommConstants.MEM_MAP_FW_SECTION][areaIndex].Size;
                    rets.Add(item);
                }
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                throw;
            }
            
            return rets;
        }
        /// <summary>
        /// This method will be overrided if SDK test tool problem solved
        /// </summary>
        /// <param name="areaName"></param>
        /// <returns></returns>
        protected virtual MemMapUnit GetFlashSingleArea(string areaName)
        {
            MemMapUnit rets = new MemMapUnit();
            
            try
            {
                // The area must be defined exactly once; a missing area or one split into several
                // throws.
                if ( MemoryMap.MapDefinition.ContainsKey(areaName) == false ||
                    MemoryMap.MapDefinition[areaName].Count != 1)
                {
                    throw new CCustomException(CommRC.INVALID_PARAM.ToString(), 
                                string.Format("memory map {0} has the wrong section definition", MemoryMap.MemMapID));
                }

                rets.Address = MemoryMap.MapDefinition[areaName][0].Address;
                rets.Size = MemoryMap.MapDefinition[areaName][0].Size;
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                throw;
            }
            
            return rets;
        }
        /// <summary>
        /// This method will be overrided if 
        /// 1. SDK test tool problem solved, 
        /// 2. CPS/RDT use same seq manager and config CP region from UI?), 
        /// 3. CPS/RDT do not use same seq manager, since CPS should always use entire region for previous reason.
        /// </summary>
        /// <returns>Byte order return byte order information</returns>
        protected virtual MemMapUnit GetEntireFlashRegion()
        {
            MemMapUnit rets = new MemMapUnit();
            CPUTypeRecord parameters = TetraUtil.GetCpuTypeConfig(this.HwID);
            if (parameters == null)
            {
                throw new CCustomException(CommRC.INVALID_HWID.ToString(), string.Format(CultureInfo.InvariantCulture, "Hardware ID is invalid and can't get CPU type record, HwID={0}", HwID));
            }
            // The start address comes from the CPU type of the hardware ID and the size from the
            // flash type; either lookup failing throws.
            rets.Address = parameters.StartAddress;
            FlashTypeRecord flashRecord = GetFlashTypeConfig();
            rets.Size = flashRecord.Size;
            return rets;
        }
        /// <summary>
        /// This method will be overrided if SDK test tool problem solved. 
        /// </summary>
        /// <param name="flashSectionSet"></param>
        /// <returns>Flash section Set</returns>
        protected virtual List<MemMapUnit> GetFlashRegionSet(List<string> flashSectionSet)
        {
            List<MemMapUnit> rets = new List<MemMapUnit>();
            rets.Clear();

            try
            {
                // A null list throws; an empty list yields no regions.
                if (flashSectionSet == null)
                {
                    throw new CCustomException(CommRC.INVALID_PARAM.ToString(), 
                                "flash section name is empty");
                }

                MemMapRecord mapConfig = MemoryMap;
                foreach(string sectionName in flashSectionSet)
                {
                    if (sectionName == TetraCommConstants.MEM_REGION_CODEPLUG)
                    {
                        rets.Add(GetFlashSingleArea(TetraCommConstants.MEM_MAP_CP_SECTION));
                    }
                    else if (sectionName == TetraCommConstants.MEM_REGION_SOFTWARE)
                    {
                        rets.AddRange(GetSWFlashRegionSet());
                    }
                    else if (sectionName == TetraCommConstants.MEM_REGION_ENTIRE)
                    {
                        // ENTIRE replaces everything collected so far and ends the scan, so it
                        // wins wherever it appears in the list. Unrecognised names are ignored.
                        rets.Clear();
                        rets.Add(GetEntireFlashRegion());
                        break;
                    }
                }
            }
            catch (CCustomException ex)
            {
            	
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                throw;
            }
            
            return rets;
        }

        private void _EraseFlash(string address, uint size, ProgressStatus status = ProgressStatus.PROG_CODEPLUG_ERASE)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (string.IsNullOrEmpty(address) || _transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            IncreaseProgress(0d, status);

            uint startAddress = Convert.ToUInt32(address);
            // check memory map
            if (rc == CommRC.NO_ERROR)
            {
                // The range goes out as start and end address, with end = start + size, and the
                // erase command that follows uses it.
                SBEPSetEraseRange setMem = new SBEPSetEraseRange(_transport as CommunicationPipe.ICommunicationPipe, startAddress, startAddress + size);
                setMem.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(setMem.OperationResult);
            }
           
            if (rc == CommRC.NO_ERROR)
            {
                SBEPEraseFlash eraseFlash = new SBEPEraseFlash(_transport as CommunicationPipe.ICommunicationPipe);
                eraseFlash.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(eraseFlash.OperationResult);
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in _EraseFlash(string address, uint size)");
                }
                throw new CCustomException(rc.ToString());
            }
        }

        protected virtual void EraseFromTo(string from, string to)
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseSbepSeqManager.EraseFromTo");
            try
            {
                uint nFromAddr = Convert.ToUInt32(from);
                uint nToAddr = Convert.ToUInt32(to);
            }
            catch (Exception ex)
            {
                throw new CCustomException(CommRC.INVALID_INPUT_PARAM.ToString(), "Invalid input address", ex);
            }

            try
            {
                // Addresses are decimal strings, and the end address is exclusive: the erased size
                // is to - from. Example: from "4096" to "8192" erases 4096 bytes.
                DoEraseFlash(from, Convert.ToUInt32(to) - Convert.ToUInt32(from), ProgressStatus.PROG_CODEPLUG_ERASE);
            }
            catch (CCustomException ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME)
                        .Performance("AbsCOMPortRadio.EraseFromTo", "");
            }
        }

        /// <summary>
        /// Build the pack list to be written from the selected language packs, the packs in the firmware file and the packs in the radio.
        /// </summary>
        /// <param name="langPackData">selected language packs</param>
        /// <param name="toFwFilePathName">file path for the fw package</param>
        /// <param name="allPacks">all known packs</param>
        /// <param name="constructPacks">packs to be written</param>
        protected void ConstructRadioPacks(LanguagePackData langPackData, string toFwFilePathName, out List<PackHeader> allPacks, out List<PackHeader> constructPacks)
        {
            List<PackHeader> radioPacks = new List<PackHeader>();
            List<PackHeader> filePacks = null;
            allPacks = null;
            constructPacks = null;
            uint modelType = 0;
            PackHeader packItem = null;
            List<PackHeader> selectedPacks = new List<PackHeader>();
            foreach (TetraLanguagePackInfo item in langPackData.LanguagePacks)
            {
                if (item != null)
                {
                    packItem = new PackHeader();
                    packItem.compareID = (uint)Convert.ToInt32(item.PackID, CultureInfo.InvariantCulture);
                    packItem.type = item.PackType;
                    packItem.imageName = item.PackFilePath;
                    selectedPacks.Add(packItem);
                }
            }

            try
            {
                // ModelType may throw when the radio cannot supply it. 0 is then passed on, which
                // the FP helpers take to mean no supported model.
                modelType = ModelType;
            }
            catch (Exception)
            {
                modelType = 0;
            }

            if (ByteOrder == ByteOrder.BYTE_ORDER_UNKNOWN)
            {
                throw new CCustomException(CommRC.INVALID_BYTE_ORDER.ToString());
            }

            CommonFPHelper.ReadFlashPacksFromFile(toFwFilePathName, out filePacks, SoftwareVersion, ByteOrder, modelType, HwID, HwConfigString);
            // Radio packs are read only when the firmware file provides none, so file packs take
            // precedence. Otherwise radioPacks stays empty for the merge.
            if (filePacks.Count == 0)
            {
                ReadRadioLPHeader(out radioPacks);
            }
            CommonFPHelper.MergePackHeaders(radioPacks, filePacks, out allPacks);
            constructPacks = CommonFPHelper.ConstructPackList(selectedPacks, allPacks);
            // A null construct list skips validation and is returned as null.
            if (constructPacks != null)
            {
                if (!CanWriteLanguagePacks(constructPacks, allPacks, toFwFilePathName, SoftwareVersion, modelType))
                {
                    throw new CCustomException(CommRC.INVALID_LANGUAGE_PACK.ToString());
                }
            }
        }

        /// <summary>
        /// Write the given language packs into the radio. In force write mode the recover parameters are used.
        /// </summary>
        /// <param name="packs">packs to be written</param>
        /// <param name="toFwPath">file path for the fw package</param>
        protected void doWriteLanguagePacks(List<PackHeader> packs, string toFwPath, int startPosition, int endPosition, bool bResetProgress = true)
        {
            UtilityMethods.CheckIfParameterIsNull(packs, CommonErrorCode.ARGUMENT_IS_NULL);
            FDTParams fdtParams = new FDTParams();
            // Unlike WriteLanguagePacks, this keeps the current progress bar and writes within
            // startPosition to endPosition.
            if (!_forceWrite)
            {
                WriteRadioLP(packs, toFwPath, null, startPosition, endPosition, false);
                return;
            }

            TetraRadioModelInfo model = CommConfigManager.Instance.GetModel(_recoverModelNumbel);
            if (model == null)
            {
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "model type is null!");
            }
            fdtParams.cpVersion = _recoverCPversion;
            fdtParams.modelType = (ushort)Convert.ToUInt32(model.ModelType);
            fdtParams.uniqueModelNumber = _recoverModelNumbel;
            fdtParams.serialNumber = _recoverSerialNumber;
            WriteRadioLP(packs, toFwPath, fdtParams, startPosition, endPosition, false);
        }

        #endregion

        #region Protected operation with connected radio

         /// <summary>
        /// Prepare the device for reading the flash memory.
        /// </summary>
        /// <exception cref="CCustomException">901 or 4601</exception>
        /// <exception cref="CommonException">4001 or 4307 or 4308</exception>
        protected void DoBeginReadImage(bool useCompress)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR && _transport == null)
            {
                rc = CommRC.INVALID_PARAM;
            }

            if (rc == CommRC.NO_ERROR)
            {
                // Flash memory is selected before the compression mode is set; DoEndReadImage
                // undoes both.
                SBEPSetMemoryType memType = new SBEPSetMemoryType(_transport as CommunicationPipe.ICommunicationPipe, MEMORY_TYPE.MEMORY_TYPE_FLASH);
                memType.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(memType.OperationResult);
            }

            if (rc == CommRC.NO_ERROR)
            {
                SBEPCompressReadData cmptReadDate = new SBEPCompressReadData(_transport as CommunicationPipe.ICommunicationPipe, useCompress);
                cmptReadDate.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(cmptReadDate.OperationResult);
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in BeginReadImage()");
                }
                throw new CCustomException(rc.ToString());
            }
        }

        /// <summary>
        /// End session, must setting the memory type to [255] to read the embeded EE data.
        /// </summary>
        protected void DoEndReadImage(bool useCompress)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR && _transport == null)
            {
                rc = CommRC.INVALID_PARAM;
            }

            // Both end commands are sent before any error is raised, and the first non-success
            // code is the one thrown.
            SBEPSetMemoryType memType = new SBEPSetMemoryType(_transport as CommunicationPipe.ICommunicationPipe, MEMORY_TYPE.MEMORY_TYPE_COUNT); 
            memType.ExecuteMessage();
            if (rc == CommRC.NO_ERROR)
            {
                rc = SbepOpResultToCommRC.Covert(memType.OperationResult);
            }

            if (useCompress)
            {
                SBEPCompressReadData cmptReadDate = new SBEPCompressReadData(_transport as CommunicationPipe.ICommunicationPipe, false);
                cmptReadDate.ExecuteMessage();
                if (rc == CommRC.NO_ERROR)
                {
                    rc = SbepOpResultToCommRC.Covert(cmptReadDate.OperationResult);
                }                
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in EndReadImage()");
                }
                throw new CCustomException(rc.ToString());
            }
        }
        /// <summary>
        /// Read Tetra Flash from the connected device
        /// </summary>
        /// <param name="address">(input) start address of the read back the memory of the connected radio</param>
        /// <param name="size">(input) number of bytes read back from the connected radio</param>
        /// <param name="useCompress">(input) true if compress data</param>
        /// <param name="bUpdateProgress">(input) true if send progress notifies</param>
        /// <param name="status">(input) reading flash status</param>
        /// <returns>MemoryImage</returns>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">4001 or 4307 or 4308 or 25 or 901 or 224 or 209 or 212</exception>        
        protected MemoryImage DoFastReadImage(string address, uint size, bool useCompress, bool bUpdateProgress, ProgressStatus status)
        {
            CommRC rc = CommRC.NO_ERROR;
            MemoryImage image = new MemoryImage();
            if (rc == CommRC.NO_ERROR)
            {
                if (string.IsNullOrEmpty(address) || size == 0 || _transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            double currentProgress = CurrentProgress;
            if (bUpdateProgress)
            {
                IncreaseProgress(0, status);
            }

            if (rc == CommRC.NO_ERROR)
            {
                
                uint nBytes = size;
                uint readAddr = Convert.ToUInt32(address);
                double nMaxSize = nBytes / TetraCommConstants.MAX_READ_SIZE;
                bool bCalProcess = true;
                
                // Per-chunk progress is reported only when at least one full MAX_READ_SIZE chunk
                // is read, so nMaxSize is at least 1 when divided by. A smaller read only sends
                // the status updates before and after the loop.
                bool bIsMaxInterval = nBytes >= TetraCommConstants.MAX_READ_SIZE;
                while (nBytes > 0)
                {
                    // CloseSession sets _bCancelIO, so the read stops between chunks. CancelSignal
                    // then releases a thread waiting in WaitForCancelReading.
                    if (_bCancelIO == true) // Cancel
                    {
                        rc = CommRC.READ_CANCEL;
                        // FLAG_start_readback, now the UI can't get the signal
                        //let the thread waiting for signal get the signal.
                        CancelSignal.Set();
                        break;
                    }

                    uint nLengh = (nBytes > TetraCommConstants.MAX_READ_SIZE) ? TetraCommConstants.MAX_READ_SIZE : nBytes;

                    // The read size is sent before the first chunk and again before a short final
                    // chunk; full chunks in between reuse the size already set. Example: a read of
                    // 2.5 x MAX_READ_SIZE bytes sends the size command before the first and third
                    // reads only.
                    bool isNeedSetReadDataSize = false;
                    if (bCalProcess)
                    {
                        isNeedSetReadDataSize = true;
                        bCalProcess = false;
                    }
                    if (nLengh != TetraCommConstants.MAX_READ_SIZE)
                    {
                        isNeedSetReadDataSize = true;
                    }
                    
                    if (isNeedSetReadDataSize)
                    {
                        SBEPSetReadDataSize readBytesSize = new SBEPSetReadDataSize(_transport as CommunicationPipe.ICommunicationPipe, (ushort)nLengh);
                        readBytesSize.ExecuteMessage();
                        rc = SbepOpResultToCommRC.Covert(readBytesSize.OperationResult);
                        if (rc != CommRC.NO_ERROR)
                        {
                            break;
                        }
                    }

                    // Read data from device
                    SBEPReadData readData = new SBEPReadData(_transport as CommunicationPipe.ICommunicationPipe, readAddr, (ushort)nLengh);
                    readData.ExecuteMessage();
                    rc = SbepOpResultToCommRC.Covert(readData.OperationResult);
                    if (rc != CommRC.NO_ERROR)
                    {
                        break;
                    }
                    if (readData.ReceivedData.Length == 0)
                    {
                        rc = CommRC.SBEP_NO_DATA;
                        break;
                    }
                    // With compression, dataLength goes in as the received size and comes back as
                    // the decompressed size. In both cases it must equal the requested chunk
                    // length, or the read stops with INVALID_OFFSET.
                    uint dataLength = (uint)readData.ReceivedData.Length;
                    if (useCompress == true)
                    {
                        byte[] outData = new byte[nLengh];
                        FastLZWrapper.DataDecompress(readData.ReceivedData, outData, ref dataLength);
                        FlashMemoryUnit mUnit = new FlashMemoryUnit();
                        mUnit.ChargeUnit(readAddr.ToString(), outData, 0, 1);
                        image.AddItem(mUnit);
                    }
                    else
                    {
                        FlashMemoryUnit mUnit = new FlashMemoryUnit();
                        mUnit.ChargeUnit(readAddr.ToString(), readData.ReceivedData, 0, 1);
                        image.AddItem(mUnit);
                    }
                    if (dataLength != nLengh)
                    {
                        rc = CommRC.INVALID_OFFSET;
                        break;
                    }
                    // Address and remaining count advance by dataLength, which equals nLengh at
                    // this point.
                    readAddr += dataLength;
                    nBytes -= dataLength;

                    // Update progress bar
                    if (bIsMaxInterval && bUpdateProgress)
                    {
                        IncreaseProgress(1 / nMaxSize, status);
                    }
                }
            }

            // A codeplug read closes with PROG_CP_DONE; other reads repeat their own status to
            // close the step.
            if (status == ProgressStatus.PROG_CP_NAME && bUpdateProgress)
            {
                IncreaseProgress(0, ProgressStatus.PROG_CP_DONE);
            }
            else if (bUpdateProgress)
            {
                IncreaseProgress(0, status);
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " inFastReadImage, address=" + address + " size=" + size.ToString());
                }
                throw new CCustomException(rc.ToString());
            }
            return image;
        }

        /// <summary>
        /// Read DataBlock(image) from the connected device
        /// </summary>
        /// <param name="image">(input) return the memory image of the connected radio</param>
        /// <param name="address">(input) start address of the read back the memory of the connected radio</param>
        /// <param name="size">(input) number of bytes read back from the connected radio</param>
        /// <param name="useCompress">(input) true if compress data</param>
        /// <param name="bUpdateProgress">(input) true if send progress notifies</param>
        /// <param name="status">(input) reading flash status</param>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">4001 or 4307 or 4308 or 25 or 901 or 224 or 209 or 212</exception>
        protected void DoFastReadImage(MemoryImage image, string address, uint size, double startProgress, double endProgress, bool useCompress, bool bUpdateProgress, ProgressStatus status)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (string.IsNullOrEmpty(address) || size == 0 || _transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            if (bUpdateProgress)
            {
                IncreaseProgress(0, status);
            }

            if (rc == CommRC.NO_ERROR)
            {
                uint nBytesToSend = size;
                uint readAddr = Convert.ToUInt32(address);
                double maxLength = nBytesToSend / TetraCommConstants.MAX_READ_SIZE;
                bool bAccumulateProgress = true;

                // If maxLength and min length both 0, this exception will be caugh failure and abnormial void
                if (maxLength == 0)
                {
                    // A read shorter than one MAX_READ_SIZE chunk makes maxLength 0. It is forced
                    // to 1 so nothing divides by zero, and no progress is accumulated for such a
                    // read.
                    maxLength = 1;
                    bAccumulateProgress = false;
                }

                bool bCalProcess = true;
                while (nBytesToSend > 0)
                {
                    if (_bCancelIO == true) // Cancel
                    {
                        rc = CommRC.READ_CANCEL;
                        // FLAG_start_readback, now the UI can't get the signal
                        //let the thread waiting for signal get the signal.
                        CancelSignal.Set();
                        break;
                    }

                    uint nLengh = (nBytesToSend > TetraCommConstants.MAX_READ_SIZE) ? TetraCommConstants.MAX_READ_SIZE : nBytesToSend;

                    bool isNeedSetReadDataSize = false;
                    if (bCalProcess)
                    {
                        isNeedSetReadDataSize = true;
                        bCalProcess = false;
                    }
                    if (nLengh != TetraCommConstants.MAX_READ_SIZE)
                    {
                        isNeedSetReadDataSize = true;
                    }
                    
                    if (isNeedSetReadDataSize)
                    {
                        SBEPSetReadDataSize readBytesSize = new SBEPSetReadDataSize(_transport  as CommunicationPipe.ICommunicationPipe, (ushort)nLengh);
                        readBytesSize.ExecuteMessage();
                        rc = SbepOpResultToCommRC.Covert(readBytesSize.OperationResult);
                        if (rc != CommRC.NO_ERROR)
                        {
                            break;
                        }
                    }

                    // Read data from device
                    SBEPReadData readData = new SBEPReadData(_transport as CommunicationPipe.ICommunicationPipe, readAddr, (ushort)nLengh);
                    readData.ExecuteMessage();
                    rc = SbepOpResultToCommRC.Covert(readData.OperationResult);
                    if (rc != CommRC.NO_ERROR)
                    {
                        break;
                    }
                    if (readData.ReceivedData.Length == 0)
                    {
                        rc = CommRC.SBEP_NO_DATA;
                        break;
                    }
                    uint dataLength = (uint)readData.ReceivedData.Length; // Length of checksum
                    if (useCompress == true)
                    {
                        byte[] outData = new byte[nLengh];
                        FastLZWrapper.DataDecompress(readData.ReceivedData, outData, ref dataLength);
                        FlashMemoryUnit mUnit = new FlashMemoryUnit();
                        mUnit.ChargeUnit(readAddr.ToString(), outData, 0, 1);
                        image.AddItem(mUnit);
                    }
                    else
                    {
                        FlashMemoryUnit mUnit = new FlashMemoryUnit();
                        mUnit.ChargeUnit(readAddr.ToString(), readData.ReceivedData, 0, 1);
                        image.AddItem(mUnit);
                    }
                    if (dataLength != nLengh)
                    {
                        rc = CommRC.INVALID_OFFSET;
                        break;
                    }
                    readAddr += dataLength;
                    nBytesToSend -= dataLength;

                    // Update progress bar
                    if (bUpdateProgress )
                    {
                        if (bAccumulateProgress)
                        {
                            // Each chunk adds an equal share of the caller's range. Example:
                            // startProgress 10, endProgress 50 and a read of four full chunks add
                            // (1 / 4) * 40 = 10 per chunk.
                            double pro = (1 / maxLength) * (endProgress - startProgress);
                            IncreaseProgress(pro, status);
                        }
                        
                    }
                }
            }

            if (status == ProgressStatus.PROG_CP_NAME && bUpdateProgress)
            {
                IncreaseProgress(0, ProgressStatus.PROG_CP_DONE);
            }
            else if (bUpdateProgress)
            {
                IncreaseProgress(0, status);
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " inFastReadImage, address=" + address + " size=" + size.ToString());
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in FastReadImage(MemoryImage image, string address, uint size, double startProgress, double endProgress)");
                }
                throw new CCustomException(rc.ToString());
            }
        }

        /// <summary>
        /// Read DataBlock(image) from the connected device
        /// </summary>
        /// <param name="image">(input) return the memory image of the connected radio</param>
        /// <param name="address">(input) start address of the read back the memory of the connected radio</param>
        /// <param name="size">(input) number of bytes read back from the connected radio</param>
        /// <param name="bUpdateProgress">(input) true if send progress notifies</param>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">4001 or 4307 or 4308 or 25 or 901 or 224 or 209 or 212</exception>
        protected void ReadImage(MemoryImage image, string address, uint size, double startProgress, double endProgress, bool bUpdateProgress)
        {
            try
            {
                CommRC rc = CommRC.NO_ERROR;
                if (image == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }

                if (rc == CommRC.NO_ERROR)
                {
                    if (string.IsNullOrEmpty(address) || size == 0 || _transport == null)
                    {
                        rc = CommRC.INVALID_PARAM;
                    }
                }

                // DoEndReadImage runs in the finally even when the read throws. The memory type is
                // therefore set back, and compressed reads are switched off, after every attempt.
                DoBeginReadImage(_devInfo.UseCompress);
                DoFastReadImage(image, address, size, startProgress, endProgress, _devInfo.UseCompress, bUpdateProgress, ProgressStatus.PROG_READ_INFO);
                if (rc != CommRC.NO_ERROR)
                {
                    if (_transport != null)
                    {
                        TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in ReadImage(MemoryImage image, string address, uint size, double startProgress, double endProgress)");
                    }
                    throw new CCustomException(rc.ToString());
                }
            }
            finally
            {
                DoEndReadImage(_devInfo.UseCompress);
            }
        }

        /// <summary>
        /// Read DataBlock(image) from the connected device
        /// </summary>
        /// <param name="address">(input) start address of the read back the memory of the connected radio</param>
        /// <param name="size">(input) number of bytes read back from the connected radio</param>
        /// <returns>MemoryImage</returns>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">4001 or 4307 or 4308 or 25 or 901 or 224 or 209 or 212</exception>

        protected MemoryImage DoReadImage(string address, uint size, bool useCompress, bool bUpdateProgress = true, ProgressStatus status = ProgressStatus.PROG_READ_INFO)
        {
            try
            {
                CommRC rc = CommRC.NO_ERROR;
                if (rc == CommRC.NO_ERROR)
                {
                    if (string.IsNullOrEmpty(address) || size == 0 || _transport == null)
                    {
                        rc = CommRC.INVALID_PARAM;
                    }
                }

                // The begin and end commands bracket the read; the finally below always sends the
                // end sequence.
                DoBeginReadImage(useCompress);

                MemoryImage returnImage = DoFastReadImage(address, size, useCompress, bUpdateProgress, status);
                if (rc != CommRC.NO_ERROR)
                {
                    if (_transport != null)
                    {
                        TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in ReadImage(string address, uint size)");
                    }
                    throw new CCustomException(rc.ToString());
                }

                return returnImage;
            }
            finally
            {
                DoEndReadImage(useCompress);
            }
        }

        /// <summary>
        /// Write Tetra Flash to the connected device
        /// </summary>
        /// <param name="image">(input) The memory image of the device to flash</param>
        /// <exception cref="CCustomException">205 or 124</exception>
        /// <exception cref="CommonException">4001 or 4307 or 4308 or 2 or 3 or 25 or 42 or 212 or 206 or 222 or 204 or 901 or 209 or 210 or 224 or 231 or 222 or 207 or 208</exception>
        protected void DoWriteImage(MemoryImage image, bool useCompress, bool bUpdateProgress = true, ProgressStatus status = ProgressStatus.PROG_WR_INFO)
        {
            CommRC rc = CommRC.NO_ERROR;

            if (rc == CommRC.NO_ERROR)
            {
                if (image == null || _transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                if (!image.IsGood() || image.Count == 0)
                {
                    rc = CommRC.INVALID_MEMORY_IMAGE;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                // Only the first unit's type is checked.
                if (!(image[0] is FlashMemoryUnit))
                {
                    rc = CommRC.INVALID_MEMORY_IMAGE;
                }
            }
            if (bUpdateProgress)
            {
                IncreaseProgress(0, status);
            }
            
            if (rc == CommRC.NO_ERROR)
            {
                // The radio is driven in this order: set the decompress mode, select flash memory,
                // send the data chunks, send a zero-length write after the last chunk, switch
                // decompression off, then set memory type MEMORY_TYPE_COUNT. The final memory type
                // command is also sent when a setup step or the end marker reported an error, and
                // the first error code is the one thrown.
                SBEPDecompressData compressMode = new SBEPDecompressData(_transport as CommunicationPipe.ICommunicationPipe, useCompress);
                compressMode.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(compressMode.OperationResult);
            }

            if (rc == CommRC.NO_ERROR)
            {
                SBEPSetMemoryType memType = new SBEPSetMemoryType(_transport as CommunicationPipe.ICommunicationPipe, MEMORY_TYPE.MEMORY_TYPE_FLASH);                
                memType.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(memType.OperationResult);
            }

            // Updating Progress
            uint nSizeSum = 0;
            for (int index = 0; index < image.Count; ++index)
            {
                IMemoryUnit unit = image[index];
                nSizeSum += unit.Size;
            }
            // Progress advances by 1 / nMaxLength per chunk, and only when the image holds at
            // least one full MAX_WRITE_SIZE chunk, so nMaxLength is at least 1 whenever it is
            // divided by.
            double nMaxLength = nSizeSum / TetraCommConstants.MAX_WRITE_SIZE;
            // 0xFFFFFFFF stands for "nothing written" and suppresses the end marker below.
            uint nLastWriteAddr = 0xFFFFFFFF;
            bool bIsMaxBlock = nSizeSum >= TetraCommConstants.MAX_WRITE_SIZE;

            // Transfer data
            if (rc == CommRC.NO_ERROR)
            {
                for (int index = 0; index < image.Count; ++index)
                {
                    IMemoryUnit unit = image[index];
                    uint size = unit.Size;
                    uint address = Convert.ToUInt32(unit.Address);
                    uint onceWriteOffset = 0; // Temporary storage already writed size in the current unit  
                    // Each unit is cut into chunks of at most MAX_WRITE_SIZE. Example: a unit of
                    // 2.5 x MAX_WRITE_SIZE bytes at address A goes out as chunks at A, A + MAX and
                    // A + 2 x MAX, the last one half size. The end marker then goes to A + 2.5 x
                    // MAX.
                    while (size > 0)
                    {
                        // Using size to temporary storage retrieve remaining size in the current unit
                        uint len = (size > TetraCommConstants.MAX_WRITE_SIZE) ? TetraCommConstants.MAX_WRITE_SIZE : size;
                        uint retLength = len;

                        // Last write address should jump to this address which begin to write the FLASH(should be all FF) 
                        // after writing all image data.
                        nLastWriteAddr = address + retLength;

                        byte[] bytes = new byte[len];
                        Array.Copy(unit.Data, onceWriteOffset, bytes, 0, len);
                        // Doing compress
                        if (useCompress == true)
                        {
                            // Compression works in a MAX_COMPRESS_WRITE_SIZE buffer. retLength
                            // goes in as the raw length and comes back as the compressed length,
                            // and only that many bytes are sent.
                            byte[] compressed = new byte[TetraCommConstants.MAX_COMPRESS_WRITE_SIZE];
                            FastLZWrapper.DataCompress(bytes, compressed, ref retLength);
                            bytes = new byte[retLength];
                            Array.Copy(compressed, bytes, retLength);
                        }

                        SBEPWriteData write = new SBEPWriteData(_transport as CommunicationPipe.ICommunicationPipe, address, bytes);
                        write.ExecuteMessage();
                        rc = SbepOpResultToCommRC.Covert(write.OperationResult);
                        if (rc != CommRC.NO_ERROR)
                        {
                            throw new CCustomException(rc.ToString());
                        }
                        address += len;  // SDK compatible, SDK adds the write size rather than the length after compress
                        onceWriteOffset += len; //Add address and offset with writed size
                        size -= len; // Update remain length
                        if (bUpdateProgress && bIsMaxBlock)
                        {
                            IncreaseProgress(1 / nMaxLength, status);
                        }
                    }
                }
            }

            // Mark the end of the FLASH
            if (rc == CommRC.NO_ERROR && nLastWriteAddr != 0xFFFFFFFF) //rely on processorhandle internal state.
            {
                // nLastWriteAddr is the end of the last unit in image order, which is not
                // necessarily the highest address written.
                SBEPWriteData write = new SBEPWriteData(_transport as CommunicationPipe.ICommunicationPipe, nLastWriteAddr, new byte[0]);
                write.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(write.OperationResult);
            }

            if (useCompress)
            {
                SBEPDecompressData compressMode = new SBEPDecompressData(_transport as CommunicationPipe.ICommunicationPipe, false);
                compressMode.ExecuteMessage();
                if (rc == CommRC.NO_ERROR)
                {
                    rc = SbepOpResultToCommRC.Covert(compressMode.OperationResult);
                }
            }
            
            SBEPSetMemoryType memType2 = new SBEPSetMemoryType(_transport as CommunicationPipe.ICommunicationPipe, MEMORY_TYPE.MEMORY_TYPE_COUNT);
            memType2.ExecuteMessage();
            if (rc == CommRC.NO_ERROR)
            {
                rc = SbepOpResultToCommRC.Covert(memType2.OperationResult);
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in WriteImage(MemoryImage image)");
                }
                throw new CCustomException(rc.ToString());
            }
            if (bUpdateProgress)
            {
                // Completion is reported with the matching DONE status where one exists.
                UpdateToFinalStatus(status);
            }
        }

        /// <summary>
        /// Erase a Flash to the connected device
        /// </summary>
        /// <param name="image">(input) The memory image of the device to erase</param>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">2 or 4001 or 4307 or 4308</exception>
        protected void DoEraseImage(MemoryImage image, ProgressStatus status = ProgressStatus.PROG_CODEPLUG_ERASE)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (image == null || _transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                if (!image.IsGood() || image.Count == 0)
                {
                    rc = CommRC.INVALID_MEMORY_IMAGE;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                if (!(image[0] is FlashMemoryUnit))
                {
                    rc = CommRC.INVALID_MEMORY_IMAGE;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                for (int index = 0; index < image.Count; ++index)
                {
                    IMemoryUnit unit = image[index];
                    // Each unit is erased through DoEraseFlash, so large units are split into
                    // MAX_ERASE_SIZE pieces.
                    DoEraseFlash(unit.Address, unit.Size, status);
                }
            }

            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in EraseImage(MemoryImage image)");
                }
                throw new CCustomException(rc.ToString());
            }

            // Add Progress finishing status in order to execute the specified continue action 
            if (status == ProgressStatus.PROG_AUTHENTICATION)
            {
                IncreaseProgress(0, ProgressStatus.PROG_AUTHENTICATION_DONE);
            }
        }

        /// <summary>
        /// Get the flash type from the connected device
        /// </summary>
        /// <param name="venderID">(output) Flash vender id</param>
        /// <param name="flashID">(output) Flash id</param>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">42 or 4008 or 5</exception>
        protected void DoGetFlashType(out uint venderID, out uint flashID)
        {
            CommRC rc = CommRC.NO_ERROR;
            venderID = 0;
            flashID = 0;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                SBEPFlashType flash = new SBEPFlashType(_transport as CommunicationPipe.ICommunicationPipe);
                flash.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(flash.OperationResult);
                // Vendor ID and flash ID stay 0 unless the command succeeds.
                if (rc == CommRC.NO_ERROR)
                {
                    venderID = flash.FlashVID;
                    flashID = flash.FlashPID;
                }
            }
            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in GetFlashType(out uint venderID, out uint flashID)");
                }
                throw new CCustomException(rc.ToString());
            }
        }

        /// <summary>
        /// Get all hardware id in the device
        /// </summary>
        /// <returns>the hardware id config list form device</returns>
        /// <exception cref="CCustomException">205 or 67 or 3 or 4 or 1014 or 1016 or 8 or 24</exception>
        /// <exception cref="CommonException">124 or 2 or 25 or 42 or 5 or 66 or 57 or 4008 or 51 or 52 or 53 or 56</exception>
        protected IList<HwConfigSection> DoGetHwConfig()
        {
            List<HwConfigSection> ret = new List<HwConfigSection>();
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }
            if(rc == CommRC.NO_ERROR)
            {
                SBEPReadHwConfig hwCfg = new SBEPReadHwConfig(_transport as CommunicationPipe.ICommunicationPipe, (ushort)1000);
                hwCfg.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(hwCfg.OperationResult);
                if (rc == CommRC.NO_ERROR)
                {
                    byte[] tmpData = new byte[hwCfg.Data.Length + 2];
                    tmpData[tmpData.Length - 1] = 0;
                    tmpData[tmpData.Length - 2] = 0;
                    Array.Copy(hwCfg.Data, tmpData, hwCfg.Data.Length);
                    int index = 0;
                    // The reply is a run of sections, each made of a type byte, a length byte and
                    // that many value bytes, and it ends at a pair of zero bytes. The two zero
                    // bytes appended above give a terminator when the last section ends exactly at
                    // the end of the reply. Example: 00 02 12 34 00 00 yields one section of type
                    // 0 whose value 0x1234 is stored as "4660".
                    while (tmpData[index] != 0x00 || tmpData[index + 1] != 0x00)
                    {
                        HwConfigSection section = new HwConfigSection();
                        section.SectionType = tmpData[index];
                        int len = tmpData[index + 1];
                        // The value is decoded into a ulong, so a section longer than eight bytes
                        // cannot be held and is classed as an invalid message.
                        if (len > sizeof(ulong))
                        {
                            rc = CommRC.SBEP_INVALID_MSG;
                            break;
                        }
                        byte[] tmpBuf = new byte[sizeof(ulong)];
                        section.RawData = new byte[len];
                        Array.Copy(tmpData, index + sizeof(ushort), tmpBuf, 0, len);
                        Array.Copy(tmpData, index + sizeof(ushort), section.RawData, 0, len);
                        // Value bytes arrive most significant first. Reversing the first len bytes
                        // of the zeroed eight-byte buffer puts them in the little-endian order
                        // BitConverter reads on this platform, and the unused upper bytes stay
                        // zero. Example: 12 34 becomes 34 12 00 00 00 00 00 00, which reads as
                        // 0x1234.
                        Array.Reverse(tmpBuf, 0, len);
                        ulong tmp = BitConverter.ToUInt64(tmpBuf, 0);
                        section.Value = tmp.ToString();
                        index += len + sizeof(ushort);
                        ret.Add(section);
                    }//while
                }
                else if (rc == CommRC.SBEP_INVALID_COMMAND)
                {
                    // Radios that don't know the hardware configuration command answer
                    // SBEP_INVALID_COMMAND. In that case the older hardware ID command is used,
                    // and its single value is reported as section type 0, the type ReadHwConfig
                    // looks up.
                    SBEPGetHwID getHwIDCmd = new SBEPGetHwID(_transport as CommunicationPipe.ICommunicationPipe);
                    getHwIDCmd.ExecuteMessage();
                    rc = SbepOpResultToCommRC.Covert(getHwIDCmd.OperationResult);
                    if (rc != CommRC.NO_ERROR)
                    {
                        throw new CCustomException(rc.ToString());
                    }
                    HwConfigSection section = new HwConfigSection();
                    section.SectionType = 0; // Hardware ID config section
                    section.Value = getHwIDCmd.HwID.ToString();
                    ret.Add(section);
                }
                else
                {
                    if (_transport != null)
                    {
                        TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in GetHwConfig()");
                    }
                    throw new CCustomException(rc.ToString());
                }
               
            }
            return ret;
        }

        /// <summary>
        /// Reset Radio
        /// </summary>
        /// <param name="mode">reset type: Normal, CP or ReadOnlyCP</param>
        /// <exception cref="CCustomException">205 or 911 or 904 or 910 or 909</exception>
        /// <exception cref="CommonException">124 or 2 or 25 or 42 or 4001 or 4013 or 4016 or 4312 or 4313 or 4002 or 5</exception>
        protected void DoResetProgramRadio(DeviceMode mode)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }
           
            byte modeType = (byte)RESET_MODE.RESET_MODE_NORMAL;
            if (rc == CommRC.NO_ERROR)
            {
                // Requested mode maps to reset type as follows: 1007 gives a normal reset, 1006 a
                // CP reset, and both CPS and CPSRO use CPWD. For any other mode no reset command
                // is sent.
                switch (mode)
                {
                    case DeviceMode.DEVICE_MODE_1007:
                        {
                            modeType = (byte)RESET_MODE.RESET_MODE_NORMAL;
                            break;
                        }
                    case DeviceMode.DEVICE_MODE_1006:
                        {
                            modeType = (byte)RESET_MODE.RESET_MODE_CP;
                            break;
                        }
                    case DeviceMode.DEVICE_MODE_CPSRO:
                    case DeviceMode.DEVICE_MODE_CPS:
                        {
                            modeType = (byte)RESET_MODE.RESET_MODE_CPWD;
                            break;
                        }
                    default:
                        {
                            rc = CommRC.INVALID_PARAM;
                            break;
                        }
                }
            }
            if (rc == CommRC.NO_ERROR)
            {
                SBEPResetRadio reset = new SBEPResetRadio(_transport as CommunicationPipe.ICommunicationPipe, modeType);
                reset.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(reset.OperationResult);
                if (rc != CommRC.NO_ERROR)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in ResetProgramRadio()");
                    throw new CCustomException(rc.ToString());
                }
            }
        }
        /// <summary>
        /// Get cpu id from the connected radio
        /// </summary>
        /// <returns>cpu id byte nn</returns>
        /// <exception cref="CCustomException">205 or 4008 or 24</exception>
        /// <exception cref="CommonException">42 or 25 or 2 or 4001 or 51 or 52 or 53 or 56 or 57 or 66 or 67 or 3 or 4 or 5 or 8</exception>
        protected byte[] DoGetCpuID()
        {
            CommRC rc = CommRC.NO_ERROR;
            byte[] cpuId = null;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }
            if (rc == CommRC.NO_ERROR)
            {
                SBEPGetUID getCpuID = new SBEPGetUID(_transport as CommunicationPipe.ICommunicationPipe);
                getCpuID.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(getCpuID.OperationResult);
                if (rc == CommRC.NO_ERROR)
                {
                    // An empty UID is treated as a malformed reply (SBEP_INVALID_MSG); a non-empty
                    // UID is copied out.
                    if (getCpuID.UID.Length != 0)
                    {
                        cpuId = new byte[getCpuID.UID.Length];
                        Array.Copy(getCpuID.UID, cpuId, getCpuID.UID.Length);
                    }
                    else
                    {
                        throw new CCustomException(CommRC.SBEP_INVALID_MSG.ToString(), "TetraCommInterface.GetCpuID the cpuId buffer is empty");
                    }
                }
                else
                {
                    if (_transport != null)
                    {
                        TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in GetCpuID()");
                    }
                    throw new CCustomException(rc.ToString());
                }
            }
            return cpuId;
        }

        /// <summary>
        /// Get Terminal endpoint Identifier from the connected radio
        /// </summary>
        /// <param name="teiRawData">the raw data of the terminal endpoint identifier if it get from the connected radio successfully, otherwise the data is null</param>
        /// <param name="rc">the out message of the operation</param>
        /// <exception cref="CCustomException">205 or 209 or 4008</exception>
        /// <exception cref="CommonException">42 or 25 or 2 or 4001 or 3 or 4 or 8 or 5 or 52 or 53 or 57</exception>
        /// <returns>tei if ok else null</returns>
        protected bool GetTEIRawDataViaSbep(out byte[] teiRawData, out CommRC rc)
        {
            bool isOK = false;
            teiRawData = null;
            string tei = string.Empty;
            rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }
            if (rc == CommRC.NO_ERROR)
            {
                SBEPGetTEI getTEI = new SBEPGetTEI(_transport as CommunicationPipe.ICommunicationPipe);
                getTEI.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(getTEI.OperationResult);
                if (rc == CommRC.NO_ERROR)
                {
                    isOK = true;
                    // The raw bytes are returned as received; FetchTEIFromRawData does the
                    // parsing.
                    teiRawData = getTEI.TEI;
                }
            }
            return isOK;
        }

        /// <summary>
        /// Fetch terminal endpoint identifier from the terminal endpoint identifier raw data
        /// </summary>
        /// <param name="teiRawData">the raw data of the terminal endpoint identifier</param>
        /// <param name="tei">the terminal endpoint identifier</param>
        /// <param name="rc">the out message of the operation.</param>
        /// <exception cref="CCustomException">205 or 209 or 123</exception>
        /// <returns>ok if true else false</returns>
        protected bool FetchTEIFromRawData(byte[] teiRawData, out string tei, out CommRC rc)
        {
            bool isOK = false;
            tei = string.Empty;
            int teiDigitsSize = 15;  //defined  '15' as the number of TEI digits div 2.
            rc = CommRC.NO_ERROR;
            // Parsing needs eight raw bytes: (15 + 1) / 2 = 8 bytes give sixteen hex digits, one
            // more than the fifteen TEI digits.
            if (teiRawData.Length < ((teiDigitsSize + 1) / 2))
            {
                rc = CommRC.INVALID_TEI_INFO;
            }
            if (rc == CommRC.NO_ERROR)
            {
                // The format flag is the top three bits of the first byte moved down four places,
                // so it is always an even value from 0x00 to 0x0E. Example: a first byte of 0xA5
                // gives 0xA0 >> 4 = 0x0A.
                byte flag = (byte)((teiRawData[0] & 0xE0) >> 4);
                switch (flag)
                {
                    case (byte)TEI_FORMAT.TEI_KEY://choose first six digits
                        StringBuilder sb = new StringBuilder();
                        for (int index = 0; index < ((teiDigitsSize + 1) / 2); index++)
                        {
                            sb.Append(string.Format("{0:X2}", teiRawData[index]));
                        }
                        // Of the sixteen hex digits, the one at index 15 (the last) is dropped,
                        // which leaves fifteen.
                        sb.Remove(teiDigitsSize, 1);//remove left digit ignore
                        tei = sb.ToString();
                        break;
                    case (byte)TEI_FORMAT.TEI_IPI:
                        StringBuilder sb1 = new StringBuilder();
                        for (int index = 0; index < ((teiDigitsSize + 1) / 2); index++)
                        {
                            sb1.Append(string.Format("{0:X2}", teiRawData[index]));
                        }
                        // MCC(10bits) MNC(14bits) SN MSB bit
                        sb1.Remove(0, 1);
                        // Dropping the first hex digit keeps the last fifteen of sixteen.
                        tei = sb1.ToString();
                        break;
                    case (byte)TEI_FORMAT.TEI_SN:
                        {
                            // MCC  
                            int mcc = ((teiRawData[0] << 8) | (teiRawData[1])) ;
                            // The MCC is the twelve bits that sit one bit above the bottom of the
                            // first two bytes. Example: bytes 0x12 0x34 give (0x1234 >> 1) & 0xFFF
                            // = 0x91A, shown as "91A".
                            mcc = (int)((mcc>>1) & 0xfff);
                            string strMCC = string.Format( "{0:X3}", mcc);
                            // MNC0-6
                            int mnc0 = ((teiRawData[1] << 8) | (teiRawData[2]));
                            // Each following character is a seven-bit field read from the next
                            // pair of bytes. The shift grows by one per pair (2, 3, 4 and so on up
                            // to 8), so the fields lie back to back after the MCC.
                            mnc0 = (int)((mnc0>>2) & 0x7f);
                            string strMNC0 ;
                            try{
                                strMNC0 = Convert.ToChar(mnc0).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            // MNC1-6
                            int mnc1 = ((teiRawData[2] << 8) | (teiRawData[3]));
                            mnc1 = (int)((mnc1>>3) & 0x7f);
                            string strMNC1 ;
                            try{
                                strMNC1 = Convert.ToChar(mnc1).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            // MNC2-6
                            int mnc2 = ((teiRawData[3] << 8) | (teiRawData[4]));
                            mnc2 = (int)((mnc2>>4) & 0x7f);
                            string strMNC2 ;
                            try {
                                strMNC2 = Convert.ToChar(mnc2).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            // MNC3-6
                            string strMNC3 = "";
                            int mnc3 = ((teiRawData[4] << 8) | (teiRawData[5]));
                            mnc3 = (int)((mnc3>>5) & 0x7f);
                            try {
                                strMNC3+= Convert.ToChar(mnc3).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            mnc3 = ((teiRawData[5] << 8) | (teiRawData[6]));
                            mnc3 = (int)((mnc3>>6) & 0x7f);
                            try {
                                strMNC3+= Convert.ToChar(mnc3).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            mnc3 = ((teiRawData[6] << 8) | (teiRawData[7]));
                            mnc3 = (int)((mnc3>>7) & 0x7f);
                            try {
                                strMNC3+= Convert.ToChar(mnc3).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            // teiRawData[7] is the last byte read, so the final window pairs it
                            // with zero. The shift by 8 then leaves its low seven bits.
                            mnc3 = ((teiRawData[7] << 8) | 0x00);
                            mnc3 = (int)((mnc3>>8) & 0x7f);
                            try {
                                strMNC3+= Convert.ToChar(mnc3).ToString();
                            } catch {
                                rc = CommRC.INVALID_TEI_INFO;
                                break ;
                            }
                            // The result is three MCC hex digits followed by seven characters, ten
                            // characters in all.
                            tei = strMCC + strMNC0 + strMNC1 + strMNC2 +strMNC3;
                            break;
                        }
                    case (byte)TEI_FORMAT.TEI_SSI://choose last five digits
                    case (byte)TEI_FORMAT.TEI_SSI2:
                    case (byte)TEI_FORMAT.TEI_SSI3:
                    case (byte)TEI_FORMAT.TEI_SSI4:
                        {
                            //change the first bit to '0'
                            teiRawData[0] = (byte)(teiRawData[0] & 0x7F);
                            // Clearing the top bit also changes the caller's array, because
                            // teiRawData is modified in place. All sixteen hex digits are kept in
                            // this format.
                            StringBuilder sb3 = new StringBuilder();
                            for (int index = 0; index < ((teiDigitsSize + 1) / 2); index++)
                            {
                                sb3.Append(string.Format("{0:X2}", teiRawData[index]));
                            }
                            tei = sb3.ToString();
                            break;
                        }
                    default:
                        // A flag matching no known format gives an empty TEI with
                        // INVALID_TEI_INFO.
                        tei = string.Empty;
                        rc = CommRC.INVALID_TEI_INFO;
                        break;
                }
                
            }
            if (rc == CommRC.NO_ERROR)
            {
                isOK = true;
            }
            return isOK;
        }
        
        /// <summary>
        /// Get Terminal endpoint Identifier from the connected radio
        /// </summary>
        /// <exception cref="CCustomException">205  or 4008 or 123 or 209</exception>
        /// <exception cref="CommonException">42 or 25 or 2 or 4001 or 3 or 4 or 8 or 5 or 52 or 53 or 57</exception>
        /// <returns>tei</returns>
        protected string DoGetTEI()
        {
            byte[] teiRawData = null;
            CommRC rc = CommRC.NO_ERROR;
            string tei = string.Empty;
            // A failed SBEP request leaves rc set and skips parsing. Either kind of failure is
            // thrown below with its own code.
            if(GetTEIRawDataViaSbep(out teiRawData, out rc))
            {
                // The bool result is not needed here: rc alone decides whether an exception is
                // thrown.
                FetchTEIFromRawData(teiRawData, out tei, out rc);
            }
            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in GetTEI()");
                }
                throw new CCustomException(rc.ToString());
            }
            return tei;
        }
       
        /// <summary>
        /// start address and size must meet block size
        /// </summary>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">901 or 4001 or non mask rc</exception>
        protected void DoEraseFlash(string address, uint size, ProgressStatus status = ProgressStatus.PROG_CODEPLUG_ERASE)
        {
            uint offset = Convert.ToUInt32(address);
            uint wholeSize = size;
            // A zero size still sends one erase request, with start and end equal, instead of
            // skipping the call.
            if (size == 0)
            {
                _EraseFlash(offset.ToString(), size, status);
                return;
            }
            // Larger ranges are split into MAX_ERASE_SIZE pieces, each sent as its own range and
            // erase exchange. Example: 2.5 x MAX_ERASE_SIZE bytes at A are erased at A, A + MAX
            // and A + 2 x MAX, the last piece half size.
            while (wholeSize > 0)
            {
                uint eraseSize = (wholeSize > TetraCommConstants.MAX_ERASE_SIZE) ? TetraCommConstants.MAX_ERASE_SIZE : wholeSize;
                // check memory map
                _EraseFlash(offset.ToString(), eraseSize, status);

                wholeSize -= eraseSize;
                offset += eraseSize;
            }
        }

        /// <summary>
        /// Turn off the radio
        /// </summary>
        /// <returns>true ok else false</returns>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">4001 or non mask rc</exception>
        protected bool DoTurnOffRadio()
        {
            // Returns true on success or on SBEP_SERIAL_PORT_INACTIVE. Any other failure throws
            // TURN_OFF_RADIO_FAILURE, so false is never returned.
            bool bOk = true;
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }
            if (rc == CommRC.NO_ERROR)
            {
                SBEPTurnRadioOff turnoff = new SBEPTurnRadioOff(_transport as CommunicationPipe.ICommunicationPipe);
                turnoff.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(turnoff.OperationResult);
            }
            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in TurnOffRadio()");
                }

                // Some radios will fly off right away so no sbep response will be received
                if (rc != CommRC.SBEP_SERIAL_PORT_INACTIVE)
                {
                    throw new CCustomException(CommRC.TURN_OFF_RADIO_FAILURE.ToString(), rc.ToString() + " in TurnOffRadio()");
                }
            }
            return bOk;
        }        
        
        /// <summary>
        /// Read Codeplug Data from Codeplug Region
        /// </summary>
        /// <param name="blockID">Block ID is which block of the CP blocks need to read</param>
        /// <param name="offset">the block offset relevant zero</param>
        /// <param name="size">size of data read from the radio</param>
        /// <returns>The data of codeplug</returns>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">4001 or non mask rc</exception>
        protected byte[] DoReadCPData(string blockID, uint offset, ushort size)
        {
            CommRC rc = CommRC.NO_ERROR;
            if (rc == CommRC.NO_ERROR)
            {
                if (_transport == null)
                {
                    rc = CommRC.INVALID_PARAM;
                }
            }

            if (rc == CommRC.NO_ERROR)
            {
                // Block and offset are set with one command and the data fetched with a second.
                // The fetch is skipped if the first command fails.
                SBEPSetReadCPDataParam readParam = new SBEPSetReadCPDataParam(_transport  as CommunicationPipe.ICommunicationPipe, offset, blockID);
                readParam.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(readParam.OperationResult);
            }

            byte[] returnBytes = null;
            if (rc == CommRC.NO_ERROR)
            {
                SBEPReadCPData readCP = new SBEPReadCPData(_transport as CommunicationPipe.ICommunicationPipe, size);
                readCP.ExecuteMessage();
                rc = SbepOpResultToCommRC.Covert(readCP.OperationResult);
                returnBytes = readCP.Data;
            }
            if (rc != CommRC.NO_ERROR)
            {
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, rc.ToString() + " in ReadCPData(string blockID, uint offset, ushort size)");
                }
                throw new CCustomException(rc.ToString());
            }
            return returnBytes;
        }
        #endregion

        #region Process Progress indicator

        /// <summary>
        /// Update progress bar according to the given param
        /// </summary>
        /// <param name="percent">the progress value you need to update</param>
        /// <param name="status">the progress bar status</param>
        protected void UpdateProgress(double percent, ProgressStatus status)
        {
            // All progress helpers do nothing when no indicator is attached, so operations run the
            // same way without a UI.
            if (_progressIndicator != null)
            {
                _progressIndicator.UpdateProgress(percent, status);
            }
        }

        /// <summary>
        /// start to record the present progress value
        /// </summary>
        protected void StartRecordProgress()
        {
            if (_progressIndicator != null)
            {
                _progressIndicator.StartRecord();
            }
        }

        /// <summary>
        /// stop record progress value and return the record progress value
        /// </summary>
        protected void StopRecordProgress()
        {
            if (_progressIndicator != null)
            {
                _progressIndicator.StopRecord();
            }
        }

        /// <summary>
        /// Set the scope between two numbers in the progress scope 
        /// </summary>
        /// <param name="start">start value of the scope</param>
        /// <param name="end">end value of the scope</param>
        protected void SetCurrentScope(int start, int end)
        {
            if (_progressIndicator != null)
            {
                _progressIndicator.SetCurrentScope(start, end);
            }
        }

        /// <summary>
        /// Increase progress value according to the caller actual progress percent
        /// </summary>
        /// <param name="increasePercent">proportion of the result computed</param>
        protected void IncreaseProgress(double increasePercent)
        {
            if (_progressIndicator != null)
            {
                _progressIndicator.IncreaseProcess(increasePercent);
            }
        }

        /// <summary>
        /// Increase progress value according to the caller actual progress value
        /// </summary>
        /// <param name="increasePercent">proportion of the caller actual progress value</param>
        protected void IncreaseProgress(double increasePercent, ProgressStatus status)
        {
            if (_progressIndicator != null)
            {
                _progressIndicator.IncreaseProcess(increasePercent, status);
            }
        }
        /// <summary>
        /// Current progress value
        /// </summary>
        protected double CurrentProgress
        {
            get
            {
                if (_progressIndicator != null)
                {
                    return _progressIndicator.CurrentProgress;
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Reset the progress
        /// </summary>
        protected void ResetProgress()
        {
            if (_progressIndicator != null)
            {
                _progressIndicator.Reset();
            }
        }
        #endregion
        #region Asynchronized function
        
        /// <summary>
        /// API to get Flash Type. System level method. Only can be called after authentication is passed.
        /// </summary>
        /// <param name="vendorID">out flash vender id</param>
        /// <param name="flashID">out flash id</param>
        /// <returns>if operation success return true else return false and out false information.</returns>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">42 or 4008 or 5 or Generic error mask code</exception>
        public virtual void GetFlashType(out uint vendorID, out uint flashID)
        {
            try
            {
                DoGetFlashType(out vendorID, out flashID);
            }
            catch (CCustomException ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
        }
        /// <summary>
        /// Read flash from radio in file system mode or write flash to radio.
        /// </summary>
        /// <param name="address">(input) physical address on flash</param>
        /// <param name="size">(input) data size</param>
        /// <param name="bUpdateProgress">(input) true if send progress notifies</param>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">Generic error mask code</exception>
        /// <returns>True is return success otherwise return false.</returns>
        public virtual MemoryImage ReadImage(string address, uint size, bool bUpdateProgress = true)
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseSbepSeqManager.ReadImage");
            try
            {
                MemoryImage imageRet = null;
                // Retries cover the whole begin, read and end sequence. imageRet is only set by an
                // attempt that completes.
                RetryMethod(()=> {
                   imageRet = DoReadImage(address, size, _devInfo.UseCompress, bUpdateProgress);
                });
                return imageRet;
            }
            catch (CCustomException ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME)
                    .Performance("AbsCOMPortRadio.ReadImage", "");
            }
        }

        public virtual MemoryImage ReadImageWithProgressUpdate(string address, uint size)
        {
            LoggerUtil.SetTimeStampLabel("TetraBaseSbepSeqManager.ReadImage");
            try
            {
                    UpdateProgress(0, ProgressStatus.PROG_READ_INFO);
                    MemoryImage imageRet = ReadImage(address, size, true);
                    UpdateProgress(1, ProgressStatus.PROG_READ_INFO);
                    return imageRet;
            }
            catch (CCustomException ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME)
                    .Performance("TetraBaseSbeqSeqManager.ReadImage", "");
            }
        }

        /// <summary>
        /// Write Flash to radio.
        /// </summary>
        /// <param name="image">(input) The memory image of the device to flash</param>
        /// <param name="bResetProgress">(input) true will reset progress bar</param>
        /// <exception cref="CCustomException">205 or log error 8051</exception>
        /// <exception cref="CommonException">Generic error mask code</exception>
        /// <returns>True is return success otherwise return false.</returns>
        public virtual void WriteImage(MemoryImage image, ProgressStatus status = ProgressStatus.PROG_WR_INFO, bool bResetProgress = false)
        {
           // Each retry repeats both the erase and the write of the whole image. A retry therefore
           // never writes over a partly written area without erasing it first.
           RetryMethod(() =>{
               LoggerUtil.SetTimeStampLabel("TetraBaseSbepSeqManager.WriteImage");
               try
               {
                   if (bResetProgress)
                   {
                       ResetProgress();
                   }

                   // The erase reports under PROG_CODEPLUG_ERASE; the write reports under the
                   // caller's status.
                   DoEraseImage(image);

                   DoWriteImage(image, _devInfo.UseCompress, true, status);

                   return;
               }
               catch (CCustomException ex)
               {
                   TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                   CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex }); 
                   throw;
               }
               catch (Exception ex)
               {
                   TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                   throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
               }
               finally
               {
                   CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME)
                       .Performance("TetraBaseSbepSeqManager.WriteImage", "");
               }
           });
            
        }

        /// <summary>
        /// API to get CpuID from the connected radio
        /// </summary>
        /// <see cref="Pritatro.Common.Communication.CommonUtil.TetraDeviceInfo">TetraDeviceInfo</see>     
        /// <returns>cpu id string</returns>
        /// <exception cref="CCustomException">205 or 24</exception>
        /// <exception cref="CommonException">Generic error mask code</exception>
        public virtual string CpuID
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        // An empty CpuID means it has not been read. The radio is asked once and
                        // the answer is cached until Invalidate clears it or the setter replaces
                        // it. Failures are logged and leave it empty, so the next access asks the
                        // radio again; this getter never throws.
                        if (string.IsNullOrEmpty(_devInfo.CpuID))
                        {
                            byte[] cpuId = DoGetCpuID();
                            if (RadioProfile.TetraRadioType != TetraRadioType.TetraRadioTypeXTL)
                            {
                                // Other radio types report the UID as uppercase hex, two digits
                                // per byte in received order. A UID of 0A 1B 2C 3D gives
                                // "0A1B2C3D".
                                StringBuilder sb = new StringBuilder();
                                foreach (byte c in cpuId)
                                {
                                    sb.AppendFormat("{0:X2}", c);
                                }
                                _devInfo.CpuID = sb.ToString();
                            }
                            else
                            {
                                // For XTL radios the UID bytes are reversed first. BitConverter,
                                // reading little-endian, then takes bytes 4 to 7 of the reversed
                                // array as p and bytes 0 to 3 as n. The UID must hold at least
                                // eight bytes; a shorter one throws, and the catch below leaves
                                // CpuID empty.
                                Array.Reverse(cpuId);
                                uint p = BitConverter.ToUInt32(cpuId, 4);
                                uint n = BitConverter.ToUInt32(cpuId, 0);


                                // Combine the low 19 bits with the upper 13 bits shifted right by one.
                                StringBuilder part1 = new StringBuilder();
                                // Example: p = 0x00180001 keeps 0x00000001 from the low 19 bits
                                // and adds 0x00180000 >> 1 = 0x000C0000, which prints as 000C0001.
                                part1.AppendFormat("{0:X8}", ( (0x7ffff & p) | ((0xFFF80000u & p) >>1) ));

                                StringBuilder part2 = new StringBuilder();
                                part2.AppendFormat("{0:X8}", n);
                                _devInfo.CpuID = part1.ToString() + part2.ToString();
                            }
                        }
                    }
                    catch (CCustomException ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                        _devInfo.CpuID = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                        _devInfo.CpuID = string.Empty;
                    }

                    return _devInfo.CpuID;
                }
                
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _devInfo.CpuID = value;
                }
                
            }
        }
        
        
        /// <summary>
        /// Represents the communication profile. Setter has been added to support auto scan
        /// </summary>
        
        public virtual IRadioProfile Profile
        {
            get { lock (_propertyAccessLock) { return _radioProfile;} }
            // Profile shares _radioProfile with RadioProfile. A profile that is not a
            // TetraRadioProfile is stored as null.
            set { lock (_propertyAccessLock) { _radioProfile = value as TetraRadioProfile;} }
        }

        /// <summary>
        /// API to invalid device information
        /// </summary>
        public virtual void Invalidate(bool onlyCPInfo)
        {
            lock (_propertyAccessLock)
            {
                // With onlyCPInfo, the hardware identity (HwID, CpuID, ARP) is kept and only
                // codeplug-derived data is cleared. Cleared fields return to the "not read"
                // markers their getters test for: 0, empty string, -1 or null.
                if (!onlyCPInfo)
                {
                    _devInfo.HwID = 0;
                    _devInfo.CpuID = string.Empty;
                    _devInfo.ARP = null;
                }
                _devInfo.TEI = string.Empty;
                _devInfo.ModelNumber = string.Empty;
                _devInfo.SerialNumber = string.Empty;
                _devInfo.Issi = -1;  // The return value of read DEC device is "-1"
                _devInfo.HomeMCC = -1;
                _devInfo.HomeMNC = -1;
                _devInfo.CodeplugVersion = string.Empty;
                _devInfo.SoftwareVersion = string.Empty;
                _devInfo.PartionHealthState = -1;
                _devInfo.RpVerInfo = null;
                _rootBlockCache = null;
                _rootBlockIsBad = false;
                // Resetting to UNDEFINED rather than UNKNOWN lets ByteOrder query the radio again.
                _byteOrder = ByteOrder.BYTE_ORDER_UNDEFINED;
            }
        }

        /// <summary>
        /// API to Erase radio
        /// </summary>
        /// <param name="sections">(input) the sections need to be erased</param>
       
        public virtual void EraseRadio(List<string> sections)
        {
          try
          {
              LoggerUtil.SetTimeStampLabel("TetraPhysicalAddressSeqMgr.EraseRadio");
              // A null list is an error; an empty list erases nothing.
              if (sections == null)
              {
                  throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "no flash section");
              }

              // The region list is looked up inside the retry, so each attempt resolves the
              // regions again and erases all of them from the start.
              RetryMethod(() =>
              {
                  foreach (MemMapUnit item in GetFlashRegionSet(sections))
                  {
                      DoEraseFlash(item.Address.ToString(), item.Size, ProgressStatus.PROG_CODEPLUG_ERASE);
                  }
              });
          }
          catch(CCustomException ex)
          {
              TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
              CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex,ex.ErrorID);
              throw;
          }
          catch (Exception ex)
          {
              TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
              CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
              throw new CCustomException(CommRC.GENERIC_ERROR.ToString(), "Generic exception", ex);
          }
          finally
          {
             CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance("TetraPhysicalAddressSeqMgr.EraseRadio", "");
          }
        }

        /// <summary>
        /// Cancel the current reading and wait for the reading thread to stop.
        /// </summary>
        public virtual void WaitForCancelReading()
        {
            // CloseSession sets the cancel flag and closes the port. The wait then gives the read
            // loop up to 3000 ms to set CancelSignal. If no read is running, nothing sets it and
            // the call returns after the full timeout. A signal left over from an earlier cancel
            // makes it return at once, because an AutoResetEvent stays set until a wait consumes
            // it.
            CloseSession(0, RadioOperation.RADIO_OPERATION_ALL, true);
            CancelSignal.WaitOne(3000);
        }
        
        /// <summary>
        /// Get current hardware id
        /// </summary>
        /// <see cref="Pritatro.Common.Communication.CommonUtil.TetraDeviceInfo">TetraDeviceInfo</see>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">66 or 57 or 52 or 53 or 56 or 51 </exception>
        public virtual uint HwID
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    // Each access goes through ReadHwConfig, which only talks to the radio while
                    // the cached ID is 0. A failed read returns 0.
                    ReadHwConfig();
                    return _devInfo.HwID;
                }
            }
        }

        /// <summary>
        /// Set and Get the Hardware Configuration List from the radio
        /// </summary>
        /// <see cref="Pritatro.Common.Communication.CommonUtil.HwConfigSection">HwConfigSection</see>
        /// <value>hardware config list</value>
        /// <exception cref="CCustomException">205</exception>
        /// <exception cref="CommonException">66 or 57 or 52 or 53 or 56 or 51</exception>
        public virtual IList<HwConfigSection> HwConfigSections
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    ReadHwConfig();

                    return _devInfo.HwConfigList;
                }
            }
        }

        /// <summary>
        /// API to get hardware configuration string
        /// </summary>
        /// <returns>hardware configuration string</returns>
        /// <exception cref="CCustomException">205 or 123 or 209</exception>
        /// <exception cref="CommonException">66 or 57 or 52 or 53 or 56 or 51 or 42 or 2 or 4008 or 5 or 25</exception>
        public virtual string HwConfigString
        {
            get
            {
                string hwConfigString = string.Empty;
                foreach (HwConfigSection item in HwConfigSections)
                {
                    // Sections are written as type:value pairs joined by commas. Example: types 0
                    // and 3 with values 4660 and 7 give "0:4660,3:7".
                    hwConfigString += Convert.ToInt32(item.SectionType).ToString() + ":" + item.Value.ToString() + ",";
                }
                // Remove last ','
                hwConfigString = hwConfigString.Remove(hwConfigString.Length - 1);
                return hwConfigString;
            }
        }

        /// <summary>
        /// Set and Get Teedentifier from the connected radio.
        /// </summary>
        /// <see cref="Pritatro.Common.Communication.CommonUtil.TetraDeviceInfo">TetraDeviceInfo</see>
        /// <value>tei string</value>
        /// <exception cref="CCustomException">205 or 123 or 209</exception>
        /// <exception cref="CommonException">42 or 25 or 2 or 4001 or 3 or 4 or 8 or 5 or 52 or 53 or 57</exception>
        public virtual string TEI
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        // An empty TEI means it has not been read; the value is cached until
                        // Invalidate. Any failure, including one in the fallback below, is logged
                        // and leaves an empty TEI instead of throwing.
                        if (string.IsNullOrEmpty(_devInfo.TEI))
                        {
                            _devInfo.TEI = DoGetTEI();

                            // To handle PD V2 radio issue from redmine, which said TEI in SBEP is not correct. We recover PD
                            // radio firstly and got valid TEI. In the raised issue, when we got TEI from radio which is
                            // 7FFFFFFFFFFFFFFF ( it may be a old PD V1 issue), we use root block's TEI and update it. 
                            if (_radioProfile.NGCHDevicePart != NGCHDeviceComponent.NGCH_PORTABLE_DEVICE
                                && string.Equals(_devInfo.TEI, "7FFFFFFFFFFFFFFF", StringComparison.InvariantCulture))
                            {
                                TransportLogger.WriteInfo(RadioProfile.Path, "Got Radio TEI 7FFFFFFFFFFFFFFF! Will Try to re-get it from CP Root Block!!");
                                // Eight root block bytes give sixteen hex digits, and dropping
                                // index 15 leaves fifteen, the same shape as the TEI_KEY format. A
                                // shorter reply makes Remove throw, and the catch turns that into
                                // an empty TEI.
                                byte[] bytes = ReadCPData(TetraCommConstants.FDI_ROOT_BLOCK_ID, (uint)TetraCommConstants.FDI_CP_TEI_OFFSET, 8);
                                StringBuilder sb1 = new StringBuilder();
                                for (int index = 0; index < bytes.Length; index++)//choose first six digits
                                {
                                    sb1.Append(string.Format("{0:X2}", bytes[index]));
                                }
                                sb1.Remove(15, 1);

                                _devInfo.TEI = sb1.ToString();
                            }
                        }
                    }
                    catch (CCustomException ex)
                    {
                        _devInfo.TEI = string.Empty;
                        TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                        _devInfo.TEI = string.Empty;
                    }
                    return _devInfo.TEI;
                }
            }
        }

        /// <summary>
        /// Read the CPU type from device hardware, and get the byte order
        /// </summary>
        /// <returns>Return byte order.</returns>
        /// <exception cref="CCustomException">205 or 8059 or 24</exception>
        /// <exception cref="CommonException">42</exception>
        public virtual ByteOrder ByteOrder
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        // UNDEFINED means the byte order has not been determined; UNKNOWN means
                        // the lookup failed. UNKNOWN is cached as well, so the radio is not asked
                        // again until Invalidate resets the field to UNDEFINED. CreateReleaseID
                        // and ConstructRadioPacks reject UNKNOWN.
                        if (_byteOrder == ByteOrder.BYTE_ORDER_UNDEFINED)
                        {
                            _byteOrder = GetByteOrder();
                        }
                    }
                    catch (CCustomException ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                        _byteOrder = ByteOrder.BYTE_ORDER_UNKNOWN;
                    }
                    catch (Exception ex)
                    {
                        _byteOrder = ByteOrder.BYTE_ORDER_UNKNOWN;
                        TransportLogger.Error(ex, (Transport as CommunicationPipe.TetraCommPipe).PortName, "Generic exception");
                    }

                    return _byteOrder;
                }
            }
        }

        /// <summary>
        /// Get Unique model number from radio
        /// </summary>
        /// <see cref="Pritatro.Common.Communication.TetraUtility.TetraRadioModelInfo">TetraRadioModelInfo</see>
        /// <returns>radio model information</returns>
        /// <exception cref="CCustomException">205 or 8059</exception>
        /// 
        public virtual TetraRadioModelInfo ModelInfo
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    TetraRadioModelInfo modelInfo = null;
                    try
                    {
                        // Lookup failures are logged and give null; this getter never throws.
                        modelInfo = CommConfigManager.Instance.GetModel((int)ModelType);
                    }
                    catch (CCustomException ex)
                    {
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });
                        TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                        modelInfo = null;
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", new object[] { ex });
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                        modelInfo = null;
                    }
                    
                    return modelInfo;
                }
            }
        }
        
        /// <summary>
        /// Represents a common model number. This is used by FDT files to specify the input model name
        /// </summary>
        public virtual string CommonModelNumber
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    string commonModelNumber = string.Empty;
                    try
                    {
                        // Lookup failures are logged and give an empty string; this getter never
                        // throws.
                        commonModelNumber = ComposeCommonModelNumber(ModelNumber, HomeMCC);
                    }
                    catch (CCustomException ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                        commonModelNumber = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                        commonModelNumber = string.Empty;
                    }

                    return commonModelNumber;
                }
            }
        }
        /// <summary>
        /// DUP (Device User Password) is used to authenticate the cp.
        /// </summary>
        public virtual byte[] DUP
        {
            set
            {
                _devInfo.DUP = value;
            }
            get
            {
                return _devInfo.DUP;
            }
        }
        /// <summary>
        /// Represent if the codeplug authentication is enabled?
        /// </summary>
        public bool IsCodeplugAuthenticationEnabled
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        // HomeMCC -1 means it has not been read; DR and Invalidate set it. The
                        // read below is done only for its effect, and its value is discarded.
                        // Failures are logged and the cached flag is returned.
                        if (_devInfo.HomeMCC == -1)
                        {
                            // Waiting cp authenticate.......
                            uint mcc = HomeMCC;    
                        }
                    }
                    catch (Exception ex)
                    {
                        CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", new object[] { ex });
                    }
                    return _devInfo.IsCodeplugAuthenticationEnabled;
                }
            }
        }

        /// <summary>
        /// API to get the authentication time.
        /// </summary>
        public int AuthenticatedTimes { get { return _authRetriy; } set { _authRetriy = value; } }
        
        /// <summary>
        /// This property will return memory map according to memory map id which computed by CP version station group and platform model number.
        /// </summary>
        public virtual MemMapRecord MemoryMap
        {
            get
            {
                MemMapRecord mapConfig = null;
                try
                {
                    // Without a codeplug version or model number the map is null. A failed lookup
                    // gives an empty MemMapRecord instead, so callers may see either.
                    if (string.IsNullOrEmpty(CodeplugVersion) || string.IsNullOrEmpty(ModelNumber))
                    {
                        return mapConfig;
                    }

                    string strCPVersion = CodeplugVersion;
                    string strCommonModelNumber = CommonModelNumber;
                    mapConfig = TetraUtil.GetMemMapConfig(TetraUtil.GetMemMapVersionMapRecord(strCPVersion, strCommonModelNumber).MemMapID);
                }
                catch (CCustomException ex)
                {
                    mapConfig = new MemMapRecord();
                    TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                }
                catch (Exception ex)
                {
                    mapConfig = new MemMapRecord();
                    TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                }
                
                return mapConfig;
            }
        }

        /// <summary>
        /// Get FP package from radio
        /// </summary>
        /// <param name="fpVerInfo"></param>
        public virtual void GetFPVersion(out fp_version_t[] fpVerInfo)
        {
            // The release ID is rebuilt from the radio on every call, not cached.
            CreateReleaseID();
            if (_releaseID.FPInfo != null)
            {
                // The pack entries are copied into a new array. When there is no FP information
                // the result is null, which ReadRadioFirmwareDefinedFlashPacks rejects with
                // ARGUMENT_IS_NULL.
                fpVerInfo = new fp_version_t[_releaseID.FPInfo.fp_packs.Length];
                _releaseID.FPInfo.fp_packs.CopyTo(fpVerInfo,0);
            }
            else
            {
                fpVerInfo = null;
            }
 
        }
        /// <summary>
        /// Verify whether the packs is valid.
        /// </summary>
        /// <param name="packs">The packs will be downloaded into radio. The pack header must be valid.</param>
        /// <param name="allPacks">The valid pack header which in the file to be downloaded and in the radio.</param>
        /// <param name="toFwFilePathName">file path for the fw package to be updated</param>
        /// <param name="swVer">The software version which will be applied while flashing the FP packages.If one model is not supported, its empty string</param>
        /// <param name="modelType">The model type which will be applied while flashing the FP packages.If one model is not supported, modelType =0 </param>
        /// <returns>true if successful otherwise false</returns>
        /// <exception cref="CommonException">error mask code from EndianExtensions,ReleaseID,FPTools,CommonFPHelper</exception>
        public virtual bool CanWriteLanguagePacks(List<PackHeader> packs, List<PackHeader> allPacks, string toFwFilePathName, string swVer, uint modelType)
        {
            bool bOK = false;
            // Verify data for direct CPS operation. No package for CPS selected, CPS fw is not upgraded  or radio has bad hwid.
            if (string.IsNullOrEmpty(toFwFilePathName))
            {
                bOK = VerifyLanguagePacks(packs, allPacks);
            }
            else
            {
               ReleaseID releaseID = null;
                // A firmware file that cannot be loaded, or that yields no release ID, rejects the
                // packs instead of throwing.
                Z19File fwToUpate = FPTools.LoadSoftwareFile(toFwFilePathName);
                if (fwToUpate == null)
                {
                    return false;
                }
                releaseID = CommonFPHelper.CreateReleaseIDFromSoftwareFile(fwToUpate, modelType, ByteOrder, HwID);
                if (releaseID == null)
                {
                    return false;
                }
                
                List<PackHeader> allReadFPs;
                List<PackHeader> ret;
                List<PackHeader> mandatoryPacks;
                CommonFPHelper.ReadFlashPacksFromFile(toFwFilePathName, out allReadFPs, swVer, ByteOrder, modelType, HwID, HwConfigString);
                CommonFPHelper.SplitPacksFromFile(allReadFPs, out ret, out mandatoryPacks);
                // The FP area size is the span between the FP start and end addresses in the new
                // firmware's release ID. Example: start 0x00100000 and end 0x00180000 give
                // 0x00080000 bytes.
                bOK = VerifyLanguagePacks(packs, allPacks, ret, releaseID.FPInfo.pFPEndAdd - releaseID.FPInfo.pFPStartAdd);
            }

            return bOK;
        }

        /// <summary>
        /// Signal set when a blocking read has been cancelled.
        /// </summary>
        protected AutoResetEvent CancelSignal
        {
            get { return _cancelSignal; }
        }
        
        #endregion
        #region Private member function

        /// <summary>
        /// Read the hardware configuration from the device and cache the hardware id.
        /// </summary>
        private void ReadHwConfig()
        {
            try
            {
                // HwID 0 means not read. The configuration is read once and cached; section type 0
                // carries the hardware ID.
                if (_devInfo.HwID == 0)
                {
                    _devInfo.HwConfigList = new List<HwConfigSection>(DoGetHwConfig());

                    // save first hw id
                    HwConfigSection hwConfigSection = _devInfo.HwConfigList.Find(it => it.SectionType == 0);
                    if (hwConfigSection == null)
                    {
                        throw new CCustomException(CommRC.INVALID_PARAM.ToString(), "can't find hwid section");
                    }
                    // If configured to force HWIDs
                    if (IsForceHwId() )
                    {
                        // With the force option on, a non-zero forced value replaces the radio's
                        // ID. A zero or unparsable option falls back to the radio's value.
                        if (ForceHwIdValue() != 0)
                        {
                            _devInfo.HwID = ForceHwIdValue();
                        }
                        else
                        {
                            _devInfo.HwID = Convert.ToUInt32(hwConfigSection.Value);
                        }
                    }
                    else
                    {
                        _devInfo.HwID = Convert.ToUInt32(hwConfigSection.Value);
                    }
                }
            }
            catch (CCustomException ex)
            {
                // INVALID_DEVICE_STATE is not logged. Every failure resets HwID to 0, so the next
                // access tries again.
                if (ex.ErrorCode !=CommRC.INVALID_DEVICE_STATE.ToString())
                {
                    TransportLogger.Error(ex, RadioProfile.Path, ex.ErrorID);
                    CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, new object[] { ex });    
                }
                _devInfo.HwID = 0;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic Error");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", new object[] { ex });
                _devInfo.HwID = 0;
            }
        }

        /// <summary>
        /// Turn off force hwid to default
        /// </summary>
        private bool IsForceHwId()
        {
            
                // Only the exact string "True" turns the option on, since the comparison is
                // case-sensitive; "true" leaves it off.
                if (OptionsDatabaseSingleton.Instance.GetValue(
                        TetraCommConstants.OPTIONS_SERVICE_SECTION, 
                        TetraCommConstants.OPT_FORCE_HWID) != true.ToString())
                {
                    return false;
                }
                return true;
        }

        /// <summary>
        /// Read forced Hardware ID
        /// </summary>
        /// <returns></returns>
        private uint ForceHwIdValue()
        {
               string forceHwId = OptionsDatabaseSingleton.Instance.GetValue(
                        TetraCommConstants.OPTIONS_SERVICE_SECTION, 
                        TetraCommConstants.OPT_HWID_VALUE);

               if (string.IsNullOrEmpty(forceHwId))
               {
                   return 0;
               }
               else
               {
                    try
                    {
                        // The option is hexadecimal and must fit 16 bits. "1F4" gives 500, while
                        // "10000" or non-hex text gives 0, which ReadHwConfig treats as not
                        // forced.
                        return Convert.ToUInt16(forceHwId, 16);
                    }
                    catch
                    {
                        return 0;
                    }
               }
        }

        /// <summary>
        /// Update diffrent status
        /// </summary>
        private void UpdateToFinalStatus(ProgressStatus status)
        {
            // File-writing statuses are closed with their DONE counterpart; any other status is
            // reported again as itself.
            switch (status)
            {
                case ProgressStatus.PROG_FW_FILE:
                    {
                        IncreaseProgress(0, ProgressStatus.PROG_FW_DONE);
                        break;
                    }
                case ProgressStatus.PROG_LANGUAGE_FILE:
                    {
                        IncreaseProgress(0, ProgressStatus.PROG_LANGUAGE_DONE);
                        break;
                    }
                case ProgressStatus.PROG_BOOT_FILE:
                    {
                        IncreaseProgress(0, ProgressStatus.PROG_BOOT_DONE);
                        break;
                    }
                case ProgressStatus.PROG_FPGA_FILE:
                    {
                        IncreaseProgress(0, ProgressStatus.PROG_FPGA_DONE);
                        break;
                    }
                default:
                    {
                        IncreaseProgress(0, status);
                        break;
                    }
            }
        }

        #endregion
    }
}
