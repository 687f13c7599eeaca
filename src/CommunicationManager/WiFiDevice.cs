/*
 * WiFi variant of TorlalioDevice whose connection info is built as RNDIS_ETHERNET. Prefetch
 * rebuilds the connection info from the profile, opens a prefetch session to copy the serial
 * number, marks the radio ready and then closes with pendingDeploy set. That close removes the
 * device from the communication manager and from DNSSDDetector. OpenSession records the operation
 * type before deferring to the base class.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public class WiFiDevice : TorlalioDevice
    {
        protected RadioOperation OperationType;

        protected internal WiFiDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile,
            ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager,
            ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
        }

        public override void Prefetch()
        {
            try
            {
                // RetrieveIPAddress below always returns true, so the session is always attempted.
                if (RetrieveIPAddress(ref _radioProfile))
                {
                    OpenSession(RadioOperation.Prefetch, null);
                    InitDeviceParams();
                }
                // This is skipped if opening the session throws, which leaves the state unchanged;
                // the error is only logged.
                ChangeRadioState(RadioState.Ready);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("RNDIS Device - Error in WiFi Prefetch {0} .", e.Message);
            }
            finally
            {
                //close session at the end of prefetch
                try
                {
                    // This runs even after a failure, and any exception from closing is discarded.
                    CloseSession(true);
                }
                catch(Exception)
                {
                }
            }
        }

        public override ushort OpenSession(RadioOperation operationType, SessionParameter sessionParameter)
        {
            OperationType = operationType;
            return base.OpenSession(operationType, sessionParameter);
        }

        public override void CloseSession(bool pendingDeploy)
        {
            // It is called outside the try, so if it throws, DisposeSession is not reached.
            ValidateSession();

            try
            {
                SequenceManager.CloseSession(ActiveSession.ID, ActiveSession.OperationType, pendingDeploy);
                if(pendingDeploy)
                {
                    // This runs only after SequenceManager closed the session without throwing.
                    CommunicationManager.RemoveDevice(DeviceInfo.RadioID);
                    DNSSDDetector.Instance().ClearDevice(_radioProfile);
                }
            }
            finally
            {
                DisposeSession();
            }
        }

        public override void InitDeviceParams()
        {
            DeviceInfo.SerialNumber = RadioProfile.RadioSerialNumber;
        }


        private readonly object IPLock = new object();

        protected override bool RetrieveIPAddress(ref RNDISRadioProfile _radioProfile)
        {
            // The lock is per instance, so it only serializes calls on this device.
            lock (IPLock)
            {
                var connInfo = new ConnectionInfo {ConnectionType = ConnectionType.RNDIS_ETHERNET,
                                                    UniqueAddress = _radioProfile.IPAddress,
                                                    DeviceInstance = _radioProfile.DeviceInstanceID,
                                                    Location = _radioProfile.PortName};
                if (DeviceInfo.ConnectionInfo!=null)
                {
                    // Keeps the session ID from the previous connection info; every other field
                    // comes from the profile.
                    connInfo.SessionID = DeviceInfo.ConnectionInfo.SessionID;
                }
                DeviceInfo.ConnectionInfo = connInfo;
                return true;
            }
        }
    }
}
