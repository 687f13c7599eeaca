/*
 * Drives a TETRA radio over its programming-mode link. Most of the programming, flash, feature and
 * language-pack members required by the implemented interfaces throw NotSupportedException or
 * NotImplementedException, so the working paths are mode switching, device-info snapshots and the
 * GeneralOperation dispatcher. A mode switch sends a reset request over the TetraCommPipe, then
 * blocks on an AutoResetEvent. The PnP monitor's DeviceAttached handler sets that event when a
 * radio reappears at the same physical location, and records the mode and type it reports.
 * GeneralOperation maps command codes to radio request messages and returns the filled result
 * objects as BinaryFormatter byte arrays. Profile and device-info fields share a single lock
 * object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Pritatro.Common.Communication.CommonUtil; using Pritatro.Common.Communication.Pba; using Pritatro.Common.Communication.CommunicationPipe; using Pritatro.Common.Communication.DeviceDiscovery; using Pritatro.Common.Communication.FDT; using Pritatro.Common.Communication.TetraMessage; using Pritatro.Common.Communication.TetraUtility; using System.Text; using Pritatro.Common.LogUtility; using Pritatro.Common.Communication.CompressionWrapper;
using Pritatro.Common.CustomException;

using System.IO; using System.Threading;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// TETRA Radio Programming sequence manager
    /// </summary>    
    public class TetraRPSeqManager :
                    ICpsSequenceManager, ISequenceManager, IFwdl, IUpdatesMacAddress, IRadioParamSupport, IQueryRadioStatus, IIshBlockSupport,
                    IDifferentialWritable, ILanguagePackSupport, ITetraSeqMgrSpecialOperation, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Only the ProgressIndicator property reads or writes this, always under
        /// _propertyAccessLock.
        /// </summary>
        private IProgressIndicator _progressIndicator;
        /// <summary>
        /// Cast with 'as', so this is null when the pipe passed in is not a TetraCommPipe.
        /// ResetNormalModeRadio, GetTEIRP and RPGetTerminalID turn a null pipe into
        /// CommRC.ArgumentError, and OpenPipe and ClosePipe skip the call.
        /// </summary>
        private TetraCommPipe _transport;
        /// <summary>
        /// Shared by the RadioProfile, Profile, TEI, CpuID and ProgressIndicator accessors, by
        /// Invalidate, and by GetRPIndication's update of TEI and device mode. Monitor locks are
        /// re-entrant, so the CpuID getter can read RadioProfile while already holding this lock.
        /// </summary>
        private object _propertyAccessLock = new object();
        /// <summary>
        /// RadioProfile (typed) and Profile (interface) both read and write this one field.
        /// </summary>
        private TetraRadioProfile _radioProfile;
        /// <summary>
        /// Starts non-signaled. SwitchRadioMode resets it, Instance_DeviceChanged sets it, and
        /// WaitForRadioReset waits on it; being auto-reset, one Set releases one wait.
        /// </summary>
        private AutoResetEvent _radioResetEvent;
        /// <summary>
        /// Cast with 'as', so this is null when the argument is not a TetraDeviceInfo.
        /// ConstructDeviceInfo, Invalidate, the TEI and CpuID accessors and GetRPIndication mutate
        /// it in place.
        /// </summary>
        private TetraDeviceInfo _devInfo;
        /// <summary>
        /// Written by the PnP handler, and set back to UNKNOWN at the start of each switch.
        /// </summary>
        private DeviceMode _switchedRadioMode = DeviceMode.RP_DEVICE_MODE_UNKNOWN;
        /// <summary>
        /// Written together with _switchedRadioMode by the PnP handler but not cleared at the start
        /// of a switch. It is consulted only when the reported mode differs from the requested one.
        /// </summary>
        private TetraRadioType _switchedRadioType;

        // Added for rerty getting RP indication after a failure
        private int rpIndicationRetryCount;

        /// <summary>
        /// Set by Dispose(bool). The PnP handler checks it first because the reset event is
        /// disposed and nulled at the same time.
        /// </summary>
        private bool _disposed;

        #endregion Delcarations

        /// <summary>
        /// The profile is not set here, yet SwitchRadioMode, ReadDeviceInfo and the logging paths
        /// dereference RadioProfile. It must be assigned through RadioProfile or Profile before
        /// those calls.
        /// </summary>
        public TetraRPSeqManager(ICommunicationPipe transport, DeviceInfo devInfo)
        {
            _transport = transport as TetraCommPipe;
            _devInfo = devInfo as TetraDeviceInfo;
            _radioResetEvent = new AutoResetEvent(false);
        }

        #region ISequenceManager Members

        public PasswordStatus ValidateLocalPassword(string password)
        {
            throw new NotImplementedException();
        }

        public Byte QueryRadioUpdateStatus()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IRadio Members
        /// <summary>
        /// Same backing field as Profile, exposed with its concrete TetraRadioProfile type.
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

        public ICommunicationPipe Transport
        {
            get
            {
                return _transport;
            }
        }

        /// <summary>
        /// The getter turns a null TEI into an empty string and writes it back into _devInfo, so
        /// callers never receive null from here.
        /// </summary>
        public string TEI
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    if (string.IsNullOrEmpty(_devInfo.TEI))
                    {
                        _devInfo.TEI = string.Empty;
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
        #endregion

        #region ILPAvailable Members
        /// <summary>
        /// Does no radio exchange and reports success for any status and session.
        /// </summary>
        public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            return true;
        }
        #endregion



        #region ICpsRadio Members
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

        public ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        public bool DifferentialWriteCapableRadio { get; set; }
        /// <summary>
        /// Session open and close hold no state for this sequence manager, so both are empty.
        /// </summary>
        public void OpenSession(ushort sessionID, RadioOperation operation)
        {
        }

        public void CloseSession(ushort sessionId, RadioOperation operation, bool pendingDeploy)
        {
        }

        /// <summary>
        /// Reports differential writes as unsupported for every session and operation.
        /// </summary>
        public virtual bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation)
        {
            return false;
        }

        public PbaObject ReadDevice(PbaObject referencePba, ushort sessionID, List<ushort> skippedIshTypes = null)
        {
            throw new NotSupportedException();
        }

        public PbaObject WriteDevice(PbaObject writePBA,
                                        ushort sessionID, string pcrNewPassword,
                                        bool hostedDepotOperation)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Refreshes _devInfo from the current profile, then hands out the Clone() result rather
        /// than the internal field.
        /// </summary>
        public DeviceInfo ReadDeviceInfo()
        {
            ConstructDeviceInfo();
            return _devInfo.Clone() as DeviceInfo;
        }
        #endregion




        #region ICpsSequenceManager members

        /// <summary>
        /// Switches only from CALIB or BOOT. Mobile stations get RP_NOT_SUPPORTED and any other
        /// current mode gets NOT_SUPPORTED. ResetNormalModeRadio accepts only DATA, NORMAL or
        /// SERVICE as the target and rejects others with ArgumentError. Unlike SwitchModeNoWait,
        /// this waits for the PnP attach event and then checks the reported mode.
        /// </summary>
        public void SwitchRadioMode(DeviceMode mode)
        {
            // Initialised before the try so the finally block has a label to log even if building
            // the detailed label fails.
            string perfLabel = "TetraRPSeqManager.SwitchMode";
            TransportLogger.WriteInfo(RadioProfile.Path, "Enter TetraRPSeqManager.SwitchMode()");
            TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            try
            {
                // Measure the performance time
                perfLabel = string.Format("TetraRPSeqManager.SwitchMode from mode {0} to mode {1}", Profile.DeviceMode, mode);
                LoggerUtil.SetTimeStampLabel(perfLabel);

                // Cleared before subscribing, so a mode recorded during an earlier switch cannot
                // pass as this switch's result.
                _switchedRadioMode = DeviceMode.RP_DEVICE_MODE_UNKNOWN;
                // Subscribing before the reset is sent means an attach event raised while the
                // radio restarts is not missed.
                TetraPnPMonitor.Instance.DeviceAttached += new EventHandler<TetraPnPMsgEventArgs>(Instance_DeviceChanged);
                // Drops any signal left over from an earlier event, so WaitOne below waits for
                // this reset only.
                _radioResetEvent.Reset();

                switch (Profile.DeviceMode)
                {
                    case DeviceMode.RP_DEVICE_MODE_CALIB:
                    case DeviceMode.RP_DEVICE_MODE_BOOT:
                        if (RadioProfile.TetraRadioType == TetraRadioType.MobileStation)
                        {
                            throw new CCustomException(CommRC.RP_NOT_SUPPORTED.ToString(), "Not supported exception");
                        }
                        // Sends the reset request; any non-OK reply surfaces as a CCustomException
                        // from inside.
                        ResetNormalModeRadio(mode);
                        break;
                    default:
                        throw new CCustomException(CommRC.NOT_SUPPORTED.ToString());
                }
                // Wait for radio reset to catch the PnP event.
                if (mode != DeviceMode.RP_DEVICE_MODE_DATA)
                {
                    // A DATA target skips both this wait and the mode check below, so the method
                    // returns as soon as the reset reply is processed.
                    WaitForRadioReset();
                }

                // Check if switched mode meets the expectation
                if (mode != DeviceMode.RP_DEVICE_MODE_DATA && _switchedRadioMode != mode)
                {
                    // When the last reported type is ActivePortableStation and the target is BOOT,
                    // no mismatch throws, including a reported CALIB. Example: target BOOT with
                    // CALIB reported by an active portable passes; the same report from a
                    // PortableStation throws NOT_SUPPORTED.
                    if (_switchedRadioType == TetraRadioType.ActivePortableStation && mode == DeviceMode.RP_DEVICE_MODE_BOOT)
                    {
                        if (_switchedRadioMode == DeviceMode.RP_DEVICE_MODE_CALIB)
                        {
                            // This is a D50 driver issue
                            // On D50, before the driver sends a PNP event of CALIB mode to the application,
                            // it will first send a PNP event of BOOT mode. This makes the application to
                            // update the device mode to BOOT and leads to a false alarm of switch failure.
                            // Workaround this problem.
                        }
                    }
                    else
                    {
                        throw new CCustomException(CommRC.NOT_SUPPORTED.ToString());
                    }
                }
            }
            catch (CCustomException e)
            {
                // Custom exceptions are logged to both loggers and rethrown unchanged, keeping
                // their error id for the caller.
                TransportLogger.Error(e,
                               RadioProfile.Path,
                               e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e, e.ErrorID);
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is wrapped as CommRC.Generic with the original as the inner
                // exception, so callers only ever see CCustomException.
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e, "Generic Error");
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }
            finally
            {
                // Unsubscribing on every exit stops later attach events from touching this
                // switch's state. A new delegate instance still removes the handler because
                // delegates compare equal by target and method.
                TetraPnPMonitor.Instance.DeviceAttached -= new EventHandler<TetraPnPMsgEventArgs>(Instance_DeviceChanged);

                // Logs the elapsed time against the label chosen in the try. If formatting it
                // failed, the plain default label is used.
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(perfLabel, "");
                TransportLogger.WriteInfo(RadioProfile.Path, "Leave TetraRPSeqManager.SwitchMode()");
                TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            }
        }

        #endregion




        #region ICpsSequenceManager members
        /// <summary>
        /// Same refresh-and-clone path as ReadDeviceInfo. Returning the TetraDeviceInfo clone as
        /// ExtendedDeviceInfo compiles only because TetraDeviceInfo derives from it.
        /// </summary>
        public ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            ConstructDeviceInfo();
            return _devInfo.Clone() as TetraDeviceInfo;
        }
        #endregion


        #region IRadioWriteRead memebers

        /// <summary>
        /// Block reads, language packs, capability files and signatures throw NotSupportedException
        /// for this radio family.
        /// </summary>
        public PbaObject ReadBlocks<T>(System.Collections.Generic.ICollection<T> blockList)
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
        /// These FPGA, feature and hash members throw NotImplementedException instead, so a caller
        /// catching NotSupportedException does not catch them.
        /// </summary>
        public void SendFPGAErase(RadioImage.UpdateFileType fileType)
        {
            throw new NotImplementedException();
        }

        public void SendFPGAReset(RadioImage.UpdateFileType fileType)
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

        #region IFWDL Members

        /// <summary>
        /// TETRA Radio doesn't need to query flag fields on the radio.
        /// It just does the update blindly, this method will throw exception with
        /// error code CpsRadioRC.NOT_SUPPORTED by programming lib
        /// </summary>
        /// <param name="tg">Anything</param>
        /// <param name="version">Anything</param>
        public bool SetFWDLConfig(ushort tg, string version)
        {
            throw new CommonException(CommonErrorCode.NotSupported);
        }
        #endregion

        #region ICpsSequenceManager members

        /// <summary>
        /// Runs the same current-mode checks and reset request as SwitchRadioMode, but without the
        /// PnP subscription, the wait or the reported-mode check. It returns as soon as the reset
        /// reply is handled, and the caller must learn the new mode by other means.
        /// </summary>
        public void SwitchModeNoWait(DeviceMode mode)
        {
            string perfLabel = "TetraRPSeqManager.SwitchMode";
            TransportLogger.WriteInfo(RadioProfile.Path, "Enter LegacyRadio.SwitchMode()");
            TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            try
            {
                // Measure the performance time
                perfLabel = string.Format("TetraRPSeqManager.SwitchMode from mode {0} to mode {1}", RadioProfile.DeviceMode, mode);
                LoggerUtil.SetTimeStampLabel(perfLabel);


                // Reads the mode through RadioProfile, which is the same field SwitchRadioMode
                // reads through Profile.
                switch (RadioProfile.DeviceMode)
                {
                    case DeviceMode.RP_DEVICE_MODE_CALIB:
                    case DeviceMode.RP_DEVICE_MODE_BOOT:
                        if (RadioProfile.TetraRadioType == TetraRadioType.MobileStation)
                        {
                            throw new CCustomException(CommRC.RP_NOT_SUPPORTED.ToString(), "Not supported exception");
                        }
                        ResetNormalModeRadio(mode);
                        break;
                    default:
                        throw new CCustomException(CommRC.NOT_SUPPORTED.ToString());
                }
            }
            catch (CCustomException e)
            {
                TransportLogger.Error(e,
                               RadioProfile.Path,
                               e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e, e.ErrorID);
                throw;
            }
            catch (Exception e)
            {
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e, "Generic Error");
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }
            finally
            {
                CommLoggerManager.GetLogger(this, TetraCommConstants.RADIO_OPERATION_PERFORMANCE_LOGGER_NAME).Performance(perfLabel, "");
                TransportLogger.WriteInfo(RadioProfile.Path, "Leave TetraRPSeqManager.SwitchMode()");
                TransportLogger.WriteInfo(RadioProfile.Path, "USB Location is " + Profile.PhysicalLocation);
            }
        }

        /// <summary>
        /// Dispatches a command code to a radio helper. Each query case fills a fresh result object
        /// whose OperationResult carries the radio's return code, so a non-OK radio reply reaches
        /// the caller inside the serialized buffer rather than as an exception.
        /// </summary>
        public void GeneralOperation(TetraGeneralCommandCode commandCode,
                                                              byte[] inputBuffer,
                                                              out byte[] outputBuffer)
        {
            // Assigned first so the out parameter is defined on every path; it stays null for the
            // switch, open and close commands.
            outputBuffer = null;

            try
            {
                switch (commandCode)
                {
                    case TetraGeneralCommandCode.RpGetIndication:
                        {
                            // The helper fills this instance in place before it is serialized.
                            RPStatusIndicationInfo statusIndicationInfo = new RPStatusIndicationInfo();

                            GetRPIndication(statusIndicationInfo);
                            outputBuffer = SerializeBinary(statusIndicationInfo);
                        }
                        break;
                    case TetraGeneralCommandCode.RpGetTerminalId:
                        {
                            RPTerminalIDInfo terminalIdInfo = new RPTerminalIDInfo();

                            RPGetTerminalID(terminalIdInfo);
                            outputBuffer = SerializeBinary(terminalIdInfo);
                        }
                        break;
                    case TetraGeneralCommandCode.RpGetVersionInfo:
                        {
                            RPVersionInfo terminalVersionInfo = new RPVersionInfo();
                            GetRPVersionInfo(terminalVersionInfo);
                            outputBuffer = SerializeBinary(terminalVersionInfo);
                        }
                        break;
                    case TetraGeneralCommandCode.RpVersionRequestReply:
                        {
                            // The CommRC value itself is serialized as the reply, since this
                            // command has no result object.
                            CommRC retCode = SendVerReqReply();
                            outputBuffer = SerializeBinary(retCode);
                        }
                        break;
                    case TetraGeneralCommandCode.RpSwitchModeNoWait:
                        {
                            // inputBuffer must hold a BinaryFormatter serialization of a
                            // DeviceMode. A null buffer or any other type fails inside
                            // DeserializeBinary, and the catch below wraps that failure as
                            // CommRC.Generic.
                            DeviceMode mode = (DeviceMode)DeserializeBinary(inputBuffer);
                            SwitchModeNoWait(mode);
                        }
                        break;
                    // Open and close act on the pipe directly and do nothing when the transport is
                    // null.
                    case TetraGeneralCommandCode.RpOpenChannel:
                        OpenPipe();
                        break;
                    case TetraGeneralCommandCode.RpCloseChannel:
                        ClosePipe();
                        break;
                    default:
                        // Any command code not listed above is reported as NOT_SUPPORTED.
                        throw new CCustomException(CommRC.NOT_SUPPORTED.ToString());
                };
            }
            catch (CCustomException e)
            {
                // Logging and wrapping follow the same pattern as SwitchRadioMode: custom
                // exceptions are rethrown unchanged, and all others become Generic.
                TransportLogger.Error(e,
                    RadioProfile.Path,
                    e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e, e.ErrorID);
                throw;
            }
            catch (Exception e)
            {
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e, "Generic Error");
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }
        }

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
        public void EraseRadioFromTo(uint startAddress, uint size, bool bForceErase = false)
        {
            throw new NotSupportedException();

        }
        public MemoryImage ReadImageWithProgressUpdate(string address, uint size)
        {
            throw new NotSupportedException();
        }

        public void WriteImage(MemoryImage image, ProgressStatus status = ProgressStatus.STATUS_ALL, bool bResetProgress = false)
        {
            throw new NotSupportedException();
        }

        public FDTInfo GetFdtInfo(FDTType fdtType)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IRadio Members

        /// <summary>
        /// An empty CpuID is replaced by "Fake" followed by the profile's physical location and
        /// stored back. For example, location "P7" gives "FakeP7". That value persists until the
        /// setter runs or Invalidate(false) empties it, after which the next read rebuilds it.
        /// </summary>
        public string CpuID
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    if (string.IsNullOrEmpty(_devInfo.CpuID))
                    {
                        _devInfo.CpuID = "Fake" + RadioProfile.PhysicalLocation;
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
        /// The setter stores null when the value is not a TetraRadioProfile, which later
        /// dereferences of RadioProfile would hit.
        /// </summary>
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
        /// With onlyCPInfo true, the hardware id, CpuID and ARP are kept and only the
        /// codeplug-related identity is cleared. Numeric fields go to -1 here, whereas
        /// ConstructDeviceInfo writes 0 to the same fields.
        /// </summary>
        public void Invalidate(bool onlyCPInfo)
        {
            lock (_propertyAccessLock)
            {
                if (!onlyCPInfo)
                {
                    _devInfo.HwID = 0;
                    _devInfo.CpuID = string.Empty;
                    _devInfo.ARP = null;
                }

                _devInfo.TEI = string.Empty;
                _devInfo.ModelNumber = string.Empty;
                _devInfo.Issi = -1;
                _devInfo.HomeMCC = -1;
                _devInfo.HomeMNC = -1;
                _devInfo.CodeplugVersion = string.Empty;
                _devInfo.SoftwareVersion = string.Empty;
                _devInfo.PartionHealthState = -1;
                _devInfo.RpVerInfo = null;
            }
        }
        #endregion















        public void EraseRadio(List<string> sections)
        {
            throw new NotSupportedException();
        }

        public void WaitForCancelReading()
        {
            throw new NotSupportedException();
        }

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; suppressing finalization skips the finalizer once resources
        /// are released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The reset event is released whether called from Dispose or from the finalizer. A second
        /// call returns at the guard.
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

        ~TetraRPSeqManager()
        {
            Dispose(false);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scans the attach message list for entries at this radio's physical location. Every
        /// matching entry overwrites the recorded mode and type, but only the first one in BOOT,
        /// CALIB or NORMAL signals and ends the scan. Example: matching entries [DATA, CALIB]
        /// record DATA without signalling, then record CALIB and signal.
        /// </summary>
        private void Instance_DeviceChanged(object sender, Pritatro.Common.Communication.TetraUtility.TetraPnPMsgEventArgs e)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                for (int i = 0; i < e.MsgList.Count; i++)
                {
                    if (e.MsgList[i].PhysicalLocation == RadioProfile.PhysicalLocation)
                    {
                        _switchedRadioMode = e.MsgList[i].DevMode;
                        _switchedRadioType = e.MsgList[i].RadioType;

                        if (e.MsgList[i].DevMode == DeviceMode.RP_DEVICE_MODE_BOOT ||
                            e.MsgList[i].DevMode == DeviceMode.RP_DEVICE_MODE_CALIB ||
                            e.MsgList[i].DevMode == DeviceMode.RP_DEVICE_MODE_NORMAL)
                        {
                            _radioResetEvent.Set();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so the handler never throws back into the
                // code raising the event.
                TransportLogger.WriteInfo(RadioProfile.Path, "Exception in TetraRPSeqManager.Instance_DeviceChanged: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps the target mode to a reset reason and sends RPResetRadio. The retCode chain lets
        /// each step run only while earlier steps succeeded, and any final non-OK code is thrown as
        /// a CCustomException named after the CommRC value.
        /// </summary>
        private void ResetNormalModeRadio(DeviceMode mode)
        {
            CommRC retCode = CommRC.OK;

            if (retCode == CommRC.OK)
            {
                if (_transport == null)
                {
                    retCode = CommRC.ArgumentError;
                }
            }
            byte resetReason = (byte)RpResetReason.RP_RESET_NORMAL;

            if (retCode == CommRC.OK)
            {
                // DATA maps to RP_RESET_DATA, NORMAL and SERVICE map to RP_RESET_NORMAL, and any
                // other target, BOOT and CALIB included, becomes ArgumentError.
                switch (mode)
                {
                    case DeviceMode.RP_DEVICE_MODE_DATA:
                        resetReason = (byte)RpResetReason.RP_RESET_DATA;
                        break;
                    case DeviceMode.RP_DEVICE_MODE_NORMAL:
                    case DeviceMode.RP_DEVICE_MODE_SERVICE:
                        resetReason = (byte)RpResetReason.RP_RESET_NORMAL;
                        break;
                    default:
                        retCode = CommRC.ArgumentError;
                        break;
                }
            }

            if (retCode == CommRC.OK)
            {
                using (RPResetRadio reset = new RPResetRadio(_transport, resetReason))
                {
                    reset.ExecuteMessage();
                    // Covert turns the message's operation result into a CommRC, which is compared
                    // below.
                    retCode = reset.OperationResult.Covert();
                }
                // Depending on how soon the radio is reset and disconnects, the OkFlag can never the correctly reseted.
                // This logic ignore the wrong OkFlag. It does not affect logic as the following pnp event still can trigger.
                if (retCode == CommRC.RP_RADIO_SERVICE_RUN ||
                    retCode == CommRC.RP_RADIO_BOOT_RUN)
                {
                    retCode = CommRC.OK;
                }
            }

            if (retCode != CommRC.OK)
            {
                // The port name is needed for the log entry, so logging is skipped when the
                // transport is null.
                if (_transport != null)
                {
                    TransportLogger.WriteInfo(_transport.PortName, string.Format("{0} in ResetNormalModeRadio(DeviceMode mode)", retCode));
                }

                throw new CCustomException(retCode.ToString());
            }
        }

        /// <summary>
        /// A timeout is logged but not thrown. SwitchRadioMode then decides from
        /// _switchedRadioMode, which stays UNKNOWN if no matching event arrived.
        /// </summary>
        private void WaitForRadioReset()
        {
            // The second argument is WaitHandle's exitContext flag. A false return means
            // RP_RESET_TIMEOUT elapsed with no matching attach event.
            if (!_radioResetEvent.WaitOne(TetraCommConstants.RP_RESET_TIMEOUT, false))
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "TetraRPSeqManager.WaitForRadioReset: reset radio timed out");
                // The USB port diagnosis is attempted only when the pipe reports itself reliable.
                if (((TetraCommPipe)Transport).Reliable == true)
                {
                    USB_CONNECTION_STATUS status = USB_CONNECTION_STATUS.UsbDeviceNotConnected;
                    // The port status is logged only when the hub query succeeds; otherwise just
                    // the timeout error below is recorded.
                    if (USBDiagnose.GetUSBPortStatus(RadioProfile.USBHubInstance, RadioProfile.USBHubPortNumber,
                                                             RadioProfile.Path, out status) == true)
                    {
                        string connectionStatus = USBDiagnose.ConnectionStatusCodeToStr(status);
                        TransportLogger.WriteInfo(RadioProfile.Path, "Connection Status is: " + connectionStatus);
                    }
                }
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("TetraRPSeqManager.WaitForRadioReset: reset radio timed out");
            }
        }

        /// <summary>
        /// Copies location, mode, type and USB identity from the profile, then blanks the fields
        /// that are not read from the radio here. Any exception is logged and swallowed, leaving
        /// _devInfo only partly updated.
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
                //The profile type is active mobile/active portable or passive mobile/passive portable
                _devInfo.RadioType = RadioProfile.TetraRadioType;
                _devInfo.PID = RadioProfile.PID;
                _devInfo.VID = RadioProfile.VID;
                _devInfo.PreAttached = RadioProfile.PreAttached;
                _devInfo.DevInstanceNum = RadioProfile.DevInstanceNum;
                _devInfo.ParentDevInstanceNum = RadioProfile.ParentDevInstanceNum;
                _devInfo.ActiveTransRadioType = RadioProfile.PairedActiveRadioType;
                // Goes through the CpuID getter, so an empty id becomes the synthesized value,
                // which is also pushed into the profile's TetraUID.
                _devInfo.CpuID = CpuID;
                RadioProfile.TetraUID = CpuID;
                // Goes through the TEI getter, so a TEI stored by GetRPIndication survives this
                // refresh and null becomes empty.
                _devInfo.TEI = TEI;
                _devInfo.UsbHubInstance = RadioProfile.USBHubInstance;
                _devInfo.UsbHubPortNumber = RadioProfile.USBHubPortNumber;

                //Some of device info are empty for active mode for E700
                // As ESDK Startup.cshp is shared by both TetraCPS and BPU, 
                // TetraCPS throws exception if it gets null values from DeviceInfo object.
                // To address this, initialize all the parameters that throws error.
                _devInfo.CodeplugVersion = string.Empty;
                _devInfo.ModelNumber = string.Empty;
                _devInfo.SerialNumber = string.Empty;
                _devInfo.HomeMCC = 0;
                _devInfo.HomeMNC = 0;
                _devInfo.Issi = 0;
                _devInfo.SoftwareVersion = string.Empty;
                _devInfo.PartionHealthState = 0;
                _devInfo.HwID = 0;
                _devInfo.CpuType = string.Empty;
                _devInfo.FlashID = 0;
                _devInfo.FlashVID = 0;
                _devInfo.ModelNumber = string.Empty;
            }
            catch
            {
                TransportLogger.WriteInfo(RadioProfile.Path, "Error in constructDeviceInfo().");
            }
        }

        /// <summary>
        /// All out values get defaults before any check, so callers receive defined values on every
        /// failure code.
        /// </summary>
        private CommRC GetTEIRP(out DeviceMode deviceMode, out string terminalID,
                                    out RPTerminalStatus terminalStatus)
        {
            CommRC retCode = CommRC.OK;
            terminalID = string.Empty;
            deviceMode = DeviceMode.RP_DEVICE_MODE_UNKNOWN;
            terminalStatus = RPTerminalStatus.RP_TERMINAL_UNKNOWN;

            if (retCode == CommRC.OK)
            {
                if (_transport == null)
                {
                    retCode = CommRC.ArgumentError;
                }
            }

            if (retCode == CommRC.OK)
            {
                // Sends the RP get-indication request; the reply's id, status and result are read
                // before the request is disposed.
                using (RPGetIndication req = new RPGetIndication(_transport))
                {
                    req.ExecuteMessage();
                    retCode = req.OperationResult.Covert();

                    if (retCode == CommRC.OK)
                    {
                        terminalID = req.IndicationID;

                        RPTerminalStatus devMode = req.TerminalStatus;

                        // If PID is activetransportation we cannot map RPTerminalStatus to DeviceMode. Also
                        // VID STD does not support RP Register so for activetransportation we would fail to find
                        // mapping in RPTerminalStatusToDeviceMode dictionary.
                        // Adding try/catch here to handle this error and default device mode to unknown
                        try
                        {
                            // The conversion is by underlying number, so each RPTerminalStatus
                            // value becomes the DeviceMode with the same numeric value.
                            deviceMode = (DeviceMode)devMode;
                        }
                        catch
                        {
                            deviceMode = DeviceMode.RP_DEVICE_MODE_UNKNOWN;
                        }

                        terminalStatus = req.TerminalStatus;
                    }
                }
            }

            return retCode;
        }

        /// <summary>
        /// Fills the caller's object with the indication result. OperationResult is written
        /// whatever the code, while the mode, id and status fields are set only on OK. On success
        /// it also updates the stored TEI for non-portables and the profile's device mode.
        /// </summary>
        private void GetRPIndication(RPStatusIndicationInfo statusIndicationInfo)
        {
            CommRC retCode = CommRC.OK;
            DeviceMode deviceMode = DeviceMode.RP_DEVICE_MODE_UNKNOWN;
            RPTerminalStatus terminalStatus = RPTerminalStatus.RP_TERMINAL_BUSY;
            string terminalID = string.Empty;

            if (statusIndicationInfo == null)
            {
                statusIndicationInfo = new RPStatusIndicationInfo();
            }

            try
            {
                // Portable stations have their port closed, paused for 100 ms and reopened before
                // the query, which also restarts the retry count.
                if (RadioProfile.TetraRadioType == TetraRadioType.PortableStation)
                {
                    _transport.ClosePort();
                    System.Threading.Thread.Sleep(100);
                    _transport.OpenPort();
                    rpIndicationRetryCount = 0; //Close the current opened port; Set retry to 0
                }

                // Mobile stations are rejected after the portable port cycle, with
                // RP_NOT_SUPPORTED as the error id.
                if (RadioProfile.TetraRadioType == TetraRadioType.MobileStation)
                {
                    throw new CCustomException(CommRC.RP_NOT_SUPPORTED.ToString(), "Not supported exception");
                }

                retCode = GetTEIRP(out deviceMode, out terminalID, out terminalStatus);
                statusIndicationInfo.OperationResult = retCode;

                if (retCode == CommRC.OK)
                {
                    lock (_propertyAccessLock)
                    {
                        //Do not over write TEI if its already read for portables
                        //            the Get Ind call always returns 0.
                        //	        if controlhead is in bypass mode, the above write to port would fail, sice
                        //			port is be in bypass mode, so need to update TEI and state also now
                        if (RadioProfile.TetraRadioType != TetraRadioType.PortableStation)
                        {
                            lock (_propertyAccessLock)
                            {
                                _devInfo.TEI = terminalID;
                            }
                        }
                        // An UNKNOWN reply leaves the profile's current mode untouched.
                        if (deviceMode != DeviceMode.RP_DEVICE_MODE_UNKNOWN)
                        {
                            Profile.DeviceMode = deviceMode;
                        }
                    }

                    statusIndicationInfo.DevMode = deviceMode;
                    statusIndicationInfo.TerminalId = terminalID;
                    statusIndicationInfo.Status = terminalStatus;
                }
                else
                {
                    // A non-OK reply is not thrown; the caller sees it in OperationResult and only
                    // the counter changes.
                    rpIndicationRetryCount++;
                }
            }
            catch (CCustomException e)
            {
                TransportLogger.Error(e,
                                RadioProfile.Path,
                                e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e.ErrorID, e);
                throw;
            }
            catch (Exception e)
            {
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", e);
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }
        }

        /// <summary>
        /// Returns an empty string for null data or data shorter than 30 bytes. Otherwise it
        /// formats bytes 13 through 28, sixteen bytes, as uppercase two-digit hex, giving 32
        /// characters. Example: bytes 0x0A, 0xFF, … start the string "0AFF…".
        /// </summary>
        private string GetTransRadioCpuIdFromRawData(byte[] rawData)
        {
            string cpuID = string.Empty;
            bool isValidData = true;

            if (rawData == null)
            {
                isValidData = false;
            }

            if (isValidData && rawData.Length < 30)
            {
                isValidData = false;
            }

            if (isValidData)
            {
                for (int i = 13; i < 29; i++)
                {
                    cpuID += string.Format("{0:X2}", rawData[i]);
                }
            }

            return cpuID;
        }

        /// <summary>
        /// Out values are defaulted first, as in GetTEIRP. On OK, cpuID and chDieID both come from
        /// the control head die id, and pairedCpuID is decoded from the raw reply bytes.
        /// </summary>
        private CommRC RPGetTerminalID(out string cpuID, out string pairedCpuID, out string chSN, out string chDieID,
                                         out RPTerminalType terminalType, out byte[] rawData)
        {
            CommRC retCode = CommRC.OK;
            chSN = string.Empty;
            terminalType = RPTerminalType.RP_TERMINAL_TYPE_PORTABLE;
            cpuID = string.Empty;
            chDieID = string.Empty;
            pairedCpuID = string.Empty;
            rawData = null;

            if (retCode == CommRC.OK)
            {
                if (_transport == null)
                {
                    retCode = CommRC.ArgumentError;
                }
            }

            if (retCode == CommRC.OK)
            {
                using (RPTerminalIDRequest req = new RPTerminalIDRequest(_transport))
                {
                    req.ExecuteMessage();
                    retCode = req.OperationResult.Covert();

                    if (retCode == CommRC.OK)
                    {
                        cpuID = req.ControlHeadDieID;
                        pairedCpuID = GetTransRadioCpuIdFromRawData(req.RawData);
                        chSN = req.ControlHeadSN;
                        terminalType = req.TerminalType;
                        chDieID = req.ControlHeadDieID;
                        rawData = req.RawData;
                    }
                }
            }

            return retCode;
        }

        /// <summary>
        /// Wraps the out-parameter overload: rejects mobile stations, records the return code, and
        /// copies the identifiers only on OK.
        /// </summary>
        private void RPGetTerminalID(RPTerminalIDInfo terminalIdInfo)
        {
            CommRC retCode = CommRC.OK;
            string chSN = string.Empty;
            RPTerminalType terminalType = RPTerminalType.RP_TERMINAL_TYPE_PORTABLE;
            string cpuID = string.Empty;
            string chDieID = string.Empty;
            string pairedCpuID = string.Empty;
            byte[] rawData = null;
            if (terminalIdInfo == null)
            {
                terminalIdInfo = new RPTerminalIDInfo();
            }

            try
            {
                if (RadioProfile.TetraRadioType == TetraRadioType.MobileStation)
                {
                    throw new CCustomException(CommRC.RP_NOT_SUPPORTED.ToString(), "Not supported exception");
                }
                retCode = RPGetTerminalID(out cpuID, out pairedCpuID, out chSN, out chDieID, out terminalType, out rawData);
                terminalIdInfo.OperationResult = retCode;
                if (retCode == CommRC.OK)
                {
                    terminalIdInfo.CpuID = cpuID;
                    terminalIdInfo.PairedCpuID = pairedCpuID;
                    terminalIdInfo.ChSN = chSN;
                    terminalIdInfo.ChDieID = chDieID;
                    terminalIdInfo.TermianlType = terminalType;
                    terminalIdInfo.RawData = rawData;
                }
            }
            catch (CCustomException e)
            {
                TransportLogger.Error(e,
                                RadioProfile.Path,
                                e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e.ErrorID, e);
                throw;
            }
            catch (Exception e)
            {
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", e);
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }
        }

        /// <summary>
        /// Unlike the indication and terminal-id helpers, this one neither checks for a null
        /// transport nor rejects mobile stations. The FlashPacket is copied into a new array, and
        /// the other version fields are copied only on OK.
        /// </summary>
        private void GetRPVersionInfo(RPVersionInfo versionInfo)
        {
            CommRC retCode = CommRC.OK;
            if (versionInfo == null)
            {
                versionInfo = new RPVersionInfo();
            }

            try
            {
                using (RPVersionRequest req = new RPVersionRequest(_transport))
                {
                    req.ExecuteMessage();
                    retCode = req.OperationResult.Covert();

                    versionInfo.OperationResult = retCode;

                    if (retCode == CommRC.OK)
                    {
                        if (req.FlashPacket != null)
                        {
                            versionInfo.FlashPacket = new byte[req.FlashPacket.Length];
                            Array.Copy(req.FlashPacket, versionInfo.FlashPacket, req.FlashPacket.Length);
                        }
                        versionInfo.FlashPacketNumber = req.FlashPacketNumber;
                        versionInfo.MobileControlHeadCPChanged = req.MobileControlHeadCPChanged;
                        versionInfo.MobileControlHeadFwVersion = req.MobileControlHeadFwVersion;
                        versionInfo.MobileTransCPChanged = req.MobileTransCPChanged;
                        versionInfo.MobileTransFwVersion = req.MobileTransFwVersion;
                        versionInfo.PortableCPChanged = req.PortableCPChanged;
                        versionInfo.PortableFwVersion = req.PortableFwVersion;
                        versionInfo.ProtocolVersion = req.ProtocolVersion;
                        versionInfo.TerminalType = req.TerminalType;
                    }
                }
            }
            catch (CCustomException e)
            {
                TransportLogger.Error(e,
                                RadioProfile.Path,
                                e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e.ErrorID, e);
                throw;
            }
            catch (Exception e)
            {
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", e);
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }
        }

        /// <summary>
        /// Returns the reply's code rather than throwing on a non-OK result. Only exceptions raised
        /// while sending are logged and rethrown.
        /// </summary>
        private CommRC SendVerReqReply()
        {
            CommRC retCode = CommRC.OK;
            try
            {
                using (RPVerReqReply msg = new RPVerReqReply(_transport))
                {
                    msg.ExecuteMessage();
                    retCode = msg.OperationResult.Covert();
                }
            }
            catch (CCustomException e)
            {
                TransportLogger.Error(e,
                                RadioProfile.Path,
                                e.ErrorID);
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error(e.ErrorID, e);
                throw;
            }
            catch (Exception e)
            {
                TransportLogger.Error(e,
                                  RadioProfile.Path,
                                  "Generic exception");
                CommLoggerManager.GetLogger(this, TetraCommConstants.COMM_LOGGER_NAME).Error("Generic Error", e);
                throw new CCustomException(CommRC.Generic.ToString(), "Generic exception", e);
            }

            return retCode;
        }

        /// <summary>
        /// Opens the pipe directly for the RpOpenChannel command; nothing happens without a
        /// transport.
        /// </summary>
        private void OpenPipe()
        {  
            if (_transport != null)
            {
                _transport.OpenPort();
            }
        }

        private void ClosePipe()
        {
            if (_transport != null)
            {
                _transport.ClosePort();
            }
        }

        /// <summary>
        /// Serializes with BinaryFormatter and copies the stream's internal buffer into a new
        /// array, so the returned bytes do not alias the disposed stream.
        /// </summary>
        private byte[] SerializeBinary(object request)
        {
            Byte[] transferData = null;
            using (MemoryStream inputStream = new MemoryStream())
            {
                BinaryFormatter binFormat = new BinaryFormatter();
                binFormat.Serialize(inputStream, request);

                byte[] buffer = inputStream.GetBuffer();
                transferData = new byte[buffer.Length];
                Array.Copy(buffer, transferData, buffer.Length);
            }
            return transferData;
        }

        /// <summary>
        /// Reads one object from the caller's bytes, with the binder restricting what types may
        /// appear.
        /// </summary>
        private object DeserializeBinary(byte[] buf)
        {
            object request = null;

            using (MemoryStream ms = new MemoryStream(buf))
            {
                ms.Position = 0;
                BinaryFormatter binFormat = new BinaryFormatter();
                binFormat.Binder = new DeviceModeBinder();
                request = binFormat.Deserialize(ms);
                ms.Close();
            }

            return request;
        }

        /// <summary>
        /// Only lets the device mode type through when reading a caller's buffer.
        /// </summary>
        private sealed class DeviceModeBinder : SerializationBinder
        {
            /// <summary>
            /// Matches on the full type name only and ignores the assembly name. Any other name
            /// throws SerializationException, which aborts deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(DeviceMode).FullName)
                {
                    return typeof(DeviceMode);
                }

                throw new SerializationException("Unexpected type in input buffer: " + typeName);
            }
        }

        /// <summary>
        /// ReadRadioParameters deprecates
        /// </summary>
        /// <param name="paramPairs"></param>
        public void ReadRadioParameters(RadioParameterPairs paramPairs)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
