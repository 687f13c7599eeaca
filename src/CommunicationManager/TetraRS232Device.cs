/*
 * Represents a TETRA radio on a serial port, built on TetraVComDevice. While the create flag is
 * set, OpenSession first does a discovery pass: it opens a session, invalidates it, loads device
 * params, rewrites the profile and DeviceInfo identity through ConstructUARTInfo, closes, then
 * opens the requested session. The first call to this class's CloseSession clears the flag. It
 * also closes the port every time and removes the device from the communication manager once it is
 * inactive. DeviceControl deactivates the device on turn-off or reset. Its own locked DeviceInfo,
 * Active and radioState fields shadow the base class's.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class TetraRS232Device : TetraVComDevice
    {
        /// <summary>
        /// One lock guards this class's DeviceInfo, Active and radioState fields.
        /// </summary>
        private readonly object _propertyAccessLock = new object();
        /// <summary>
        /// The constructor replaces this initial instance.
        /// </summary>
        private TetraDeviceInfo _devInfo = new TetraDeviceInfo();
        /// <summary>
        /// Set here and again during discovery; only this class's CloseSession clears it.
        /// </summary>
        private bool _createState = true; // Radio's creating state, false after first OpenSession and CloseSession;

        #region public method

        /// <summary>
        /// inherit constructor
        /// </summary>
        /// <param name="deviceInfo">device information</param>
        /// <param name="sequenceManagerFactory">current used SequenceManagerFactory</param>
        /// <param name="communicationManager">current used CommunicationManager</param>
        /// <param name="communicationPipeFactory">current used communicationPipeFactory</param>
        public TetraRS232Device(DeviceInfo deviceInfo, ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            // The as-cast leaves the field null when the given info is not a TetraDeviceInfo. The
            // radioState setter then skips its copy, and ConstructUARTInfo would dereference null.
            _devInfo = deviceInfo as TetraDeviceInfo;
            // Starts at the enum's default value until CreateRadio assigns CLIENT_PRESENT.
            _radioState = default(RadioState);
        }

        /// <summary>
        /// Open session.
        /// </summary>
        /// <param name="operationType">The operation type for this session.</param>
        /// <param name="sessionParameter">Other operation parameters for the session.</param>
        /// <returns>Session ID</returns>
        public override ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            // The base OpenSession always returns 0, so both paths give the caller 0.
            ushort sessionID = 0; // hard code
            // Discovery pass: open a session, reload device params, and rebuild identity from the
            // live radio before opening the session the caller asked for.
            if (_createState)
            {
                sessionID = base.OpenSession(operationType, sessionParameter);
                (SequenceManager as ITetraSeqMgrSpecialOperation).Invalidate(false);
                base.InitDeviceParams();

                //get uart device information 
                ConstructUARTInfo();

                //close session
                base.CloseSession(false);

                // The close above goes to the base directly, so it does not clear this flag, close
                // the port or remove an inactive device mid-discovery. Leaving the flag true means
                // each OpenSession repeats discovery until this class's CloseSession runs.
                _createState = true;

                // The requested session is opened on the radio as it is now known.
                sessionID = base.OpenSession(operationType, sessionParameter);
            }
            else
            {
                sessionID = base.OpenSession(operationType, sessionParameter);
            }

            // Runs after both paths, so the port is reopened on every OpenSession.
            CommPipe.OpenPort(10);//ISHLLP OSDLL now, can make fastload seed switch fail, so have to reopen port
            return sessionID;
        }

        /// <summary>
        /// prepare uart device's rdid information
        /// </summary>
        private void ConstructUARTInfo()
        {
            // Requires Profile to be a TetraRadioProfile and DeviceInfo a TetraDeviceInfo;
            // otherwise the dereferences below throw NullReferenceException.
            RadioCreatorUtility radioCreatorUtility = new RadioCreatorUtility(CommunicationPipeFactory);
            TetraRadioProfile profile = Profile as TetraRadioProfile;
            TetraDeviceInfo deviceInfo = DeviceInfo as TetraDeviceInfo;
            string strId = string.Empty;
            // The serial port's instance ID is preferred. If that lookup fails, the CPU ID held in
            // DeviceInfo is used instead: a CPU ID of X1 gives "UART_PIPE_X1".
            if (radioCreatorUtility.GetRS232PortInstanceID(profile.Path, out strId))
            {
                profile.UniqueLocation = "UART_PIPE_" + strId;
            }
            else
            {
                profile.UniqueLocation = "UART_PIPE_" + deviceInfo.CpuID;
            }
            profile.PhysicalLocation = profile.UniqueLocation;
            // From here on the radio is known to the manager by this unique location, which
            // RemoveRadio and CloseSession use for lookups.
            DeviceInfo.RadioID = profile.UniqueLocation;
            // Fixed vendor string; only the product string varies with family.
            profile.VID = "0CAD";

            // The PID is chosen by family. Other families keep the earlier PID, which is empty for
            // a device built by CreateRadio.
            if (DeviceInfo.Family == ProductFamily.PCR)
            {
                profile.PID = "9003";
            }
            else if (DeviceInfo.Family == ProductFamily.ASTRO ||
                     DeviceInfo.Family == ProductFamily.NGCH)
            {
                profile.PID = "9010";
            }

            deviceInfo.PID = profile.PID;
            deviceInfo.VID = profile.VID;
            // Location and CompositeDeviceLocation both receive the unique location, alongside the
            // copied VID and PID.
            deviceInfo.CompositeDeviceLocation = deviceInfo.Location = profile.UniqueLocation; 
        }

        /// <summary>
        /// close session
        /// </summary>
        /// <param name="pendingDeploy">pendingDeploy</param>
        public override void CloseSession(bool pendingDeploy)
        {
            // The first close ends the create state, so later OpenSession calls skip discovery.
            if (_createState) //need update device information
            {
                _createState = false;
            }

            // The base close always receives false, whatever pendingDeploy the caller passed.
            base.CloseSession(false);
            // Closes the port that OpenSession reopened.
            CommPipe.ClosePort();

            // Inactive devices come from RemoveRadio, a failed CreateRadio, or a turn-off or reset
            // below. Each of these is dropped from the manager by its RadioID here.
            if (!_active) //need remove device from list
            {
                CommunicationManager.RemoveDevice(DeviceInfo.RadioID);
            }
        }

        public override void DeviceControl(DeviceControlInputParams inputParams, ref DeviceControlOutputParams outputParams)
        {
            // DEVICE_RESET never reaches the base, which leaves outputParams untouched for it. The
            // base handles TURN_OFF_RADIO and EXIT_RESET and reports success for anything else.
            if (inputParams.type != DeviceControlOperationType.DEVICE_RESET)
            {
                base.DeviceControl(inputParams, ref outputParams);
            }

            // A turn-off deactivates an RS232 device even when the base reported FAIL, so the next
            // CloseSession removes it.
            if (inputParams.type == DeviceControlOperationType.TURN_OFF_RADIO || 
                inputParams.type == DeviceControlOperationType.DEVICE_RESET)
            {
                if (DeviceInfo.ConnectionInfo.ConnectionType == ConnectionType.RS232)
                {
                    Active = false;
                }
            }
        }

        /// <summary>
        /// Tells callers whether the discovery pass will still run on the next OpenSession.
        /// </summary>
        public bool CreateState { get { return _createState; } }
        #endregion

        /// <summary>
        /// Because the property is virtual, base-class code that reads DeviceInfo gets this class's
        /// field, not the base's.
        /// </summary>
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
                    // A value that is not a TetraDeviceInfo is stored as null.
                    _devInfo = value as TetraDeviceInfo;
                }
            }
        }

        /// <summary>
        /// Read and written only under the property lock, through Active.
        /// </summary>
        private bool _active;

        public override bool Active
        {
            get { lock (_propertyAccessLock) { return _active; } }
            set { lock (_propertyAccessLock) { _active = value; } }
        }

        private RadioState _radioState;

        /// <summary>
        /// The setter mirrors the new state into DeviceInfo.RadioState when DeviceInfo is set,
        /// inside the same lock.
        /// </summary>
        public override Common.Communication.CommonUtil.RadioState radioState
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

        #region Simulator Support Method

        /// <summary>
        /// Gets the name of the device COM port.
        /// </summary>
        /// <returns></returns>
        public string GetRS232PortName()
        {           
            // A null Profile returns null. A non-null profile that is not a TetraRadioProfile
            // makes the as-cast null and throws NullReferenceException.
            if (Profile != null)
            {
                return (Profile as TetraRadioProfile).Path;
            }
            return null;
        }
        #endregion
    }
}
