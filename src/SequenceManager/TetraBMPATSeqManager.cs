/*
 * Drives a Tetra radio over a TetraCommPipe by sending AT command objects, and serves the
 * sequence-manager interfaces it implements; most read, write, language-pack and flash members
 * throw NotSupportedException or NotImplementedException. A mode switch sends an AT reset, then
 * blocks on an AutoResetEvent that the PnP monitor's DeviceAttached handler sets when the same
 * radio id re-attaches in an accepted mode, and then compares the mode it saw with the one
 * requested. GeneralOperation is a command-code dispatcher: it decodes inputs through a
 * type-restricted BinaryFormatter binder, calls one private AT helper, and returns a
 * binary-serialized result object. Device information is built from the radio profile plus AT
 * queries, and the CPU id, TEI and RP state are cached in fields guarded by one shared lock
 * object.
 */
using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CompressionWrapper;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Pba;
using static Pritatro.Common.Communication.Pba.RadioImage;
using Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.LogUtility;
using System.Threading;
using Pritatro.Common.CustomException;
using System.IO;
using System.Linq;
using Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot.DeviceInformation;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Each AT helper below returns NO_CONNECTION instead of throwing when the transport is null. A
    /// manager built with a pipe of another type therefore still constructs, but every radio query
    /// fails with that code.
    /// </summary>
    public class TetraBMPATSeqManager : ICpsSequenceManager, ISequenceManager, IFwdl, IUpdatesMacAddress, IRadioParamSupport, IQueryRadioStatus, IIshBlockSupport, IDifferentialWritable, ILanguagePackSupport, ITetraSeqMgrSpecialOperation, IDisposable
    {
        #region constructors
        /// <summary>
        /// Both arguments are narrowed with 'as', so a pipe that is not a TetraCommPipe, or info
        /// that is not a TetraDeviceInfo, leaves the field null rather than throwing. The reset
        /// event starts unsignalled, so a switch only continues once an attach sets it.
        /// </summary>
        public TetraBMPATSeqManager(ICommunicationPipe transport, DeviceInfo devInfo)
        {
            _transport = transport as TetraCommPipe;
            _devInfo = devInfo as TetraDeviceInfo;
            _radioResetEvent = new AutoResetEvent(false);
        }
        #endregion constructors

        #region public

        #region Bmat General Operation
        /// <summary>
        /// ValidateLocalPassword and QueryRadioUpdateStatus throw NotImplementedException on every
        /// call.
        /// </summary>
        public CommonUtil.PasswordStatus ValidateLocalPassword(string password)
        {
            throw new NotImplementedException();
        }
        public byte QueryRadioUpdateStatus()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Backing field for ProgressIndicator, read and written only under _propertyAccessLock.
        /// </summary>
        private IProgressIndicator _progressIndicator;
        /// <summary>
        /// progress indicator for write/read operations
        /// </summary>
        public IProgressIndicator ProgressIndicator
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _progressIndicator;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _progressIndicator = value;
                }
            }
        }

        /// <summary>
        /// Pipe used by every AT helper; it is null when the constructor received a pipe of another
        /// type.
        /// </summary>
        private TetraCommPipe _transport;

        /// <summary>
        /// One field serves both the RadioProfile and Profile properties, so setting either changes
        /// what the other returns.
        /// </summary>
        private TetraRadioProfile _radioProfile;

        /// <summary>
        /// Set by Instance_DeviceChanged and waited on by WaitForRadioReset. SwitchRadioMode resets
        /// it before sending anything, and Dispose releases it.
        /// </summary>
        private AutoResetEvent _radioResetEvent;

        /// <summary>
        /// Cached device information. ReadDeviceInfo refreshes and clones it, and the CpuID and TEI
        /// getters fill it in on demand.
        /// </summary>
        private TetraDeviceInfo _devInfo;

        /// <summary>
        /// _switchedRadioType and _switchedRadioMode hold the type and mode from the last attach
        /// message whose radio id matched this profile, and SwitchRadioMode compares them with the
        /// requested mode after waiting. They are not cleared between switches: before any attach
        /// the mode is INVALID, and after one it keeps the last value seen.
        /// </summary>
        private TetraRadioType _switchedRadioType;
        /// <summary>
        /// _rpCpuID and _rpDevMode cache the CPU id and mode read by GetRPIndication.
        /// RPGetTerminalID reuses them and only queries the radio while they are still empty or
        /// INVALID.
        /// </summary>
        private string _rpCpuID = string.Empty;
        private DeviceMode _rpDevMode = DeviceMode.INVALID;
        private DeviceMode _switchedRadioMode = DeviceMode.INVALID;

        // LockObject used for serializing object property access since multithreaded writes on the pipe.
        private object _propertyAccessLock = new object();
        #endregion

        /// <summary>
        /// Typed view of the same field that Profile exposes, with no cast on set.
        /// </summary>
        public TetraRadioProfile RadioProfile
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _radioProfile;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _radioProfile = value;
                }
            }
        }

        /// <summary>
        /// Read-only; the pipe is fixed by the constructor.
        /// </summary>
        public ICommunicationPipe Transport
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _transport;
                }
            }
        }

        /// <summary>
        /// Hands out the very lock the properties use, so a caller can hold it across several
        /// property accesses. Monitor locks are reentrant, so the properties still work inside that
        /// lock on the same thread.
        /// </summary>
        public object PropertyLock
        {
            get
            {
                return _propertyAccessLock;
            }
        }

        /// <summary>
        /// Not locked, unlike the other properties. The setter narrows with 'as', so assigning a
        /// DeviceInfo that is not a TetraDeviceInfo sets the cache to null.
        /// </summary>
        public DeviceInfo DevInfo
        {
            get { return _devInfo; }
            set { _devInfo = value as TetraDeviceInfo; }
        }


        /// <summary>
        /// A null TEI is normalized to an empty string in the cache, so readers never get null.
        /// Test for a missing TEI with IsNullOrEmpty, as SwitchRadioMode does.
        /// </summary>
        public string TEI
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    if (String.IsNullOrEmpty(_devInfo.TEI))
                    {
                        _devInfo.TEI = String.Empty;
                    }

                    return _devInfo.TEI;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _devInfo.TEI = value;
                }
            }
        }

        /// <summary>
        /// Always returns true and sends nothing to the radio.
        /// </summary>
        public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return true;
        }
        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        /// <summary>
        /// status if software radio product supports differential write
        /// </summary>
        public bool DifferentialWriteCapableRadio { get; set; }

        /// <summary>
        /// The session id and operation are ignored: opening a session only opens the pipe's port.
        /// CloseSession likewise only closes it and ignores pendingDeploy.
        /// </summary>
        public void OpenSession(ushort sessionID, RadioOperation operation)
        {
            _transport.OpenPort();
        }

        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
            _transport.ClosePort();
        }

        /// <summary>
        /// Always false, whatever DifferentialWriteCapableRadio holds.
        /// </summary>
        public virtual bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
        {
            return false;
        }

        /// <summary>
        /// ReadDevice and WriteDevice throw NotSupportedException on every call.
        /// </summary>
        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            throw new NotSupportedException();
        }

        public PbaObject WriteDevice(PbaObject writePBA, ushort sessionID, string pcrNewPassword, bool hostedDepotOperation)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Refreshes the cache from the profile and the radio first, then returns a clone rather
        /// than the cached instance. ConstructDeviceInfo catches its own errors, so this returns
        /// even when the AT queries fail.
        /// </summary>
        public DeviceInfo ReadDeviceInfo()
        {
            ConstructDeviceInfo();
            return _devInfo.Clone() as DeviceInfo;
        }

        /// <summary>
        /// The Radio server calls this function when the switch radio sequence is started (SwitchMOde,SetMassStorage,SetProgramming)
        /// </summary>
        public virtual void SwitchRadioMode(DeviceMode mode)
        {
            // perf starts as a fixed label and is replaced with the from/to mode text inside try,
            // so the performance entry written in finally always has a label.
            string perf = "TetraBMPATSeqManager.SwitchMode";
            // Profile is cast to TetraRadioProfile for its Path; Profile and RadioProfile read the
            // same field.
            TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "TetraBMPATSeqManager.SwitchMode()");
            TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "USB Location is " + Profile.PhysicalLocation);
            try
            {
                perf = String.Format("TetraBMPATSeqManager.SwitchMode from mode {0} to mode {1}", Profile.DeviceMode, mode);
                LoggerUtil.SetTimeStampLabel(perf);

                // The handler is subscribed before any reset is sent, so an attach that arrives
                // quickly is still caught. Finally removes it on every exit path; removing a newly
                // created delegate works because delegates compare equal by target and method.
                TetraPnPMonitor.Instance.DeviceAttached += new EventHandler<TetraPnPMsgEventArgs>(Instance_DeviceChanged);

                // Clears any signal left by an earlier attach, so the wait below only completes on
                // a message that arrives during this switch.
                _radioResetEvent.Reset();

                // Only switches from ProgrammingMode or NormalMode are handled. Any other current
                // mode throws UNSUPPORTED_OPERATION before anything is sent.
                DeviceMode currentMode = Profile.DeviceMode;
                switch (currentMode)
                {
                    case DeviceMode.ProgrammingMode:
                    case DeviceMode.NormalMode:
                        
                        // if switch to MSD mode
                        if (mode == DeviceMode.TbMode || mode == DeviceMode.MassStorageMode)
                        {
                            // TbMode and MassStorageMode targets both send the program-mode reset
                            // with rpProg true. Its return code is not checked here; success is
                            // judged later by the mode the radio re-attaches in.
                            ATResetRadioToProgMode(true); // intentionally use ATResetRadioToProgMode for msd switch
                        }
                        else if (mode == DeviceMode.OTAProgMode)
                        {
                            // The OTA switch registers the radio with the PnP monitor's
                            // mass-storage switch list keyed by TEI, so an empty TEI aborts with
                            // NO_CONNECTION before anything is sent.
                            if (String.IsNullOrEmpty(TEI))
                                throw new CCustomException(CommRC.NO_CONNECTION.ToString(), "TEI is empty for mass storage switch");

                            // The item carries the TEI, the CPU id and the profile's locations and
                            // path, with an empty last argument. Reading CpuID here may query the
                            // radio if the id is not cached.
                            MassStorageSwitchItem msSwitchItem = new MassStorageSwitchItem(TEI, CpuID, RadioProfile.PhysicalLocation, RadioProfile.UniqueLocation,
                                RadioProfile.Path, "");
                            TetraPnPMonitor.Instance.MsSwitchInfo.AddRadioForMassStorageSwitch(msSwitchItem);

                            // Blocks in the PnP monitor's switch helper before the AT reset is
                            // sent; the radio was registered just above.
                            TetraPnPMonitor.Instance.MsSwitchInfo.WaitForMassStorageSwitchTimer();

                            CommRC result = ATResetRadioToMassStorageMode();
                            TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "AT command result: " + result.ToString());
                            //Sometimes the AT command will see radio is busy after switching radio to Prog mode
                            //if result is busy we need to wait some time again to make sure the radio is free for AT command
                            if (result == CommRC.RADIO_BUSY)
                            {
                                // A count of 5 tested with post-decrement runs the body five
                                // times, so the command is sent at most six times in all, with 500
                                // ms before each retry (about 2.5 s of sleeping at most). The loop
                                // stops early on any result other than busy, whether success or
                                // failure.
                                int count = 5;
                                while (count-- > 0)
                                {
                                    //Retry a few times with delay to make sure sending AT command success
                                    TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "Device is busy for AT switch mass-storage mode, retry");
                                    Thread.Sleep(500);
                                    result = ATResetRadioToMassStorageMode();
                                    if (result != CommRC.RADIO_BUSY)
                                        break;
                                }
                            }
                            // Any final result other than SUCCESS, including a radio still busy
                            // after every retry, removes the radio from the switch list and throws
                            // _IGN_SW_OTA_USE_DM_SWITCH.
                            if (result != CommRC.SUCCESS)
                            {
                                TetraPnPMonitor.Instance.MsSwitchInfo.RemoveRadioForMassStorageSwitch(TEI);

                                throw new CCustomException(CommRC._IGN_SW_OTA_USE_DM_SWITCH.ToString(), "Switch mass storage AT command fail: " + result.ToString());
                            }
                        }
                        //if switch to tai mode, we do nothing
                        else if (mode == DeviceMode.TrustedAuthMode)
                        {
                        }
                        // Any other target, such as ProgrammingMode or NormalMode, sends nothing
                        // here and goes straight on to the wait below.
                        break;
                    default:
                        throw new CCustomException(CommRC.UNSUPPORTED_OPERATION.ToString());
                }               

                //Radio will not pnp in tai mode, thus no need to wait
                if (mode != DeviceMode.TrustedAuthMode)
                {
                    // WaitForRadioReset only logs on timeout and does not throw, so a timeout
                    // shows up below as a mode mismatch.
                    WaitForRadioReset();
                }

                // After the wait, the last attach mode must equal the requested mode. Example: a
                // MassStorageMode request whose radio re-attached in NormalMode leaves
                // _switchedRadioMode at NormalMode, which differs, so UNSUPPORTED_OPERATION is
                // thrown. The one mismatch that passes is a ProgrammingMode request when the
                // recorded type is I_ND_TABLET, whatever mode was seen.
                if (mode != DeviceMode.TrustedAuthMode && _switchedRadioMode != mode)
                {
                    if (_switchedRadioType == TetraRadioType.I_ND_TABLET && mode == DeviceMode.ProgrammingMode)
                    {
                        if (_switchedRadioMode == DeviceMode.NormalMode)
                        {
                            //this is ok. do nothing here
                        }
                    }
                    else
                    {
                        // A failed OTA switch takes the radio off the mass-storage switch list
                        // before throwing.
                        if (mode == DeviceMode.OTAProgMode)
                            TetraPnPMonitor.Instance.MsSwitchInfo.RemoveRadioForMassStorageSwitch(TEI);

                        throw new CCustomException(CommRC.UNSUPPORTED_OPERATION.ToString());
                    }
                }

            }
            #region exceptions
            catch (CCustomException ex)
            {
                // Custom errors are logged to both loggers and rethrown unchanged. Any other
                // exception is wrapped as FAIL, with the original kept as the inner exception.
                TransportLogger.Error(ex, (Profile as TetraRadioProfile).Path, ex.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, ex.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, (Profile as TetraRadioProfile).Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.FAIL.ToString(), "Generic exception", ex);
            }
            finally
            {
                // Runs on every exit, so the handler never stays attached to the monitor singleton
                // after this call returns or throws.
                TetraPnPMonitor.Instance.DeviceAttached -= new EventHandler<TetraPnPMsgEventArgs>(Instance_DeviceChanged);
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(perf, "");
                TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "Leave TetraBMPATSeqManager.SwitchMode()");
                TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "USB Location is " + Profile.PhysicalLocation);
            }
            #endregion

        }
        #region Cancel Operation
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            //Bmat doesn't support, Hence always return cached DevInfo
            ConstructDeviceInfo();
            // Same refresh-then-clone as ReadDeviceInfo, returned through the TetraDeviceInfo
            // type.
            return _devInfo.Clone() as TetraDeviceInfo;
        }
        #endregion

        /// <summary>
        /// ReadBlocks and every language-pack member down to WriteTTSLanguagePacks throw
        /// NotSupportedException on every call.
        /// </summary>
        public PbaObject ReadBlocks<T>(ICollection<T> blockList)
        {
            throw new NotSupportedException();
        }

        public LanguagePackData ReadLanguagePacksInfo()
        {
            throw new NotSupportedException();
        }

        public void WriteLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        public void DeleteLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        public LanguagePackData ReadTTSLanguagePacksInfo()
        {
            throw new NotSupportedException();
        }

        public void DeleteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }

        public void WriteTTSLanguagePacks(LanguagePackData langPackData)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Tetra radios take no capability files.
        /// </summary>
        public void EnableFeatures(FileItem capabilityFile)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Tetra radios carry no digital signature.
        /// </summary>
        public void UpdateDigitalSignature(ExtendedDeviceInfo extendedDeviceInfo)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// SendFPGAErase, SendFPGAReset, EnableFeature and ReadHashInputAndValidate throw
        /// NotImplementedException rather than NotSupportedException.
        /// </summary>
        public void SendFPGAErase(UpdateFileType fileType)
        {
                throw new NotImplementedException();
        }

        public void SendFPGAReset(UpdateFileType fileType)
        {
            throw new NotImplementedException();
        }
        public void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
        {
            throw new NotImplementedException();
        }

        public string ReadHashInputAndValidate(PbaObject validatePba, List<DataBlockItem> blockList)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IUpdatesMacAddress Members

        public void UpdateMACAddress(byte[] macAddress)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IFwdl Members
        /// <summary>
        /// Throws CommonException with COMM_RC_UNSUPPORTED_OPERATION, a different exception type
        /// from the other unsupported members.
        /// </summary>
        public bool SetFWDLConfig(ushort tg, string version)
        {
            //BMAT does not support FWDL Mode
            throw new CommonException(CommonErrorCode.COMM_RC_UNSUPPORTED_OPERATION);
        }

        #endregion
        #region General Commands

        public void SwitchModeNoWait(CommonUtil.DeviceMode mode)
        {
            // Uses the same current-mode check as SwitchRadioMode, but nothing subscribes to PnP
            // and nothing waits. It returns as soon as the AT reset is sent and does not confirm
            // the new mode.
            string perf = "TetraBMPATSeqManager.SwitchModeNoWait";
            TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "TetraBMPATSeqManager.SwitchModeNoWait()");
            TransportLogger.WriteInfo((Profile as TetraRadioProfile).Path, "USB Location is " + Profile.PhysicalLocation);
            try
            {
                perf = String.Format("TetraBMPATSeqManager.SwitchMode from mode {0} to mode {1}", RadioProfile.DeviceMode, mode);
                LoggerUtil.SetTimeStampLabel(perf);

                // Only TbMode and MassStorageMode targets send anything. OTAProgMode,
                // TrustedAuthMode and other targets return without a command, and a current mode
                // other than Programming or Normal throws UNSUPPORTED_OPERATION.
                DeviceMode currentMode = Profile.DeviceMode;
                switch (currentMode)
                {
                    case DeviceMode.ProgrammingMode:
                    case DeviceMode.NormalMode:
                        // if switch to MSD mode
                        if (mode == DeviceMode.TbMode || mode == DeviceMode.MassStorageMode)
                        {
                            ATResetRadioToProgMode(true); // intentionally use ATResetRadioToProgMode for MSD switch
                        }
                        //if switch to tai mode, we do nothing 
                        else if (mode == DeviceMode.TrustedAuthMode)
                        {
                        }
                        break;
                    default:
                        throw new CCustomException(CommRC.UNSUPPORTED_OPERATION.ToString());
                }
            }
            #region exceptions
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
                throw new CCustomException(CommRC.FAIL.ToString(), "Generic exception", ex);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(perf, "");
                TransportLogger.WriteInfo(RadioProfile.Path, "Leave TetraBMPATSeqManager.SwitchModeNoWait()");
                TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            }
            #endregion
        }

        public virtual void GeneralOperation(TetraGeneralCommandCode commandCode, byte[] inputBuffer, out byte[] outputBuffer)
        {
            // outputBuffer stays null unless a case sets it; SWITCH_MODE_NOWAIT, OPEN_PIPE and
            // CLOSE_PIPE return it null.
            outputBuffer = null;
            try
            {
                // Each case has one shape: decode inputBuffer if the command takes input, run one
                // private helper, wrap its CommRC and data in a result object, and
                // binary-serialize that into outputBuffer. AT failures come back inside the result
                // object, not as exceptions.
                switch (commandCode)
                {
                    case TetraGeneralCommandCode.SEND_AT_COMMAND:
                        {
                            // The input must deserialize to an allowed type and then cast to
                            // string. A payload of another allowed type, such as a bool, fails the
                            // cast and is reported as FAIL by the generic catch.
                            string msg = (string)DeserializeBinary(inputBuffer);
                            string replyMsg = string.Empty;
                            CommRC result = ATExecuteCustomMessage(msg, out replyMsg);
                            CustomerATMsg msgReply = new CustomerATMsg();
                            msgReply.OperationResult = result;
                            msgReply.CustomerMsg = replyMsg;
                            outputBuffer = SerializeBinary(msgReply);
                        }
                        break;
                    case TetraGeneralCommandCode.GET_BATTERY_STATUS:
                        {
                            BatteryStatus bat = new BatteryStatus();
                            
                            int bcl = 0;
                            int bcs = 0;
                            
                            // bcs and bcl are passed to the caller as the radio reported them; the
                            // mapping to PowerSupplyStatus is used only by ConstructDeviceInfo.
                            CommRC result = ATGetBatteryStatus(out bcs, out bcl);
                            bat.BCL = bcl;
                            bat.BCS = bcs;
                            bat.OperationResult = result;

                            outputBuffer = SerializeBinary(bat);
                        }
                        break;
                    case TetraGeneralCommandCode.GET_RADIO_MODE:
                        {
                            DeviceMode devMode = DeviceMode.INVALID;
                            CommRC retVal = ATGetDeviceMode(out devMode);
                            ATDeviceMode atDevMode = new ATDeviceMode();
                            atDevMode.DevMode = devMode;
                            atDevMode.OperationResult = retVal;

                            outputBuffer = SerializeBinary(atDevMode);
                        }
                        break;
                    case TetraGeneralCommandCode.GET_EMERGENCY_STATUS:
                        {
                            bool bInEmergency = false;
                            CommRC result = ATReadEmergencyStatus(out bInEmergency);
                            ATEmergencyStatus atEmergencyStatus = new ATEmergencyStatus();
                            atEmergencyStatus.OperationResult = result;
                            atEmergencyStatus.InEmergency = bInEmergency;
                            outputBuffer = SerializeBinary(atEmergencyStatus);
                        }
                        break;
                    case TetraGeneralCommandCode.GET_MANUINFO:
                        {
                            RadioManuInfo radioInfo = null;
                            CommRC result = ATGetRadioInfo(out radioInfo);

                            ATRadioManuInfo atInfo = new ATRadioManuInfo();
                            atInfo.RadioATInfo = radioInfo;
                            atInfo.OperationResult = result;

                            outputBuffer = SerializeBinary(atInfo);
                        }
                        break;
                    case TetraGeneralCommandCode.RESET_RADIO_TO_PROG:
                        {
                            // The bool becomes the rpProg flag of the reset message. The reply is
                            // the bare CommRC, serialized as an enum value.
                            bool rpProg = (bool)DeserializeBinary(inputBuffer);

                            CommRC retVal = ATResetRadioToProgMode(rpProg);

                            outputBuffer = SerializeBinary(retVal);
                        }
                        break;
                    case TetraGeneralCommandCode.RP_SETSTATE:
                        {
                            RPDeivceState rpState = (RPDeivceState)DeserializeBinary(inputBuffer);
                            CommRC retVal = ATSetRPState(rpState);

                            outputBuffer = SerializeBinary(retVal);
                        }
                        break;
                    case TetraGeneralCommandCode.RP_INDICATION:
                        {
                            // GetRPIndication fills this object in place, so the instance created
                            // here is the one serialized.
                            RPStatusIndicationInfo indication = new RPStatusIndicationInfo();
                            GetRPIndication(indication);

                            outputBuffer = SerializeBinary(indication);
                        }
                        break;

                    case TetraGeneralCommandCode.RP_TERMINALID:
                        {
                            RPTerminalIDInfo terminalInfo = new RPTerminalIDInfo();
                            RPGetTerminalID(terminalInfo);

                            outputBuffer = SerializeBinary(terminalInfo);
                        }
                        break;

                    case TetraGeneralCommandCode.RP_VERSIONINFO:
                        {
                            RPVersionInfo versionInfo = new RPVersionInfo();
                            // The helper replaces versionInfo. If the helper throws, nothing is
                            // serialized and the exception goes to the catches below.
                            GetRPVersionInfo(out versionInfo);

                            outputBuffer = SerializeBinary(versionInfo);
                        }
                        break;

                    case TetraGeneralCommandCode.RP_VERREQREPLY:
                        {
                            CommRC retVal = SendVerReqReply();

                            outputBuffer = SerializeBinary(retVal);
                        }
                        break;
                    case TetraGeneralCommandCode.SWITCH_MODE_NOWAIT:
                        {
                            CommonUtil.DeviceMode mode = (CommonUtil.DeviceMode)DeserializeBinary(inputBuffer);
                            // This command has no output; errors from the switch come back as
                            // exceptions.
                            this.SwitchModeNoWait(mode);
                        }
                        break;
                    case TetraGeneralCommandCode.OPEN_PIPE:
                        {
                            this.OpenPipe();
                        }
                        break;
                    case TetraGeneralCommandCode.CLOSE_PIPE:
                        {
                            this.ClosePipe();
                        }
                        break;
                    #region DMS related
                    // The three DMS commands expect an 8-character access code. Any other length
                    // comes back as NO_CONNECTION inside the result, without contacting the radio.
                    case TetraGeneralCommandCode.GET_DMS:    //Scorpio not support
                        {
                            string accessCode = (string)DeserializeBinary(inputBuffer);
                            string data = string.Empty;
                            CommRC result = ATGetDMS(accessCode, out data);                            
                            CustomerATMsg msgReply = new CustomerATMsg();
                            msgReply.OperationResult = result;
                            msgReply.CustomerMsg = data;
                            outputBuffer = SerializeBinary(msgReply);
                        }
                        break;
                    case TetraGeneralCommandCode.ERASE_DMS:  //Scorpio not support
                        {
                            string accessCode = (string)DeserializeBinary(inputBuffer);
                            CommRC result = ATEraseDMS(accessCode);
                            outputBuffer = SerializeBinary(result);
                        }
                        break;
                    case TetraGeneralCommandCode.CHANGE_DMS_ACCESS_CODE:  //Scorpio not support
                        {
                            // The input must be an ATChangeDMSCodeInfo; only its AccessCode is
                            // length-checked by the helper.
                            ATChangeDMSCodeInfo info = (ATChangeDMSCodeInfo)DeserializeBinary(inputBuffer);
                            CommRC result = ATChangeDMSAccessCode(info.AccessCode,info.DefaultAccessCode);
                            outputBuffer = SerializeBinary(result);
                        }
                        break;
                    #endregion
                    default:
                        // Unknown command codes throw UNSUPPORTED_OPERATION, which the first catch
                        // rethrows unchanged.
                        throw new CCustomException(CommRC.UNSUPPORTED_OPERATION.ToString());

                }
            }
            #region exceptions
            catch (CCustomException cEx)
            {
                TransportLogger.Error(cEx, RadioProfile.Path, cEx.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(cEx, cEx.ErrorID);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a CCustomException with FAIL. This includes a
                // SerializationException from the binder and an InvalidCastException from a cast
                // above.
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "Generic Error");
                throw new CCustomException(CommRC.FAIL.ToString(), "Generic exception", ex);
            }
            #endregion

        }
        #region pnp
        /// <summary>
        /// WriteSoftware through GetFdtInfo throw NotSupportedException on every call.
        /// </summary>
        public void WriteSoftware(string swFilePath, bool bResetProgress = true)
        {
            throw new NotSupportedException();
        }

        public LanguagePackData ReadRadioFirmwareDefinedFlashPacks()
        {
            throw new NotSupportedException();
        }

        public byte[] ReadCPData(string blockID, uint offset, ushort size)
        {
            throw new NotSupportedException();
        }

        public bool IsLLPAvailable()
        {
            throw new NotSupportedException();
        }
        public bool TurnOffRadio()
        {
            throw new NotSupportedException();
        }

        public void UpgradeFlashStrap(PbaObject pbaObject, bool bResetProgress = true)
        {
            throw new NotSupportedException();
        }

        public void EraseRadioFromTo(UInt32 startAddress, UInt32 size, bool bForceErase = false)
        {
            throw new NotSupportedException();
        }

        public MemoryImage ReadImageWithProgressUpdate(string address, uint size)
        {
            throw new NotSupportedException();
        }

        public void WriteImage(MemoryImage image, ProgressStatus status = ProgressStatus.WRITE_IMAGE, bool bResetProgress = false)
        {
            throw new NotSupportedException();
        }
        #endregion
        public FDTInfo GetFdtInfo(FDTType fdtType)
        {
            throw new NotSupportedException();
        }
        #endregion


        #region DeviceInfo

        /// <summary>
        /// CPU unique ID will be read from radio if not already read and updated in TetraSeqManager.
        /// </summary>
        public virtual string CpuID
        {
            // The lock is held while GetCpuID may send up to five AT queries with one-second
            // pauses, so other locked properties block for that long.
            get
            {
                lock (_propertyAccessLock)
                {
                    return GetCpuID();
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

        #endregion

        public IRadioProfile Profile
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _radioProfile;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _radioProfile = value as TetraRadioProfile;
                }
            }
        }

        /// <summary>
        /// Invalidate the internal cached information related to PnP
        /// </summary>
        /// <param name="onlyCPInfo">if this parameter is true, we only invalidate PnP, FDT and radio readable info</param>
        public void Invalidate(bool onlyCPInfo)
        {
            lock (_propertyAccessLock)
            {
                // With onlyCPInfo false, the hardware identity (HwID, CpuID, ARP) is cleared too,
                // so the next CpuID read goes back to the radio; with true, those values are kept.
                // TEI and the radio-readable fields are always reset.
                if (!onlyCPInfo)
                {
                    _devInfo.HwID = 0;
                    _devInfo.CpuID = string.Empty;
                    _devInfo.ARP = null;
                }
                _devInfo.TEI = string.Empty;

                _devInfo.ModelNumber = string.Empty;
                // Numeric fields are reset to -1 here, while ConstructDeviceInfo uses 0 as its
                // default for the same fields.
                _devInfo.Issi = -1;
                _devInfo.HomeMCC = -1;
                _devInfo.HomeMNC = -1;
                _devInfo.CodeplugVersion = string.Empty;
                _devInfo.SoftwareVersion = string.Empty;
                _devInfo.PartionHealthState = -1;
                _devInfo.RpVerInfo = null;
            }
        }

        /// <summary>
        /// Erase Radio
        /// </summary>
        public void EraseRadio(List<string> sections)
        {
            // EraseRadio and WaitForCancelReading throw NotSupportedException on every call.
            throw new NotSupportedException();
        }

        public virtual void WaitForCancelReading()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// OpenPipe and ClosePipe do nothing when the transport is null, unlike OpenSession and
        /// CloseSession, which call the port directly.
        /// </summary>
        protected void OpenPipe()
        {
            if (_transport != null)
            {
                _transport.OpenPort();
            }
        }
        protected void ClosePipe()
        {
            if (_transport != null)
            {
                _transport.ClosePort();
            }
        }

        /// <summary>
        /// Serializes with BinaryFormatter into a memory stream and returns a new array copied from
        /// the stream's internal buffer (GetBuffer). GeneralOperation hands that array back as
        /// outputBuffer.
        /// </summary>
        protected byte[] SerializeBinary(object request)
        {
            byte[] buf = null;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();

                bf.Serialize(ms, request);

                byte[] temp = ms.GetBuffer();

                buf = new byte[temp.Length];
                Array.Copy(temp, buf, temp.Length);
            }
            return buf;
        }

        /// <summary>
        /// Every input decoded here goes through GeneralOperationBinder, so a payload naming a type
        /// outside its list throws SerializationException before that object is built.
        /// </summary>
        protected object DeserializeBinary(byte[] buf)
        {
            object response = null;
            using (MemoryStream ms = new MemoryStream(buf))
            {
                ms.Position = 0;

                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new GeneralOperationBinder();

                response = bf.Deserialize(ms);
            }
            return response;
        }

        /// <summary>
        /// Matches on the full type name plus the simple assembly name parsed through AssemblyName,
        /// so the version, culture and public key token recorded in the stream are ignored. Any
        /// type not in the list throws.
        /// </summary>
        private sealed class GeneralOperationBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// The list holds exactly the types GeneralOperation casts its input to: string, bool,
            /// RPDeivceState, DeviceMode and ATChangeDMSCodeInfo.
            /// </summary>
            private static readonly Type[] _allowedTypes = new Type[] { typeof(string), typeof(bool), typeof(RPDeivceState), typeof(CommonUtil.DeviceMode), typeof(ATChangeDMSCodeInfo) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                string asmName = new System.Reflection.AssemblyName(assemblyName).Name;
                foreach (Type t in _allowedTypes)
                {
                    if (t.FullName == typeName && t.Assembly.GetName().Name == asmName)
                        return t;
                }
                throw new System.Runtime.Serialization.SerializationException("Unexpected type: " + typeName);
            }
        }
        #region IDisposable Members
        /// <summary>
        /// Instance_DeviceChanged also reads this flag, so a PnP message that arrives after
        /// disposal does not touch the released event.
        /// </summary>
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once. Only the reset event is released; the transport is not
        /// closed here. The same steps run whether the call comes from Dispose or from the
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (_radioResetEvent != null)
            {
                _radioResetEvent.Dispose();
                _radioResetEvent = null;
            }

            _disposed = true;
        }

        ~TetraBMPATSeqManager()
        {
            Dispose(false);
        }

        #endregion IDisposable Members
        #region private function

        /// <summary>
        /// Scans the attach batch for this profile's radio id. A match records mode and type even
        /// for modes that do not count; only MassStorage, Normal, Programming or OTAProgMode set
        /// the event and stop the scan, so a later match in the same batch can overwrite the
        /// recorded values. Exceptions are logged and swallowed so they do not propagate into the
        /// monitor's event raising.
        /// </summary>
        void Instance_DeviceChanged(object sender, TetraPnPMsgEventArgs e)
        {
            if (_disposed)
                return;
            try
            {
                for (int i = 0; i < e.MsgList.Count; i++)
                {
                    if (e.MsgList[i].RadioId == RadioProfile.RadioIdString)
                    {
                        _switchedRadioMode = e.MsgList[i].DevMode;
                        _switchedRadioType = e.MsgList[i].RadioType;
                        if (e.MsgList[i].DevMode == DeviceMode.MassStorageMode 
                            || e.MsgList[i].DevMode == DeviceMode.NormalMode
                            || e.MsgList[i].DevMode == DeviceMode.ProgrammingMode
                            || e.MsgList[i].DevMode == DeviceMode.OTAProgMode)
                        {
                            _radioResetEvent.Set();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "Exception in TetraBMPATManager.Instance_DeviceChanged: " + ex.Message);
            }
        }

        /// <summary>
        /// Waits up to RP_RESET_TIMEOUT for the attach signal. On timeout it logs, and for a
        /// reliable pipe it also logs the USB hub port status, but it returns normally; the caller
        /// judges the outcome from _switchedRadioMode.
        /// </summary>
        private void WaitForRadioReset()
        {
            if (!_radioResetEvent.WaitOne(TetraCommConstants.RP_RESET_TIMEOUT, false))
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "TetraBMPATSeqManager.WaitForRadioReset: reset radio timed out");
                if (Transport != null && (Transport as TetraCommPipe).Reliable)
                {
                    USB_CONNECTION_STATUS status = USB_CONNECTION_STATUS.DeviceNoStatus;
                    if (USBDiagnose.GetUSBPortStatus(RadioProfile.USBHubInstance, RadioProfile.USBHubPortNumber,RadioProfile.Path, out status))
                    {
                        string reason = USBDiagnose.ConnectionStatusCodeToStr(status);
                        TransportLogger.WriteInfo(RadioProfile.Path, "Connection Status is: " + reason);
                    }
                }
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("TetraBMPATSeqManager.WaitForRadioReset: reset radio timed out");
            }
        }

        /// <summary>
        /// Copies connection and location data from the profile and fills the CPU id and TEI, which
        /// may query the radio. It then overwrites the radio-readable fields with empty or zero
        /// defaults and adds battery data when that AT query succeeds. Any exception stops the
        /// remaining steps and is only logged, so the cache can be left partly refreshed.
        /// </summary>
        private void ConstructDeviceInfo()
        {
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

                // CpuID is read twice. After a successful first read the second returns the cached
                // value, but if the first read fails, the second repeats the whole retry loop.
                _devInfo.CpuID = CpuID;
                RadioProfile.TetraUID = CpuID;
                _devInfo.TEI = TEI;

                _devInfo.UsbHubInstance = RadioProfile.USBHubInstance;
                _devInfo.UsbHubPortNumber = RadioProfile.USBHubPortNumber;


                //Default Values
                _devInfo.CodeplugVersion = string.Empty;
                _devInfo.ModelNumber = string.Empty;
                _devInfo.SerialNumber = string.Empty;
                _devInfo.HomeMCC = 0;
                _devInfo.HomeMNC = 0;
                _devInfo.Issi = 0;
                _devInfo.SoftwareVersion = string.Empty;
                _devInfo.PartionHealthState = 0;
                // HwID is zeroed on every refresh, even though Invalidate(true) keeps it.
                _devInfo.HwID = 0;
                _devInfo.CpuType = string.Empty;
                _devInfo.FlashID = 0;
                _devInfo.FlashVID = 0;

                _devInfo.ModelNumber = string.Empty;

                int bcs;
                int bcl;
                // PowerStatus and BatteryLevel keep their earlier values when the battery query
                // does not succeed.
                if (ATGetBatteryStatus(out bcs, out bcl) == CommRC.SUCCESS)
                {
                    _devInfo.PowerStatus = GetPowerSupplyEnumValue(bcs);
                    _devInfo.BatteryLevel = bcl;
                }

            }
            catch
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "Error in constructDeviceInfo().");

            }
        }

        /// <summary>
        /// Returns the cached CPU id when there is one. Otherwise a retry count of 5 with
        /// post-decrement gives up to five ATGetRadioInfo attempts, each failure followed by a
        /// one-second sleep, so a silent radio costs about five seconds. A successful reply with an
        /// empty cpuID also ends the loop and counts as failure. No failure escapes: the exception
        /// thrown below is caught and logged, and the cache is set to empty before it is returned.
        /// </summary>
        private string GetCpuID()
        {
            try
            {
                if (String.IsNullOrEmpty(_devInfo.CpuID))
                {
                    int retryCount = 5;
                    CommRC result = CommRC.SUCCESS;
                    while (retryCount-- > 0)
                    {
                        RadioManuInfo radioInfo = null;

                        result = ATGetRadioInfo(out radioInfo);
                        if (result == CommRC.SUCCESS)
                        {
                            _devInfo.CpuID = radioInfo.cpuID;
                            break;
                        }
                        Thread.Sleep(1000);
                    }

                    if (String.IsNullOrEmpty(_devInfo.CpuID))
                        throw new CCustomException(result.ToString(), "Get CPU ID via AT Command Failed");
                }
            }
            #region exceptions
            catch (CCustomException ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex.ErrorID, ex);
                TransportLogger.Error(ex, (Profile as TetraRadioProfile).Path, ex.ErrorID);
                _devInfo.CpuID = string.Empty;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", ex);
                TransportLogger.Error(ex, (Profile as TetraRadioProfile).Path, "Generic Error");
                _devInfo.CpuID = string.Empty;
            }
            #endregion
            return _devInfo.CpuID;
        }

        /// <summary>
        /// Sends the program-mode reset with the rpProg flag and maps the message's operation
        /// result to CommRC. An OverflowException from the message is logged and not rethrown;
        /// other exceptions reach the caller.
        /// </summary>
        protected CommRC ATResetRadioToProgMode(bool rpProg)
        {
            CommRC result = CommRC.SUCCESS;
            if (_transport == null)
            {
                result = CommRC.NO_CONNECTION;
            }

            if (result == CommRC.SUCCESS)
            {
                try
                {
                    using (ATResetToProgMode ats = new ATResetToProgMode(_transport, rpProg))
                    {
                        ats.ExecuteMessage();
                        result = SbepOpResultToCommRC.Covert(ats.OperationResult);
                    }
                }
                catch (OverflowException ex)
                {
                    CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "OverflowException in ATResetRadioToMassStorageMode");
                }
            }
            return result;
        }

        /// <summary>
        /// This pattern is shared by the AT helpers: NO_CONNECTION without a transport, otherwise
        /// run the message inside using so it is disposed, copy out its data and convert its
        /// operation result. reply stays empty when nothing was sent.
        /// </summary>
        private CommRC ATExecuteCustomMessage(string msg, out string reply)
        {
            CommRC retOpcode = CommRC.SUCCESS;
            reply = string.Empty;
            if (_transport == null)
                retOpcode = CommRC.NO_CONNECTION;

            if (retOpcode == CommRC.SUCCESS)
            {
                using (ATCustomMessage atm = new ATCustomMessage(_transport, msg))
                {
                    atm.ExecuteMessage();
                    reply = atm.ReplyStr;
                    retOpcode = SbepOpResultToCommRC.Covert(atm.OperationResult);
                }
            }

            return retOpcode;
        }

        /// <summary>
        /// bInEmergency is copied from the message even when the result is not SUCCESS, so callers
        /// check the result first, as GetRPIndication does.
        /// </summary>
        private CommRC ATReadEmergencyStatus(out bool bInEmergency)
        {
            CommRC retOpcode = CommRC.SUCCESS;
            bInEmergency = false;
            if (_transport == null)
                retOpcode = CommRC.NO_CONNECTION;
            if (retOpcode == CommRC.SUCCESS)
            {
                using (ATGetEmergencyStatus atge = new ATGetEmergencyStatus(_transport))
                {
                    atge.ExecuteMessage();
                    retOpcode = SbepOpResultToCommRC.Covert(atge.OperationResult);
                    bInEmergency = atge.IsEmergencyMode;
                }
            }

            return retOpcode;
        }

        /// <summary>
        /// devMode stays INVALID only when nothing was sent. After a send it holds whatever the
        /// message reports, whatever the result.
        /// </summary>
        private CommRC ATGetDeviceMode(out DeviceMode devMode)
        {
            CommRC retOpcode = CommRC.SUCCESS;
            devMode = DeviceMode.INVALID;

            if (_transport == null)
                retOpcode = CommRC.NO_CONNECTION;

            if (retOpcode == CommRC.SUCCESS)
            {
                using (ATGetDeviceMode atModeReq = new ATGetDeviceMode(_transport))
                {
                    atModeReq.ExecuteMessage();
                    retOpcode = SbepOpResultToCommRC.Covert(atModeReq.OperationResult);
                    devMode = atModeReq.DevMode;
                }
            }
            return retOpcode;
        }

        private CommRC ATSetRPState(RPDeivceState rpState)
        {
            CommRC retOpcode = CommRC.SUCCESS;

            if (_transport == null)
                retOpcode = CommRC.NO_CONNECTION;

            if (retOpcode == CommRC.SUCCESS)
            {
                using (ATSetRPState atSetRP = new ATSetRPState(_transport, rpState))
                {
                    atSetRP.ExecuteMessage();
                    retOpcode = SbepOpResultToCommRC.Covert(atSetRP.OperationResult);
                }
            }
            return retOpcode;
        }

        /// <summary>
        /// bcs and bcl stay 0 without a transport. GetRPIndication, ConstructDeviceInfo and
        /// GET_BATTERY_STATUS all read the radio through this helper.
        /// </summary>
        private CommRC ATGetBatteryStatus(out int bcs, out int bcl)
        {
            CommRC retOpcode = CommRC.SUCCESS;
            bcs = bcl = 0;
            if (_transport == null)
                retOpcode = CommRC.NO_CONNECTION;

            if (retOpcode == CommRC.SUCCESS)
            {
                using (ATGetBatteryStatus batReq = new ATGetBatteryStatus(_transport))
                {
                    batReq.ExecuteMessage();                    
                    retOpcode = SbepOpResultToCommRC.Covert(batReq.OperationResult);
                    bcs = batReq.BCS;
                    bcl = batReq.BCL;
                }
            }
            return retOpcode;           
        }

        /// <summary>
        /// radioInfo stays null without a transport; after a send it is the message's RadioInfo.
        /// GetCpuID and the RP helpers read its fields only on SUCCESS.
        /// </summary>
        private CommRC ATGetRadioInfo(out RadioManuInfo radioInfo)
        {
            CommRC retOpcode = CommRC.SUCCESS;
            radioInfo = null;

            if (_transport == null)
                retOpcode = CommRC.NO_CONNECTION;

            if (retOpcode == CommRC.SUCCESS)
            {
                using (ATGetRadioInfo radioReq = new ATGetRadioInfo(_transport))
                {
                    radioReq.ExecuteMessage();                    
                    retOpcode = SbepOpResultToCommRC.Covert(radioReq.OperationResult);
                    radioInfo = radioReq.RadioInfo;
                }
            }
            return retOpcode;
        }

        /// <summary>
        /// Same shape as ATResetRadioToProgMode but with the mass-storage reset message;
        /// SwitchRadioMode retries it while it returns RADIO_BUSY.
        /// </summary>
        private CommRC ATResetRadioToMassStorageMode()
        {
            CommRC result = CommRC.SUCCESS;
            if (_transport == null)
            {
                result = CommRC.NO_CONNECTION;
            }

            if (result == CommRC.SUCCESS)
            {
                try
                {
                    using (ATResetRadioToMassStorage ats = new ATResetRadioToMassStorage(_transport))
                    {
                        ats.ExecuteMessage();

                        result = SbepOpResultToCommRC.Covert(ats.OperationResult);
                    }
                }
                catch (OverflowException ex)
                {
                    CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "OverflowException in ATResetRadioToMassStorageMode");
                }
            }

            return result;
        }

        /// <summary>
        /// accessCode must be non-null. A length other than 8 is reported as NO_CONNECTION, the
        /// same code as a missing transport, and dmsData then stays empty.
        /// </summary>
        private CommRC ATGetDMS(string accessCode, out string dmsData)
        {
            CommRC result = CommRC.SUCCESS;
            dmsData = string.Empty;

            if ((_transport == null) || (accessCode.Length != 8))
            {
                result = CommRC.NO_CONNECTION;
            }

            if (result == CommRC.SUCCESS)
            {
                using (ATGetDMS ats = new ATGetDMS(_transport, accessCode))
                {
                    ats.ExecuteMessage();

                    result = SbepOpResultToCommRC.Covert(ats.OperationResult);
                    dmsData = ats.DMSData;
                }
            }

            return result;
        }

        /// <summary>
        /// Applies the same 8-character check as ATGetDMS before the erase message is sent.
        /// </summary>
        private CommRC ATEraseDMS(string accessCode)
        {
            CommRC result = CommRC.SUCCESS;

            if ((_transport == null) || (accessCode.Length != 8))
            {
                result = CommRC.NO_CONNECTION;
            }

            if (result == CommRC.SUCCESS)
            {
                using (ATEraseDMS ate = new ATEraseDMS(_transport, accessCode))
                {
                    ate.ExecuteMessage();

                    result = SbepOpResultToCommRC.Covert(ate.OperationResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Only accessCode is checked for length; defaultAccessCode is passed on as given.
        /// </summary>
        private CommRC ATChangeDMSAccessCode(string accessCode, string defaultAccessCode)
        {
            CommRC result = CommRC.SUCCESS;

            if ((_transport == null) || (accessCode.Length != 8))
            {
                result = CommRC.NO_CONNECTION;
            }

            if (result == CommRC.SUCCESS)
            {
                using (ATChangeDMSAccessCode ats = new ATChangeDMSAccessCode(_transport,accessCode,defaultAccessCode))
                {
                    ats.ExecuteMessage();

                    result = SbepOpResultToCommRC.Covert(ats.OperationResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the raw bcs value: 0 to BATTERY, 1 to EXTCHARING, 2 to EXTPOWER, 3 to FULLCHARGING,
        /// and anything else to UNKNOWN. Example: bcs 2 gives EXTPOWER, and bcs 7 gives UNKNOWN.
        /// </summary>
        private PowerSupplyStatus GetPowerSupplyEnumValue(int bcs)
        {
            PowerSupplyStatus powerStatus;
            switch (bcs)
            {
                case 0:
                    powerStatus = PowerSupplyStatus.BATTERY;
                    break;
                case 1:
                    powerStatus = PowerSupplyStatus.EXTCHARING;
                    break;
                case 2:
                    powerStatus = PowerSupplyStatus.EXTPOWER;
                    break;
                case 3:
                    powerStatus = PowerSupplyStatus.FULLCHARGING;
                    break;
                default:
                    powerStatus = PowerSupplyStatus.UNKNOWN;
                    break;
            }
            return powerStatus;
        }

        #region General Commands private functions

        /// <summary>
        /// Decides in stages whether the radio can answer an RP terminal query and records the
        /// outcome in statusIndicationInfo.OperationResult. The stages are battery first, then
        /// emergency, then TEI and mode; bRPTerminalID turns false at the first failing stage and
        /// skips the later ones.
        /// </summary>
        private void GetRPIndication(RPStatusIndicationInfo statusIndicationInfo)
        {
            CommRC result = CommRC.SUCCESS;
            // TerminalId should be the TEI of the device.
            DeviceMode et_terminalStatus = DeviceMode.INVALID;
            // Reset with clean status
            if (statusIndicationInfo == null)
                statusIndicationInfo = new RPStatusIndicationInfo();

            try
            {
                bool bRPTerminalID = true;
                // <batterstatus />
                int bcs;
                int bcl;
                // Battery gate by bcs: 0 gives TERMINAL_DEVICE_RT_LOW_BATTERY, 2 passes, 3 gives
                // ACCESSORY_UNAVAILABLE, other values give FAIL, and 1 passes only when bcl is at
                // least 60. Example: bcs 1 with bcl 45 gives ACCESSORY_UNAVAILABLE and stops,
                // while bcs 1 with bcl 60 goes on.
                if (ATGetBatteryStatus(out bcs, out bcl) == CommRC.SUCCESS)
                {
                    switch (bcs)
                    {
                        case 0://no charge
                            result = CommRC.TERMINAL_DEVICE_RT_LOW_BATTERY;
                            bRPTerminalID = false; /* low power */
                            break;

                        case 1:
                            if (bcl >= 60)// working voltage
                            {
                                result = CommRC.SUCCESS;
                            }
                            else
                            {
                                result = CommRC.ACCESSORY_UNAVAILABLE;
                                bRPTerminalID = false; /* low power */
                            }
                            break;
                        case 2: //charging by wall power                
                            result = CommRC.SUCCESS;
                            break;
                        case 3: //charging finished     
                            result = CommRC.ACCESSORY_UNAVAILABLE;
                            bRPTerminalID = false; /* low power */
                            break;
                        default:
                            result = CommRC.FAIL;
                            bRPTerminalID = false; /* low power */
                            break;
                    }
                }
                else
                {
                    CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("AT command +CBC failed in GetRPIndication");
                    result = CommRC.FAIL;
                    bRPTerminalID = false; /* low power */
                }

                //<emergency/>
                if (bRPTerminalID)
                {
                    // Emergency is only checked when the profile says NormalMode, and a failed
                    // emergency query counts as not in emergency.
                    if (Profile.DeviceMode == DeviceMode.NormalMode)
                    {
                        bool bInEmergency = false;
                        if (ATReadEmergencyStatus(out bInEmergency) == CommRC.SUCCESS && bInEmergency)
                        {
                            result = CommRC._KEASA_EMERGENCY_ON;
                            bRPTerminalID = false;
                        }
                    }
                }
                if (bRPTerminalID)
                {
                    RadioManuInfo radioInfo = null;
                    // result is overwritten here, so from this point it reflects only the TEI and
                    // mode stages.
                    result = ATGetRadioInfo(out radioInfo);
                    if (result == CommRC.SUCCESS)
                    {
                        statusIndicationInfo.TerminalId = radioInfo.TEI;
                        if (string.IsNullOrEmpty(statusIndicationInfo.TerminalId))
                        {
                            // A reply without a TEI is treated as a PnP failure.
                            result = CommRC.FATAL_PNP_FAILURE;
                        }
                        else
                        {

                            // The mode query's own result does not decide the outcome: once a TEI
                            // was read, result is set to SUCCESS below, and DevMode ends up as
                            // whatever mode the query returned.
                            result = ATGetDeviceMode(out et_terminalStatus);
                            if (result != CommRC.SUCCESS)
                            {
                                statusIndicationInfo.DevMode = DeviceMode.INVALID;
                            }

                            statusIndicationInfo.DevMode = et_terminalStatus;
                            try
                            {
                                // Status is the same underlying number reinterpreted as
                                // RPTerminalStatus, so the two enums are matched by value.
                                statusIndicationInfo.Status = (RPTerminalStatus)et_terminalStatus;
                                
                            }
                            catch
                            {
                                statusIndicationInfo.Status = RPTerminalStatus.NONE;
                            }

                            result = CommRC.SUCCESS;

                            // Caches the TEI, CPU id and mode under the property lock for
                            // RPGetTerminalID and the TEI property. The profile's mode is updated
                            // only when a valid mode came back.
                            lock (_propertyAccessLock)
                            {
                                _devInfo.TEI = statusIndicationInfo.TerminalId;

                                _rpCpuID = radioInfo.cpuID;
                                _rpDevMode = et_terminalStatus;
                                if(et_terminalStatus!= DeviceMode.INVALID)
                                    Profile.DeviceMode = et_terminalStatus;
                            }
                        }
                    }
                    else
                    {
                        // A failed radio-info query is reported as FATAL_PNP_FAILURE rather than
                        // its own code.
                        result = CommRC.FATAL_PNP_FAILURE;
                    }
                }
            }
            catch (CCustomException cEx)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(cEx.ErrorID, cEx);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", ex);
                CommRC excepCommRC = CommRC.FAIL;
                throw new CCustomException(excepCommRC.ToString(), "Generic exception", ex);
            }

            // On any failure the call sleeps one second before returning. On success it sends
            // RP_ENTERINGNORMAL to the radio and ignores that command's result. OperationResult is
            // set in both cases.
            if (result != CommRC.SUCCESS)
            {
                Thread.Sleep(1000);
            }
            else // Send Set RP state
            {
                ATSetRPState(RPDeivceState.RP_ENTERINGNORMAL);
            }
            statusIndicationInfo.OperationResult = result;
            return;
        }

        /// <summary>
        /// Returns the CPU id and terminal type, using the values cached by GetRPIndication when
        /// present and querying the radio otherwise. pairedCpuID, chSN and chDieID are always
        /// empty, and terminalType defaults to TBMODE. The result is FAIL if either query made here
        /// failed; cached values count as success.
        /// </summary>
        private CommRC RPGetTerminalID(out string cpuID, out string pairedCpuID, out string chSN, out string chDieID, out RPTerminalType terminalType)
        {
            pairedCpuID = string.Empty;
            chSN = string.Empty;
            chDieID = string.Empty;

            CommRC cpuResult = CommRC.SUCCESS;
            CommRC modeResult = CommRC.SUCCESS;

            terminalType = RPTerminalType.TBMODE;


            if (string.IsNullOrEmpty(_rpCpuID))//first command from customer UI, PC->RP_GetTerminal->Radio, where RP packet has to be received
            {
                RadioManuInfo radioInfo = null;

                cpuResult = ATGetRadioInfo(out radioInfo);
                if (cpuResult == CommRC.SUCCESS)
                {
                    _rpCpuID = radioInfo.cpuID;
                    cpuID = _rpCpuID;
                }
                else
                {
                    cpuID = string.Empty;
                }
            }
            else
            {
                cpuID = _rpCpuID; //2nd command from customer UI, PC-> TetraDevSvr->Radio. TetraDevSvr uses cached radio's CPU ID by RP packet
            }

            if (_rpDevMode == DeviceMode.INVALID)//first command from customer UI, PC->RP_GetTerminal->Radio, where RP packet has to be received
            {
                // The out argument writes straight into the _rpDevMode cache field, so the mode
                // read here is reused by later calls.
                modeResult = ATGetDeviceMode(out _rpDevMode);
                if (modeResult == CommRC.SUCCESS)
                {
                    try
                    {
                        // The terminal type is the device mode's underlying number cast to
                        // RPTerminalType.
                        terminalType = (RPTerminalType)_rpDevMode;
                    }
                    catch
                    {
                        terminalType = RPTerminalType.TBMODE;
                    }
                }
            }
            else
            {
                try
                {
                    terminalType = (RPTerminalType)_rpDevMode;//2nd command from customer UI, PC-> TetraDevSvr->Radio. TetraDevSvr uses cached radio's mode after RP packet
                }
                catch
                {
                    terminalType = RPTerminalType.TBMODE;//if none of conditions, customer UI sees "Unknown"
                }
            }

            if (cpuResult != CommRC.SUCCESS ||
                modeResult != CommRC.SUCCESS)
            {
                return CommRC.FAIL;
            }

            return CommRC.SUCCESS;
        }

        /// <summary>
        /// Fills terminalIdInfo for RP_TERMINALID, rejecting UNIVERSAL_FSU radios with
        /// _METHOD_NOT_SUPPORTED before any query. OperationResult is always set; the id fields are
        /// copied only on SUCCESS, and RawData is always null.
        /// </summary>
        private void RPGetTerminalID(RPTerminalIDInfo terminalIdInfo)
        {
            CommRC result = CommRC.SUCCESS;
            string chSN = string.Empty;
            RPTerminalType terminalType = RPTerminalType.TBMODE;
            string cpuID = string.Empty;
            string pairedCpuID = string.Empty;
            string chDieID = string.Empty;
            byte[] rawData = null;

            // Reset them with clean
            if (terminalIdInfo == null)
                terminalIdInfo = new RPTerminalIDInfo();
            try
            {
                if (RadioProfile.TetraRadioType == TetraRadioType.UNIVERSAL_FSU)
                    throw new CCustomException(CommRC._METHOD_NOT_SUPPORTED.ToString(), "Not supported exception");
                result = RPGetTerminalID(out cpuID, out pairedCpuID, out chSN, out chDieID, out terminalType);

                terminalIdInfo.OperationResult = result;

                if (result == CommRC.SUCCESS)
                {
                    terminalIdInfo.CpuID = cpuID;
                    terminalIdInfo.PairedCpuID = pairedCpuID;
                    terminalIdInfo.ChSN = chSN;
                    terminalIdInfo.ChDieID = chDieID;
                    terminalIdInfo.TermianlType = terminalType;
                    terminalIdInfo.RawData = rawData;
                }
            }
            catch (CCustomException cEx)
            {
                TransportLogger.Error(cEx, RadioProfile.Path, cEx.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(cEx.ErrorID, cEx);
                throw;
            }
            catch (Exception ex)
            {
                TransportLogger.Error(ex, RadioProfile.Path, "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", ex);
                CommRC excepCommRC = CommRC.FAIL;
                throw new CCustomException(excepCommRC.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Reads radio info and builds a V2 portable version reply; on a failed query only
        /// OperationResult is set. Example: a swVer whose characters 8 to 11 are "0412" gives
        /// PortableFwVersion 412. A swVer shorter than 12 characters, or with non-digits there,
        /// throws and ends up as a CCustomException with FAIL.
        /// </summary>
        private void GetRPVersionInfo(out RPVersionInfo versionInfo)
        {
            versionInfo = null;
            CommRC result = CommRC.SUCCESS;

            try
            {
                RadioManuInfo radioInfo = null;
                result = ATGetRadioInfo(out radioInfo);

                versionInfo = new RPVersionInfo();
                versionInfo.OperationResult = result;

                if (result == CommRC.SUCCESS)
                {
                    versionInfo.ProtocolVersion = RPProtocolVersion.V2;
                    versionInfo.TerminalType = RPTerminalType.PORTABLE;
                    versionInfo.PortableCPChanged = false;
                    versionInfo.PortableFwVersion = Convert.ToUInt16(radioInfo.swVer.Substring(8, 4));
                    versionInfo.FlashPacketNumber = 0;
                }
            }
            catch (CCustomException cEx)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(cEx.ErrorID, cEx);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", ex);
                CommRC excepCommRC = CommRC.FAIL;
                throw new CCustomException(excepCommRC.ToString(), "Generic exception", ex);
            }
        }

        /// <summary>
        /// Sends RP_OK as the reply to a version request. Any result other than SUCCESS becomes an
        /// UNSUPPORTED_OPERATION exception, so a normal return always carries SUCCESS.
        /// </summary>
        private CommRC SendVerReqReply()
        {
            CommRC result = CommRC.SUCCESS;

            try
            {
                result = ATSetRPState(RPDeivceState.RP_OK);
                if (result != CommRC.SUCCESS)
                {
                    throw new CCustomException(CommRC.UNSUPPORTED_OPERATION.ToString());
                }
            }
            catch (CCustomException cEx)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(cEx.ErrorID, cEx);
                throw;
            }
            catch (Exception ex)
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", ex);
                CommRC excepCommRC = CommRC.FAIL;
                throw new CCustomException(excepCommRC.ToString(), "Generic exception", ex);
            }

            return result;
        }

        #endregion General Commands private functions

        #region IRadioParamSupport Members
        /// <summary>
        /// NOT SUPPORTED in TETRA
        /// method used to READ one or more parameter value(s) from radio
        /// </summary>
        /// <param name="paramPairs">collection of radio parameters and their values to read from radio</param>
        public void ReadRadioParameters(RadioParameterPairs paramPairs)
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
    }
}
