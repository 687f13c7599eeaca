/*
 * Represents a TETRA radio on a virtual COM pipe; each radio operation runs through the sequence
 * manager of the active session. OpenSession creates a session under a lock: it asks the factory
 * for a sequence manager built over CommPipe, opens it, and hands it the Profile. CloseSession
 * closes and disposes that manager and clears ActiveSession. Preparation reads device params in a
 * short StructureRead session, either on a background worker (Prefetch) or synchronously
 * (SynPrepareDevice), and moves radioState from UNINIT to CLIENT_PRESENT. DeviceInfo, Active,
 * radioState, Profile and CommPipe share one lock.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    using System; 
    using System.ComponentModel;
    using System.Collections.Generic;
    using Pritatro.Common.Communication.Pba;
    using Pritatro.Common.Communication;
    using Pritatro.Common.CustomException;

    public class TetraVComDevice : TorlalioDevice, ITetraDevSpecialOperation, IDisposable
    {
        /// <summary>
        /// Serializes session creation only; CloseSession does not take this lock.
        /// </summary>
        private readonly object _sessionLock = new object();
        /// <summary>
        /// The CpuID property holds this lock across a whole open, read and close. Because C# locks
        /// are reentrant, that same thread can still pass through the other property accessors.
        /// </summary>
        private readonly object _propertyAccessLock = new object();

        /// <summary>
        /// Starts as a real instance, so Init can copy flags into it before any DeviceInfo is
        /// assigned.
        /// </summary>
        private TetraDeviceInfo _devInfo = new TetraDeviceInfo();

        public TetraVComDevice(ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
        }

        public override DeviceInfo DeviceInfo
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _devInfo;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _devInfo = value as TetraDeviceInfo;
                }
            }
        }

        private bool _active;
        public override bool Active
        {
            get {
                lock (_propertyAccessLock)
                {
                    return _active;
                }
            }
            set {
                lock (_propertyAccessLock)
                {
                    _active = value;
                }
            }
        }

        /// <summary>
        /// Keeps the DeviceInfo passed to the latest Init call.
        /// </summary>
        private TetraDeviceInfo _devInfoForForceWrite;

        private RadioState _radioState;
        /// <summary>
        /// The setter mirrors the new state into DeviceInfo.RadioState when DeviceInfo is set,
        /// inside the same lock.
        /// </summary>
        public override RadioState radioState
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _radioState;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _radioState = value;
                    if (DeviceInfo != null)
                    {
                        DeviceInfo.RadioState = _radioState;
                    }
                }
            }
        }

        /// <summary>
        /// open sesion
        /// </summary>
        /// <param name="operationType"></param>
        /// <param name="sessionParameter"></param>
        /// <returns></returns>
        public override ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            ushort sessionID = 0; //current will hard code the id to 0

            lock (_sessionLock)
            {
                // A new session replaces ActiveSession without closing any earlier one.
                CreateSession(sessionID, operationType, sessionParameter);
            }

            // Always 0, the same value passed to CreateSession.
            return 0;
        }

        /// <summary>
        /// The overriden function of the base class. Please refer the document of base class.
        /// </summary>
        /// <param name="pendingDeploy"></param>
        public override void CloseSession(bool pendingDeploy)
        {
            // A NoRadioSession error is swallowed; other CommonExceptions are rethrown after the
            // finally block. A null ActiveSession raises NullReferenceException, which is not
            // caught here, but the finally still runs.
            try
            {
                SequenceManager.CloseSession(ActiveSession.ID, ActiveSession.OperationType, pendingDeploy);
                ((ITetraSeqMgrSpecialOperation)SequenceManager).Dispose();
            }
            catch (CommonException ce)
            {
                if (ce.ErrorCode != CommonErrorCode.NoRadioSession)
                {
                    throw;
                }
            }
            finally
            {
                ((ITetraSeqMgrSpecialOperation)SequenceManager).Dispose();
                // Cleared in every case, so the device has no active session after any close
                // attempt.
                ActiveSession = null;
            }
        }

        /// <summary>
        /// preparing device asynchronously
        /// </summary>
        public override void Prefetch()
        {
            // Runs only from UNINIT. Switching to PREPARING before the worker starts makes a
            // second Prefetch during preparation do nothing.
            if (radioState == RadioState.UNINIT)
            {
                ChangeRadioState(RadioState.PREPARING);
                _prepareWorker = new CultureSafeBackGroundWorker();
                // The worker does the preparation, and the completion handler resets the state on
                // error.
                _prepareWorker.DoWork += AsynPrepareDevice;
                _prepareWorker.RunWorkerCompleted += PrepareRadioCompleted;
                _prepareWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Init device
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="operation"></param>
        /// <param name="progressIndicator">progressIndicator instance will update mark states</param>
        public override void Init(DeviceInfo deviceInfo, RadioOperation operation, IProgressIndicator progressIndicator)
        {
            // The whole given info is kept, but only UseCompress and ForceErase are copied into
            // this device's own info. The cast below throws NullReferenceException if deviceInfo
            // is not a TetraDeviceInfo.
            _devInfoForForceWrite = deviceInfo as TetraDeviceInfo;
            _devInfo.UseCompress = deviceInfo.UseCompress; //decide radio use normal write or compress write
            _devInfo.ForceErase = (deviceInfo as TetraDeviceInfo).ForceErase;
            // Update the sequence manager with the new Progress indicator for the current operation
            SequenceManager.ProgressIndicator = progressIndicator;
        }

        public override DeviceInfo ReadDeviceInfo()
        {
            // Each radio operation below checks SequenceManager with the NoActiveSequenceManager
            // code first, so it needs an open session.
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            // Replaces the device's info with what the radio reports. Through the setter, a result
            // that is not a TetraDeviceInfo becomes null.
            DeviceInfo = SequenceManager.ReadDeviceInfo();
            return DeviceInfo;
        }

        public override ExtendedDeviceInfo ReadExtendedDeviceInfo()
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            return SequenceManager.ReadExtendedDeviceInfo();
        }
        
        /// <summary>
        /// Excute the radio device control
        /// </summary>
        /// <param name="inputParams"></param>
        /// <param name="outputParams"></param>
        public override void DeviceControl(DeviceControlInputParams inputParams, ref DeviceControlOutputParams outputParams)
        {
            // The result is preset to SUCCESS, so operation types not handled below report success
            // without doing anything.
            outputParams.result = DeviceControlResult.SUCCESS;
            switch (inputParams.type)
            {
                case DeviceControlOperationType.TURN_OFF_RADIO:
                    // If the radio refuses to turn off, the result is FAIL and the method returns
                    // early.
                    if (!(SequenceManager as ITetraSeqMgrSpecialOperation).TurnOffRadio())
                    {
                        outputParams.result = DeviceControlResult.FAIL;
                        return;
                    }
                    var profile = ((ITetraSeqMgrSpecialOperation)SequenceManager).Profile;
                    if (profile != null)
                    {
                        var radioProfile = profile as TetraRadioProfile;
                        if (radioProfile != null)
                        {
                            var ngchPart = radioProfile.NGCHDevicePart;
                        }
                    }
                    break;

                case DeviceControlOperationType.EXIT_RESET:
                    // EXIT_RESET only checks that the link is available; nothing is sent to the
                    // radio here.
                    if (!(SequenceManager as ITetraSeqMgrSpecialOperation).IsLLPAvailable())
                    {
                        outputParams.result = DeviceControlResult.FAIL;
                        return;
                    }
                    break;
            }
        }

        public override void UpgradeFlashStrap(PbaObject pbaObject)
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            (SequenceManager as ITetraSeqMgrSpecialOperation).UpgradeFlashStrap(pbaObject, true);
        }

        public override void EraseRadio(List<string> sections)
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            (SequenceManager as ITetraSeqMgrSpecialOperation).EraseRadio(sections);
        }

        public override void EraseRadioFromTo(UInt32 startAddress, UInt32 size)
        {
            // Uses the ForceErase flag copied in by the last Init call.
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            (SequenceManager as ITetraSeqMgrSpecialOperation).EraseRadioFromTo(startAddress, size, _devInfo.ForceErase);
        }

        public override MemoryImage ReadImageByAddress(uint startAddress, uint size)
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            // The address is passed as a decimal string: 4096 becomes "4096".
            return (SequenceManager as ITetraSeqMgrSpecialOperation).ReadImageWithProgressUpdate(Convert.ToString(startAddress), size); 
        }

        public override void WriteImage(MemoryImage image)
        {
            // Images are written with the DownloadSoftware progress status.
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            (SequenceManager as ITetraSeqMgrSpecialOperation).WriteImage(image, ProgressStatus.DownloadSoftware, true);
        }

        public override void SwitchRadioMode(DeviceMode mode)
        {
            // This call casts to ICpsSequenceManager rather than the TETRA special interface; a
            // manager of another type makes the cast null and throws NullReferenceException.
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            (SequenceManager as ICpsSequenceManager).SwitchRadioMode(mode);
        }

        public override FDTInfo GetFdtInfo(FDTType fdtType)
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            return (SequenceManager as ITetraSeqMgrSpecialOperation).GetFdtInfo(fdtType);
        }

        /// <summary>
        /// Unlike its neighbours, this call does not check SequenceManager before using it.
        /// </summary>
        public override void WaitForCancelReading()
        {
            (SequenceManager as ITetraSeqMgrSpecialOperation).WaitForCancelReading();
        }

        /// <summary>
        /// Family decides the path (see IsKernelModeRadio). Both paths do nothing unless radioState
        /// is UNINIT.
        /// </summary>
        public override void SynPrepareDevice()
        {
            if (IsKernelModeRadio)
            {
                PrepareKernelModeDevice();  
            }
            else
            {
                PrepareNonkernelModeDevice();
            }
        }

        /// <summary>
        /// write software radio
        /// </summary>
        /// <param name="swFilePath"></param>
        public void WriteSoftware(string swFilePath)
        {
            // The file path goes straight to the sequence manager.
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            (SequenceManager as ITetraSeqMgrSpecialOperation).WriteSoftware(swFilePath, true);
        }

        /// <summary>
        /// Read radio firmware defined flash packs
        /// </summary>
        /// <returns></returns>
        public LanguagePackData ReadRadioFirmwareDefinedFlashPacks()
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            return ((ITetraSeqMgrSpecialOperation)SequenceManager).ReadRadioFirmwareDefinedFlashPacks();
        }

        /// <summary>
        /// read cp data
        /// </summary>
        /// <param name="blockID"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public byte[] ReadCPData(string blockID, uint offset, ushort size)
        {
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            return ((ITetraSeqMgrSpecialOperation) SequenceManager).ReadCPData(blockID, offset, size);
        }

        /// <summary>
        /// The output buffer starts null and is written back into pbaObject after the call,
        /// replacing any earlier output.
        /// </summary>
        public void GeneralOperation(PbaObject pbaObject)
        {
            byte[] outputBuffer = null;
            UtilityMethods.CheckIfParameterIsNull(SequenceManager, CommonErrorCode.NoActiveSequenceManager);
            ((ITetraSeqMgrSpecialOperation)SequenceManager).GeneralOperation(pbaObject.GeneralCommandCode, pbaObject.GeneralInputBuffer, out outputBuffer);
            pbaObject.GeneralOutputBuffer = outputBuffer;
        }

        /// <summary>
        /// device's profile
        /// </summary>
        private TetraRadioProfile _profile;
        /// <summary>
        /// A value that is not a TetraRadioProfile is stored as null, and each new session receives
        /// this value.
        /// </summary>
        public IRadioProfile Profile
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _profile;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _profile = value as TetraRadioProfile;
                }
            }
        }

        /// <summary>
        /// Reading or writing this property talks to the radio: it opens a ReadOperation session
        /// and closes it in finally, all while holding the property lock. The getter first clears
        /// the cached CPU ID in DeviceInfo and throws if DeviceInfo is not a TetraDeviceInfo.
        /// OpenSession and CloseSession are virtual, so on a TetraRS232Device this path goes
        /// through its overrides.
        /// </summary>
        public string CpuID
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    string strReadValue = string.Empty;
                    try
                    {
                        (DeviceInfo as TetraDeviceInfo).CpuID = string.Empty;
                        OpenSession(RadioOperation.ReadOperation, null);
                        strReadValue = (SequenceManager as ITetraSeqMgrSpecialOperation).CpuID;
                    }
                    finally
                    {
                        CloseSession(true);
                    }
                    return strReadValue;
                }
            }
            // Writes the value through a read session, closed in finally as in the getter.
            set
            {
                lock (_propertyAccessLock)
                {
                    try
                    {
                        OpenSession(RadioOperation.ReadOperation, null);
                        (this.SequenceManager as ITetraSeqMgrSpecialOperation).CpuID = value;
                    }
                    finally
                    {
                        CloseSession(true);
                    }
                }
            }
        }

        private ICommunicationPipe _pipe;
        /// <summary>
        /// Each new session and its sequence manager are built over this pipe as it stands at
        /// creation time.
        /// </summary>
        public ICommunicationPipe CommPipe
        {
            get
            {
                lock (_propertyAccessLock)
                {
                    return _pipe;
                }
            }
            set
            {
                lock (_propertyAccessLock)
                {
                    _pipe = value;
                }
            }
        }

        /// <summary>
        /// Create session.
        /// </summary>
        /// <param name="sessionID">Session ID.</param>
        /// <param name="operation">The operation type for this session.</param>
        /// <param name="sessionParameter">Other operation parameters for the session.</param>
        protected override void CreateSession(ushort sessionID, RadioOperation operation, SessionParameter sessionParameter)
        {
            // The factory picks a manager from DeviceInfo, the operation and the pipe. If its
            // OpenSession throws, ActiveSession keeps its previous value.
            ISequenceManager seqMgr = this.SequenceManagerFactory.CreateSequenceManager(DeviceInfo, operation,CommPipe, sessionParameter);
            seqMgr.OpenSession(sessionID, operation);
            (seqMgr as ITetraSeqMgrSpecialOperation).Profile = Profile;
            ActiveSession = new CommunicationSession(sessionID, operation, CommPipe, seqMgr);
        }

        /// <summary>
        /// Function to look for device capability
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AsynPrepareDevice(object sender, DoWorkEventArgs e)
        {
            // Skips the work if the state changed after Prefetch set PREPARING.
            if (radioState == RadioState.PREPARING)
            {
                bool bSeesionOpen = false;
                try
                {
                    OpenSession(RadioOperation.StructureReadOperation, null);
                    bSeesionOpen = true;
                    (this.SequenceManager as ITetraSeqMgrSpecialOperation).Invalidate(false); //invalid and revalid if yes
                    // DUP and ARP are cleared on a TetraDeviceInfo before InitDeviceParams runs.
                    if (DeviceInfo is TetraDeviceInfo)
                    {
                        (DeviceInfo as TetraDeviceInfo).DUP = null;
                        (DeviceInfo as TetraDeviceInfo).ARP = null;
                    }
                    InitDeviceParams();//device info and mem layout info created
                    // The session is closed before the state change. Resetting the flag stops the
                    // finally block from closing it a second time.
                    CloseSession(true);
                    bSeesionOpen = false;
                    // Any exception skips this line; the completion handler then returns the radio
                    // to UNINIT so a later Prefetch can retry.
                    ChangeRadioState(RadioState.CLIENT_PRESENT);
                }
                finally
                {
                    if (bSeesionOpen)
                    {
                        CloseSession(true);
                    }
                }
            }
        }

        /// <summary>
        /// Handle the completion of the asynchronous preparing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrepareRadioCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var isCancledPreparing = e.Cancelled;
            // A successful run already set CLIENT_PRESENT inside the worker, so only an error
            // changes the state here.
            if (e.Error != null)
            {
                ChangeRadioState(RadioState.UNINIT);
            }
        }

        /// <summary>
        /// Synchronous form of the worker's steps. It starts from UNINIT instead of PREPARING and
        /// assigns radioState directly rather than calling ChangeRadioState.
        /// </summary>
        private void PrepareKernelModeDevice()
        {
            if (radioState == RadioState.UNINIT)
            {
                bool bSeesionOpen = false;
                try
                {
                    OpenSession(RadioOperation.StructureReadOperation, null);
                    bSeesionOpen = true;
                    (this.SequenceManager as ITetraSeqMgrSpecialOperation).Invalidate(false); //invalid and revalid if yes
                    if (DeviceInfo is TetraDeviceInfo)
                    {
                        (DeviceInfo as TetraDeviceInfo).DUP = null;
                        (DeviceInfo as TetraDeviceInfo).ARP = null;
                    }
                    InitDeviceParams();//device info and mem layout info created
                    CloseSession(true);
                    bSeesionOpen = false;				      
                    // Reached only when every step above succeeded; an exception leaves the state
                    // at UNINIT.
                    radioState = RadioState.CLIENT_PRESENT;
                }
                finally
                {
                    if (bSeesionOpen)
                    {
                        CloseSession(true);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the kernel-mode path, the session is closed in finally even when OpenSession
        /// itself failed.
        /// </summary>
        private void PrepareNonkernelModeDevice()
        {
            if (radioState == RadioState.UNINIT)
            {
                try
                {
                    OpenSession(RadioOperation.StructureReadOperation, null);
                    (this.SequenceManager as ITetraSeqMgrSpecialOperation).Invalidate(false); //invalid and revalid if yes
                    InitDeviceParams();//device info and mem layout info created
                    if (DeviceInfo == null)
                    {
                        DeviceInfo = new DeviceInfo();
                    }
                    // Reached only when every step above succeeded; an exception leaves the state
                    // at UNINIT.
                    radioState = RadioState.CLIENT_PRESENT; 
                }
                finally
                {
                    CloseSession(true);
                }
            }            
        }

        /// <summary>
        /// NGCH, ASTRO and PCR count as kernel mode. A device returned by
        /// RS232ConnectionDeviceFactory.CreateRadio starts with one of these three families, so it
        /// takes the kernel-mode path.
        /// </summary>
        private bool IsKernelModeRadio
        {
            get
            {
                return DeviceInfo.Family == ProductFamily.NGCH ||
                        DeviceInfo.Family == ProductFamily.ASTRO ||
                        DeviceInfo.Family == ProductFamily.PCR;
            }
        }

        /// <summary>
        /// Replaced by each Prefetch that starts from UNINIT.
        /// </summary>
        private CultureSafeBackGroundWorker _prepareWorker;

        public void Dispose()
        {
        }
    }
}
