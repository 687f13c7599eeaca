/*
 * Builds a device object for one USB-attached radio with a TetraRadioProfile, and offers helpers
 * that read a radio's CPU ID over its own port. MyCreateRadio filters the profile by type and PID
 * and creates a TetraVComDevice whose product family comes from the PID. After RadioCreatorUtility
 * validates the device, it is named by its CPU ID when one is known and by its physical location
 * otherwise. The two CPU ID helpers share one sequence: InitDeviceInfo fills a TetraDeviceInfo,
 * the pipe factory supplies a pipe, the pipe is opened as a TetraCommPipe, and one query is sent.
 * The port is then closed whether or not the query worked; the AT path queries through
 * ATGetRadioInfo and the SBEP path through GetCpuID.
 */
using System;
using System.Linq;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraMessage;
using Pritatro.Common.Communication.TetraUtility;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot.DeviceInformation;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// A factory implement IRadiosurveyer to create ITorlalioDevice object to represent the Tetra USB device.
    /// </summary>
    public class GemstoneBMPRadioFactory : SingleRadioFactory
    {
        private IObserver _observer;

        public GemstoneBMPRadioFactory(IObserver observer, ICommunicationManager communicationManagerClass, ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
            : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _observer = observer;
            // PIDList is inherited from SingleRadioFactory; this factory fills it with four
            // product IDs.
            PIDList = new string[4] { "9003", "9010", "9012", "9013" };
        }

        /// <summary>
        /// Returns true only when the device passed validation and, in Synchronized mode, was
        /// prepared without throwing; radio is null whenever the result is false.
        /// </summary>
        protected override bool MyCreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        {
            radio = null;
            bool result = false;
            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("GemstoneBMPRadioFactory.MyCreateRadio: The hwProfile is empty");
                return false;
            }
            if (!(hwProfile is TetraRadioProfile))
            {
                return false;
            }
            // Ignore 9003 devices whose USBDataEPMaxTransSize differs from FUK_MAX_DATA_TRANS_SIZE
            if ((hwProfile.PID.Equals("9003", StringComparison.InvariantCultureIgnoreCase) && 
                (hwProfile as TetraRadioProfile).USBDataEPMaxTransSize != TetraCommConstants.FUK_MAX_DATA_TRANS_SIZE))
            {
                // The PID test ignores case. A 9003 device is kept only when its data endpoint
                // transfer size equals FUK_MAX_DATA_TRANS_SIZE; other PIDs pass whatever their
                // size.
                return false;
            }
            
            try
            {
                TetraVComDevice dev = new TetraVComDevice(SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
                dev.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.VirtualCOM;
                // Contains matches substrings case-sensitively, so 9012 and 9013 get MXU4000 while
                // 9003 and 9010 fall to MXU1000.
                if (hwProfile.PID.Contains("9013") || hwProfile.PID.Contains("9012"))
                {
                    dev.DeviceInfo.Family = ProductFamily.MXU4000;
                }
                else
                {
                    dev.DeviceInfo.Family = ProductFamily.MXU1000;
                }
                // Validation runs after the connection type and family are set, so both are
                // already on the device when CreateSingleGemstoneBMPRadio receives it.
                RadioCreatorUtility validator = new RadioCreatorUtility(CommunicationPipeFactory);
                if (validator.CreateSingleGemstoneBMPRadio(dev, hwProfile))
                {
                    dev.ChangeRadioState(RadioState.LinkConnected);
                    dev.Profile = hwProfile as TetraRadioProfile;

                    // CpuID is read after validation. When it is null or empty the physical
                    // location is used instead; for example, location "1-2" gives RadioID "1-2"
                    // and RadioId bytes 0x31, 0x2D, 0x32.
                    if (string.IsNullOrEmpty(dev.CpuID))
                    {
                        dev.DeviceInfo.RadioID = hwProfile.PhysicalLocation;
                        hwProfile.RadioId = Encoding.ASCII.GetBytes(hwProfile.PhysicalLocation);
                    }
                    else
                    {
                        dev.DeviceInfo.RadioID = dev.CpuID;
                        hwProfile.RadioId = Encoding.ASCII.GetBytes(dev.CpuID);
                    }
                    radio = dev;
                }
                else
                {
                    radio = null;
                }
                if (radio != null)
                {
                    // Preparation runs on the calling thread only in Synchronized discovery mode;
                    // otherwise the device is returned unprepared.
                    if (CommunicationManager.DiscoveryWorkMode == WorkMode.Synchronized)
                    {
                        radio.SynPrepareDevice();
                    }
                }
                result = radio == null ? false : true;
            }
            catch (Exception ex)
            {
                // Clearing radio here also drops a device that was built but failed during
                // SynPrepareDevice.
                radio = null;
                result = false;
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error(ex, "GemstoneBMPRadioFactory.CreateRadio: Got exception");
            }

            return result;
        }

        /// <summary>
        /// Returns true with the CPU ID reported by ATGetRadioInfo. Returns false when the profile
        /// is null, the PID contains neither 9012 nor 9013, no pipe could be created, the port
        /// would not open, or the query did not return CommRC.OK.
        /// </summary>
        public bool GetCpuIdViaATCommand(IRadioProfile hwProfile, out string cpuID)
        {
            bool result = true;
            cpuID = string.Empty;
            TetraCommPipe sbepPipe = null;

            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetCpuIdViaATCommand: hwProfile is null");
                return false;
            }
            // A false result here skips opening the port and the query, though the pipe is still
            // requested below.
            if (result && !(hwProfile.PID.Contains("9013") || hwProfile.PID.Contains("9012")))
            {
                result = false;
            }
            TetraRadioProfile tProfile = hwProfile as TetraRadioProfile;

            DeviceInfo devInfo = new TetraDeviceInfo();
            // The pipe factory receives only this device info, so its location and hub fields must
            // be filled before the pipe is requested.
            InitDeviceInfo(devInfo, hwProfile);

            ICommunicationPipe communicationPipe = CommunicationPipeFactory.CreateCommunicationPipe(devInfo, RadioOperation.InvalidOperation);
            if (communicationPipe == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetCpuIdViaATCommand: can't create communication pipe");
                result = false;
            }

            if (result)
            {
                // sbepPipe is assigned only when an open is attempted, and that alone decides
                // whether the port is closed at the end.
                sbepPipe = communicationPipe as TetraCommPipe;
                if (!sbepPipe.OpenPort())
                {
                    TransportLogger.WriteInfo(tProfile.Path, "RadioCreatorUtility.GetCpuIdViaATCommand: Failed to open the transport");
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetCpuIdViaATCommand: Failed to open the transport : {0}", tProfile.Path);
                    result = false;
                }
            }
            if (result)
            {
                RadioManuInfo info = null;
                if (ATGetRadioInfo(out info, communicationPipe) == CommRC.OK)
                {
                    cpuID = info.cpuID;
                }
                else
                {
                    result = false;
                }
            }
            // The port is closed whenever an open was attempted, including after a failed open or
            // a failed query.
            if (sbepPipe != null)
            {
                sbepPipe.ClosePort();
            }
            return result;
        }

        /// <summary>
        /// Follows the same sequence as GetCpuIdViaATCommand but has no PID check. The CPU ID comes
        /// from the SBEP UID query in GetCpuID, and an empty ID counts as failure.
        /// </summary>
        private bool GetCpuIdViaSbepCommand(IRadioProfile hwProfile, out string cpuID)
        {
            bool result = true;
            cpuID = string.Empty;
            TetraCommPipe sbepPipe = null;

            if (hwProfile == null)
            {
                CommLoggerManager.GetLogger(TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetCpuIdViaATCommand: hwProfile is null");
                return false;
            }

            TetraRadioProfile tProfile = hwProfile as TetraRadioProfile;

            DeviceInfo devInfo = new TetraDeviceInfo();
            InitDeviceInfo(devInfo, hwProfile);

            ICommunicationPipe communicationPipe = CommunicationPipeFactory.CreateCommunicationPipe(devInfo, RadioOperation.InvalidOperation);
            if (communicationPipe == null)
            {
                CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetCpuIdViaATCommand: can't create communication pipe");
                result = false;
            }

            if (result)
            {
                sbepPipe = communicationPipe as TetraCommPipe;
                if (!sbepPipe.OpenPort())
                {
                    TransportLogger.WriteInfo(tProfile.Path, "RadioCreatorUtility.GetCpuIdViaATCommand: Failed to open the transport");
                    CommLoggerManager.GetLogger(hwProfile.PhysicalLocation, TetraCommConstants.COMM_LOGGER_NAME).Error("RadioCreatorUtility.GetCpuIdViaATCommand: Failed to open the transport : {0}", tProfile.Path);
                    result = false;
                }
            }
            if (result)
            {
                // GetCpuID signals failure only by returning an empty string, which the next check
                // turns into false.
                cpuID = GetCpuID(communicationPipe);
                if (string.IsNullOrEmpty(cpuID))
                {
                    result = false;
                }
            }
            if (sbepPipe != null)
            {
                sbepPipe.ClosePort();
            }
            return result;
        }

        /// <summary>
        /// answer message(from pipe) process
        /// </summary>
        /// <param name="pipe">The communication pipe.</param>
        /// <returns>The cpu ID as a hex string, or empty if it could not be read.</returns>
        private string GetCpuID(ICommunicationPipe pipe)
        {
            // rc starts at OK, so a null pipe is the only thing that stops the query before it is
            // sent.
            CommRC rc = CommRC.OK;
            string cpuID = String.Empty;
            byte[] o_uidCode = null;
            if ((rc == CommRC.OK) && (pipe == null))
            {
                rc = CommRC.Error;
            }

            if (rc == CommRC.OK)
            {
                SBEPGetUID getUidMessage = new SBEPGetUID(pipe);
                getUidMessage.ExecuteMessage();
                // The operation result is mapped to CommRC; any value other than OK leaves cpuID
                // empty.
                rc = SbepOpResultToCommRC.Covert(getUidMessage.OperationResult);
                if (rc == CommRC.OK)
                {
                    // A successful reply with no UID bytes also yields an empty string.
                    if (getUidMessage.UID.Length != 0)
                    {
                        o_uidCode = new byte[getUidMessage.UID.Length];
                        Array.Copy(getUidMessage.UID, o_uidCode, getUidMessage.UID.Length);
                        StringBuilder length = new StringBuilder();
                        foreach (byte iCounter in o_uidCode)
                        {
                            // Each UID byte becomes two uppercase hex digits, so bytes 0x1A, 0x02
                            // give "1A02".
                            length.AppendFormat("{0:X2}", iCounter);
                        }
                        cpuID = length.ToString();
                    }

                    else
                        rc = CommRC.ErrorOpenDevice;
                }
            }
            return cpuID;
        }

        /// <summary>
        /// Precondition: profile must be a TetraRadioProfile and devInfo a TetraDeviceInfo, since
        /// both are cast with as and used without a null check. The four fields set here are the
        /// ones VirutalCommPipeCreators reads to build a TetraCommPipe.
        /// </summary>
        private void InitDeviceInfo(DeviceInfo devInfo, IRadioProfile profile)
        {
            TetraRadioProfile tProfile = (profile as TetraRadioProfile);
            TetraDeviceInfo tDevInfo = devInfo as TetraDeviceInfo;
            tDevInfo.ConnectionInfo.Location = tProfile.Path;
            tDevInfo.Location = tProfile.PhysicalLocation;
            tDevInfo.UsbHubInstance = tProfile.USBHubInstance;
            tDevInfo.UsbHubPortNumber = tProfile.USBHubPortNumber;
        }

        private CommRC ATGetRadioInfo(out RadioManuInfo radioInfo, ICommunicationPipe pipe)
        {
            CommRC rc = CommRC.OK;
            radioInfo = null;

            if (pipe == null)
            {
                rc = CommRC.Error;
            }

            if (rc == CommRC.OK)
            {
                // The using block disposes the message after it has run and its result and
                // RadioInfo have been taken.
                using (ATGetRadioInfo radioInfoMessage = new ATGetRadioInfo(pipe))
                {
                    radioInfoMessage.ExecuteMessage();

                    rc = SbepOpResultToCommRC.Covert(radioInfoMessage.OperationResult);
                    // RadioInfo is copied out even when rc is not OK; GetCpuIdViaATCommand reads
                    // it only on OK.
                    radioInfo = radioInfoMessage.RadioInfo;
                }
            }
            return rc;
        }
    }
}
