/*
 * Represents a PCR radio discovered through DNS-SD. Prefetch fills DeviceInfo from the discovered
 * profile, covering connection details, serial and model, then reports Connected without querying
 * the radio. CloseSession closes the active session and disposes it. When a deploy is pending, it
 * also removes the device from the manager and clears its discovery cache entry so the radio is
 * found afresh.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager.Device
{
    public class PcrZeroConfigDevice : TorlalioDevice
    {
        /// <summary>
        /// Serializes rebuilding of DeviceInfo.ConnectionInfo when RetrieveIPAddress is called
        /// concurrently.
        /// </summary>
        private readonly object _ipLock = new object();

        public PcrZeroConfigDevice(DeviceInfo deviceInfo, RNDISRadioProfile radioProfile, ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, radioProfile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
        }

        public override void Prefetch()
        {
            try
            {
                // Radio profile already contain device IP address (because it provide by DNSSD), so
                // update device info parameters and move to Connected state.
                RetrieveIPAddress(ref _radioProfile);
                // Runs only after RetrieveIPAddress succeeds, and Connected is set last. A profile
                // that is not an LDTRadioProfile therefore never reaches the Connected state.
                InitDeviceParams();
                ChangeRadioState(RadioState.Connected);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failed Prefetch leaves the radio state
                // unchanged.
                TraceLogger.Instance.WriteError(string.Format("{0} - Error in Prefetch: {1}", "PcrZeroConfigDevice", 0), ex.Message);
            }
        }
        /// <summary>
        /// Throws ArgumentException for a profile that is not an LDTRadioProfile and otherwise
        /// returns true. The ref profile is read but never reassigned.
        /// </summary>
        protected override bool RetrieveIPAddress(ref RNDISRadioProfile radioProfile)
        {
            var ldtRadioProfile = radioProfile as LDTRadioProfile;
            if (ldtRadioProfile == null)
            {
                throw new ArgumentException("Expected profile is LDTRadioProfile", "radioProfile");
            }

            lock (_ipLock)
            {
                    // GetConnectionType throws for any connect mode other than USBRestricted or
                    // WiFi, before ConnectionInfo is replaced.
                    var connectionInfo = new ConnectionInfo
                {
                    ConnectionType = ZeroConfigDeviceFactory.GetConnectionType(ldtRadioProfile.ConnectMode),
                    UniqueAddress = ldtRadioProfile.IPAddress,
                    DeviceInstance = ldtRadioProfile.DeviceInstanceID,
                    Location = ldtRadioProfile.PortName,
                    TlsPsk = ldtRadioProfile.TlsPsk
                };

                // Carries the existing SessionID into the new ConnectionInfo so an open session is
                // not lost when the connection details are rebuilt.
                if (DeviceInfo.ConnectionInfo != null)
                {
                    connectionInfo.SessionID = DeviceInfo.ConnectionInfo.SessionID;
                }

                DeviceInfo.ConnectionInfo = connectionInfo;
                return true;
            }
        }
        public override void CloseSession(bool pendingDeploy)
        {
            // Runs before the try, so if validation throws, DisposeSession is not reached.
            ValidateSession();
            try
            {
                SequenceManager.CloseSession(ActiveSession.ID, ActiveSession.OperationType, pendingDeploy);
                if (pendingDeploy)
                {
                    //Remove device instance since it is no logner valid after deployment
                    CommunicationManager.RemoveDevice(DeviceInfo.RadioID);

                    // Clear the DNSSD device cache for this device since after finalize the device's serial numbers changed
                    DNSSDDetector.Instance().ClearDevice(_radioProfile);
                }
            }
            finally
            {
                // The session is disposed even if closing it, removing the device or clearing the
                // cache throws.
                DisposeSession();
            }
        }

        public override void InitDeviceParams()
        {
            DeviceInfo.SerialNumber = RadioProfile.RadioSerialNumber;
            DeviceInfo.ModelNumber = RadioProfile.RadioModelNumber;
        }
    }
}
