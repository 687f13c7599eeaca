using System;
using System.Collections.Generic;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;
using Pritatro.Common.Parameters;
using static Pritatro.Common.Communication.Pba.RadioImage;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// A connected radio. A session opened on it holds the pipe and the sequence manager that the
    /// factories choose for the device and the operation; every radio job goes through that
    /// session's sequence manager. The device classes derive from it for what their radios do
    /// differently.
    /// </summary>
    public class TorlalioDevice : ITorlalioDevice
    {
        /// <summary>
        /// Time allowed to open the session's pipe; 0 lets the pipe take its own default.
        /// </summary>
        private const int OpenPipeTimeout = 0;

        /// <summary>
        /// Tries of the USB network adapter lookup; each failed try waits a second.
        /// </summary>
        private const int IPAddressRetries = 10;

        private readonly object _sessionLock = new object();
        private readonly List<IObserver> _observers = new List<IObserver>();
        private DeviceInfo _deviceInfo;
        private RadioState _radioState;
        private bool _differentialWriteCapableRadio;
        private IProgressIndicator _progressIndicator;

        /// <summary>
        /// The profile the device was detected with; null for a device built from its info alone.
        /// </summary>
        protected RNDISRadioProfile _radioProfile;

        public TorlalioDevice(DeviceInfo deviceInfo, RNDISRadioProfile radioProfile, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : this(sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            _deviceInfo = deviceInfo;
            _radioProfile = radioProfile;
        }

        public TorlalioDevice(ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager,
            ICommunicationPipeFactory communicationPipeFactory)
        {
            SequenceManagerFactory = sequenceManagerFactory;
            CommunicationManager = communicationManager;
            CommunicationPipeFactory = communicationPipeFactory;
            Active = true;
        }

        protected ISequenceManagerFactory SequenceManagerFactory { get; private set; }

        protected ICommunicationManager CommunicationManager { get; private set; }

        protected ICommunicationPipeFactory CommunicationPipeFactory { get; private set; }

        public RNDISRadioProfile RadioProfile
        {
            get { return _radioProfile; }
        }

        /// <summary>
        /// The open session; null when none is open.
        /// </summary>
        public CommunicationSession ActiveSession { get; protected set; }

        /// <summary>
        /// The open session's sequence manager; null when no session is open.
        /// </summary>
        public ISequenceManager SequenceManager
        {
            get { return ActiveSession == null ? null : ActiveSession.SequenceManager; }
        }

        public virtual DeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
            set { _deviceInfo = value; }
        }

        public virtual ExtendedDeviceInfo ExtendedDeviceInfo { get; set; }

        public virtual bool DifferentialWriteCapableRadio
        {
            get
            {
                var differential = SequenceManager as IDifferentialWritable;
                return differential != null ? differential.DifferentialWriteCapableRadio : _differentialWriteCapableRadio;
            }
            set
            {
                _differentialWriteCapableRadio = value;
                var differential = SequenceManager as IDifferentialWritable;
                if (differential != null)
                {
                    differential.DifferentialWriteCapableRadio = value;
                }
            }
        }

        public virtual bool Active { get; set; }

        /// <summary>
        /// The device's state, kept in its DeviceInfo as well.
        /// </summary>
        public virtual RadioState radioState
        {
            get { return _radioState; }
            set
            {
                _radioState = value;
                if (DeviceInfo != null)
                {
                    DeviceInfo.RadioState = value;
                }
            }
        }

        #region IObservable

        /// <summary>
        /// An observer registered twice is told once.
        /// </summary>
        public void Register(IObserver anObserver)
        {
            lock (_observers)
            {
                if (anObserver != null && !_observers.Contains(anObserver))
                {
                    _observers.Add(anObserver);
                }
            }
        }

        public void UnRegister(IObserver anObserver)
        {
            lock (_observers)
            {
                _observers.Remove(anObserver);
            }
        }

        /// <summary>
        /// Sets the state and tells every observer that the device changed.
        /// </summary>
        protected internal void ChangeRadioState(RadioState state)
        {
            radioState = state;
            IObserver[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
            }
            foreach (IObserver observer in observers)
            {
                observer.Notify(this);
            }
        }

        #endregion IObservable

        #region Session

        /// <summary>
        /// Opens a session for the operation under a new session id and returns that id. One
        /// session is open at a time.
        /// </summary>
        public virtual ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            lock (_sessionLock)
            {
                if (ActiveSession != null)
                {
                    throw new CommonException(CommonErrorCode.UnsupportedOperation, "A session is already open on the device.");
                }
                ushort sessionID = SessionIdGenerator.Instance.GenerateNewUnqiueID();
                try
                {
                    CreateSession(sessionID, operationType, sessionParameter);
                }
                catch
                {
                    SessionIdGenerator.Instance.ReturnID(sessionID);
                    throw;
                }
                if (DeviceInfo != null && DeviceInfo.ConnectionInfo != null)
                {
                    DeviceInfo.ConnectionInfo.SessionID = sessionID;
                }
                return sessionID;
            }
        }

        /// <summary>
        /// Builds the pipe and the sequence manager the factories choose for the device and the
        /// operation, opens both and makes them the active session.
        /// </summary>
        protected virtual void CreateSession(ushort sessionID, RadioOperation operation, SessionParameter sessionParameter)
        {
            ICommunicationPipe pipe = CommunicationPipeFactory.CreateCommunicationPipe(DeviceInfo, operation);
            try
            {
                pipe.OpenPort(OpenPipeTimeout);
                ISequenceManager sequenceManager = SequenceManagerFactory.CreateSequenceManager(DeviceInfo, operation, pipe, sessionParameter);
                if (_progressIndicator != null)
                {
                    sequenceManager.ProgressIndicator = _progressIndicator;
                }
                var differential = sequenceManager as IDifferentialWritable;
                if (differential != null && _differentialWriteCapableRadio)
                {
                    differential.DifferentialWriteCapableRadio = true;
                }
                sequenceManager.OpenSession(sessionID, operation);
                ActiveSession = new CommunicationSession(sessionID, operation, pipe, sequenceManager);
            }
            catch
            {
                ClosePipe(pipe);
                throw;
            }
        }

        /// <summary>
        /// Closes the session on the radio; the session is released even when that fails.
        /// </summary>
        public virtual void CloseSession(bool pendingDeploy)
        {
            ValidateSession();
            try
            {
                SequenceManager.CloseSession(ActiveSession.ID, ActiveSession.OperationType, pendingDeploy);
            }
            finally
            {
                DisposeSession();
            }
        }

        /// <summary>
        /// Throws NoRadioSession when no session is open.
        /// </summary>
        protected void ValidateSession()
        {
            if (ActiveSession == null)
            {
                throw new CommonException(CommonErrorCode.NoRadioSession);
            }
        }

        /// <summary>
        /// Releases the open session without telling the radio: closes its pipe, disposes its
        /// sequence manager and returns its id.
        /// </summary>
        protected void DisposeSession()
        {
            lock (_sessionLock)
            {
                CommunicationSession session = ActiveSession;
                if (session == null)
                {
                    return;
                }
                ActiveSession = null;
                try
                {
                    var disposable = session.SequenceManager as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                finally
                {
                    ClosePipe(session.CommunicationPipe);
                    SessionIdGenerator.Instance.ReturnID(session.ID);
                }
            }
        }

        private static void ClosePipe(ICommunicationPipe pipe)
        {
            try
            {
                if (pipe != null && pipe.IsOpen)
                {
                    pipe.ClosePort();
                }
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("TorlalioDevice - Error closing the pipe: {0}", e.Message);
            }
        }

        /// <summary>
        /// After an operation failed, closeConnectWithError drops the open session without telling
        /// the radio; a busy device becomes ready again.
        /// </summary>
        public virtual void FreeDeviceStatuse(bool closeConnectWithError)
        {
            if (closeConnectWithError)
            {
                DisposeSession();
            }
            if (radioState == RadioState.BUSY)
            {
                ChangeRadioState(RadioState.Ready);
            }
        }

        /// <summary>
        /// The sequence manager of the open session as the capability T; throws
        /// NoActiveSequenceManager without a session and UnsupportedOperation when the radio's
        /// sequence manager has no such capability.
        /// </summary>
        protected T SequenceManagerAs<T>() where T : class
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            var capability = SequenceManager as T;
            if (capability == null)
            {
                throw new CommonException(CommonErrorCode.UnsupportedOperation,
                    string.Format("{0} does not support {1}.", SequenceManager.GetType().Name, typeof(T).Name));
            }
            return capability;
        }

        #endregion Session

        #region Preparation

        /// <summary>
        /// Reads the device's parameters in a prefetch session. A device that its family's rule
        /// removes from the manager is left as it is; the others become Prefetched. Failures are
        /// logged, since prefetching runs during discovery.
        /// </summary>
        public virtual void Prefetch()
        {
            try
            {
                ChangeRadioState(RadioState.Prefetching);
                if (_radioProfile != null)
                {
                    RetrieveIPAddress(ref _radioProfile);
                }
                OpenSession(RadioOperation.Prefetch, null);
                try
                {
                    InitDeviceParams();
                }
                finally
                {
                    CloseSession(false);
                }
                if (HandleDeviceBasedOnProductFamily(DeviceInfo.RadioID, DeviceInfo.Family,
                        DeviceInfo.ConnectionInfo != null && DeviceInfo.ConnectionInfo.ConnectionType == ConnectionType.RNDIS)
                    == DevicePreparationStatus.Removed)
                {
                    return;
                }
                ChangeRadioState(RadioState.Prefetched);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("TorlalioDevice - Error in Prefetch: {0}", e.Message);
            }
        }

        /// <summary>
        /// Prepares the device before returning.
        /// </summary>
        public virtual void SynPrepareDevice()
        {
            Prefetch();
        }

        /// <summary>
        /// Waits until the device is prepared (Prefetched, Ready, Connected, Prepared, CLIENT_PRESENT
        /// or Online); false when timeout milliseconds pass first.
        /// </summary>
        public virtual bool WaitForReady(int timeout)
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                switch (radioState)
                {
                    case RadioState.Prefetched:
                    case RadioState.Ready:
                    case RadioState.Connected:
                    case RadioState.Prepared:
                    case RadioState.CLIENT_PRESENT:
                    case RadioState.Online:
                        return true;
                }
                if (DateTime.Now >= deadline)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Reads the device info and the extended device info through the open session.
        /// </summary>
        public virtual void InitDeviceParams()
        {
            ReadDeviceInfo();
            ExtendedDeviceInfo = ReadExtendedDeviceInfo();
        }

        /// <summary>
        /// Fills the connection info from the profile: for a radio on a USB network adapter the
        /// radio's address is looked up on that adapter first. False when no address is known.
        /// </summary>
        protected virtual bool RetrieveIPAddress(ref RNDISRadioProfile radioProfile)
        {
            if (radioProfile == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(radioProfile.NetCfgInstanceId))
            {
                for (int i = 0; i < IPAddressRetries && !RNDISDetector.RetreiveDeviceIPAddress(ref radioProfile); i++)
                {
                }
            }
            if (string.IsNullOrEmpty(radioProfile.IPAddress))
            {
                return false;
            }
            DeviceInfo.ConnectionInfo.UniqueAddress = radioProfile.IPAddress;
            if (!string.IsNullOrEmpty(radioProfile.PortName))
            {
                DeviceInfo.ConnectionInfo.Location = radioProfile.PortName;
            }
            return true;
        }

        /// <summary>
        /// Looks the radio's address up again, for a radio whose adapter may have been renewed.
        /// </summary>
        protected bool RefreshIPAddress()
        {
            return RetrieveIPAddress(ref _radioProfile);
        }

        /// <summary>
        /// Lets a device class keep or drop a prefetched device by its family: Removed means the
        /// device was taken out of the manager. The base keeps every device.
        /// </summary>
        protected virtual DevicePreparationStatus HandleDeviceBasedOnProductFamily(string deviceId, ProductFamily family, bool prohibitDetection)
        {
            return DevicePreparationStatus.Ready;
        }

        /// <summary>
        /// Takes the caller's device info (with the credentials it set), the operation and the
        /// progress sink the following jobs report to.
        /// </summary>
        public virtual void Init(DeviceInfo deviceInfo, RadioOperation operation, IProgressIndicator progressIndicator)
        {
            if (deviceInfo != null)
            {
                DeviceInfo = deviceInfo;
            }
            _progressIndicator = progressIndicator;
            if (SequenceManager != null)
            {
                SequenceManager.ProgressIndicator = progressIndicator;
            }
        }

        #endregion Preparation

        #region Device info

        /// <summary>
        /// Reads the device info from the radio. The connection, the id the manager knows the
        /// device by and its state stay the device's own.
        /// </summary>
        public virtual DeviceInfo ReadDeviceInfo()
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            DeviceInfo info = SequenceManager.ReadDeviceInfo();
            if (info != null)
            {
                if (DeviceInfo != null)
                {
                    info.ConnectionInfo = DeviceInfo.ConnectionInfo;
                    info.RadioID = DeviceInfo.RadioID;
                    if (info.Family == 0)
                    {
                        info.Family = DeviceInfo.Family;
                    }
                }
                info.RadioState = radioState;
                DeviceInfo = info;
            }
            return DeviceInfo;
        }

        public virtual ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            return SequenceManager.ReadExtendedDeviceInfo();
        }

        public virtual bool UpdateProgrammingStatus(ProgrammingStatus status, ushort sessionID)
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            return SequenceManager.UpdateProgrammingStatus(status, sessionID);
        }

        public virtual PasswordStatus ValidateLocalPassword(string password)
        {
            return SequenceManagerAs<ICpsSequenceManager>().ValidateLocalPassword(password);
        }

        public virtual void ReadRadioParameters(RadioParameterPairs paramPairs)
        {
            SequenceManagerAs<IRadioParamSupport>().ReadRadioParameters(paramPairs);
        }

        public virtual byte QueryRadioUpdateStatus()
        {
            return SequenceManagerAs<IQueryRadioStatus>().QueryRadioUpdateStatus();
        }

        public virtual FDTInfo GetFdtInfo(FDTType fdtType)
        {
            return SequenceManagerAs<ITetraSeqMgrSpecialOperation>().GetFdtInfo(fdtType);
        }

        #endregion Device info

        #region Codeplug

        public virtual PbaObject ReadDevice(PbaObject referencePba, List<ushort> skippedIshTypes = null)
        {
            ValidateSession();
            return SequenceManager.ReadDevice(referencePba, ActiveSession.ID, skippedIshTypes);
        }

        public virtual PbaObject ReadBlocks<T>(ICollection<T> blockList)
        {
            return SequenceManagerAs<IIshBlockSupport>().ReadBlocks(blockList);
        }

        public virtual PbaObject WriteDevice(PbaObject writePBA, string pcrNewPassword)
        {
            ValidateSession();
            return SequenceManager.WriteDevice(writePBA, ActiveSession.ID, pcrNewPassword, false);
        }

        public virtual void ForceWriteDevice(PbaObject writePBA)
        {
            ValidateSession();
            SequenceManagerAs<IDepotSequenceManager>().ForceWriteDevice(writePBA, ActiveSession.ID);
        }

        public virtual void DepotForceWriteDevice(PbaObject writePBA)
        {
            ValidateSession();
            SequenceManagerAs<IDepotSequenceManager>().DepotForceWriteDevice(writePBA, ActiveSession.ID);
        }

        public virtual string ReadHashInputAndValidate(PbaObject pbaObject, List<DataBlockItem> blockList)
        {
            return SequenceManagerAs<ICpsSequenceManager>().ReadHashInputAndValidate(pbaObject, blockList);
        }

        public virtual void WaitForCancelReading()
        {
            SequenceManagerAs<ITetraSeqMgrSpecialOperation>().WaitForCancelReading();
        }

        #endregion Codeplug

        #region Depot

        public virtual void UpdateSerialNumber(string serialNumber)
        {
            SequenceManagerAs<IDepotSequenceManager>().UpdateSerialNumber(serialNumber);
        }

        public virtual void FactoryReset()
        {
            SequenceManagerAs<IDepotSequenceManager>().FactoryReset();
        }

        public virtual void EnrollBaseCertificate(int timeout)
        {
            SequenceManagerAs<IDepotSequenceManager>().EnrollBaseCertificate(timeout);
        }

        public virtual void EnrollAllCertificate(string ssid, string password, byte securityType,
                                                 string firstNTPServer, string secondNTPServer, int timeout)
        {
            SequenceManagerAs<IDepotSequenceManager>().EnrollAllCertificate(ssid, password, securityType, firstNTPServer, secondNTPServer, timeout);
        }

        public virtual void EnrollWiFiCertificate(string ssid, string password, byte securityType,
                                                  string firstNTPServer, string secondNTPServer, int timeout)
        {
            SequenceManagerAs<IDepotSequenceManager>().EnrollWiFiCertificate(ssid, password, securityType, firstNTPServer, secondNTPServer, timeout);
        }

        public virtual byte[] ReadCMFESN()
        {
            return SequenceManagerAs<IDepotSequenceManager>().ReadCMFESN();
        }

        public virtual void EraseCertificateCN()
        {
            SequenceManagerAs<IDepotSequenceManager>().EraseCertificateCN();
        }

        public virtual void ConnectToWiFiAccessPoint(string ssid, string password, byte securityType)
        {
            SequenceManagerAs<IDepotSequenceManager>().ConnectToWiFiAccessPoint(ssid, password, securityType);
        }

        public virtual byte[] ReadUnkillChallengeValue()
        {
            return SequenceManagerAs<IDepotSequenceManager>().ReadUnkillChallengeValue();
        }

        public virtual void UnkillRadio(byte[] authenticationValue)
        {
            SequenceManagerAs<IDepotSequenceManager>().UnkillRadio(authenticationValue);
        }

        public virtual void SendUpdateIMEType(byte ime)
        {
            SequenceManagerAs<IDepotSequenceManager>().UpdateIMEType(ime);
        }

        public virtual void SendUpdateDateCode(byte[] datecode, ushort source)
        {
            SequenceManagerAs<IDepotSequenceManager>().UpdateDateCode(datecode, source);
        }

        public virtual void CBIProgramme()
        {
            SequenceManagerAs<IDepotSequenceManager>().CBIProgramme();
        }

        public virtual void UpdateMACAddress(byte[] macAddress)
        {
            SequenceManagerAs<IUpdatesMacAddress>().UpdateMACAddress(macAddress);
        }

        /// <summary>
        /// A device class answers the controls its radios know; the base reports Failure.
        /// </summary>
        public virtual void DeviceControl(DeviceControlInputParams inputParams, ref DeviceControlOutputParams outputParams)
        {
            outputParams.result = DeviceControlResult.Failure;
        }

        #endregion Depot

        #region Packs and files

        public virtual LanguagePackData ReadLanguagePacksInfo()
        {
            return SequenceManagerAs<ILanguagePackSupport>().ReadLanguagePacksInfo();
        }

        public virtual void WriteLanguagePacks(LanguagePackData languagePackData)
        {
            SequenceManagerAs<ILanguagePackSupport>().WriteLanguagePacks(languagePackData);
        }

        public virtual void DeleteLanguagePacks(LanguagePackData languagePackData)
        {
            SequenceManagerAs<ILanguagePackSupport>().DeleteLanguagePacks(languagePackData);
        }

        public virtual LanguagePackData ReadTTSLanguagePacksInfo()
        {
            return SequenceManagerAs<ICpsSequenceManager>().ReadTTSLanguagePacksInfo();
        }

        public virtual void WriteTTSLanguagePacks(LanguagePackData languagePackData)
        {
            SequenceManagerAs<ICpsSequenceManager>().WriteTTSLanguagePacks(languagePackData);
        }

        public virtual void DeleteTTSLanguagePacks(LanguagePackData languagePackData)
        {
            SequenceManagerAs<ICpsSequenceManager>().DeleteTTSLanguagePacks(languagePackData);
        }

        public virtual List<FileItem> ReadFilesListInDir(FileItem dir)
        {
            return SequenceManagerAs<ICpsFileSequenceManager>().ReadFilesListInDir(dir);
        }

        public virtual FileItem ReadFile(FileItem file)
        {
            return SequenceManagerAs<ICpsFileSequenceManager>().ReadFile(file);
        }

        public virtual void WriteFile(FileItem file)
        {
            SequenceManagerAs<ICpsFileSequenceManager>().WriteFile(file, _progressIndicator);
        }

        public virtual void DeleteFile(FileItem file)
        {
            SequenceManagerAs<ICpsFileSequenceManager>().DeleteFile(file);
        }

        public virtual long GetFileOrDirSize(FileItem fileOrDir)
        {
            return SequenceManagerAs<ICpsFileSequenceManager>().GetFileOrDirSize(fileOrDir);
        }

        public virtual void EnableFeature(string fwVersion, string serialNumber, string xmlHashInput, List<byte[]> featureCodeIDs)
        {
            SequenceManagerAs<ICpsSequenceManager>().EnableFeature(fwVersion, serialNumber, xmlHashInput, featureCodeIDs);
        }

        public virtual void EnableFeatures(FileItem capabilityFile)
        {
            SequenceManagerAs<ICpsSequenceManager>().EnableFeatures(capabilityFile);
        }

        #endregion Packs and files

        #region Firmware and images

        public virtual void UpgradeFlashStrap(PbaObject pbaObject)
        {
            SequenceManagerAs<ITetraSeqMgrSpecialOperation>().UpgradeFlashStrap(pbaObject);
        }

        public virtual void EraseRadio(List<string> sections)
        {
            SequenceManagerAs<ITetraSeqMgrSpecialOperation>().EraseRadio(sections);
        }

        public virtual void EraseRadioFromTo(uint startAddress, uint size)
        {
            SequenceManagerAs<ITetraSeqMgrSpecialOperation>().EraseRadioFromTo(startAddress, size);
        }

        /// <summary>
        /// No sequence manager of this library upgrades the FDT; a device class that can does it
        /// itself.
        /// </summary>
        public virtual void UpgradeFDT(string destModel, string destCPVersion, string serialNumber)
        {
            throw new CommonException(CommonErrorCode.UnsupportedOperation, "The device does not upgrade its FDT.");
        }

        public virtual UpdateDeviceData ReadImage(UpdateDeviceData updateData)
        {
            return SequenceManagerAs<IFlashSequenceManager>().ReadImage(updateData);
        }

        public virtual MemoryImage ReadImageByAddress(uint startAddress, uint size)
        {
            return SequenceManagerAs<ITetraSeqMgrSpecialOperation>().ReadImageWithProgressUpdate(Convert.ToString(startAddress), size);
        }

        public virtual void WriteImage(MemoryImage image)
        {
            SequenceManagerAs<ITetraSeqMgrSpecialOperation>().WriteImage(image);
        }

        public virtual void SwitchRadioMode(DeviceMode mode)
        {
            SequenceManagerAs<ICpsSequenceManager>().SwitchRadioMode(mode);
        }

        /// <summary>
        /// No sequence manager of this library drives the radio's display; a device class that can
        /// does it itself.
        /// </summary>
        public virtual void UpdateRadioDisplay()
        {
            throw new CommonException(CommonErrorCode.UnsupportedOperation, "The device does not update its display.");
        }

        public virtual void UpdateDevice(PbaObject updatePBA, bool hostedDepotOperation)
        {
            ValidateSession();
            SequenceManagerAs<IUpdatesDeviceForFlash>().UpdateDevice(updatePBA, ActiveSession.ID, hostedDepotOperation);
        }

        public virtual void PreUpdateDevice(PbaObject updatePBA, bool hostedDepotOperation)
        {
            ValidateSession();
            SequenceManagerAs<IFlashSequenceManager>().PreUpdateDevice(updatePBA, ActiveSession.ID, hostedDepotOperation);
        }

        public virtual bool WriteRamdownloader(string filePath)
        {
            return SequenceManagerAs<IFlashSequenceManager>().WriteRamdownloader(filePath);
        }

        public virtual void SendFPGAErase(UpdateFileType fileType)
        {
            SequenceManagerAs<ICpsSequenceManager>().SendFPGAErase(fileType);
        }

        public virtual void SendFPGAReset(UpdateFileType fileType)
        {
            SequenceManagerAs<ICpsSequenceManager>().SendFPGAReset(fileType);
        }

        public virtual bool SetFWDLConfig(ushort tg, string version)
        {
            return SequenceManagerAs<IFwdl>().SetFWDLConfig(tg, version);
        }

        #endregion Firmware and images
    }
}
