/*
 * Adapts the WiFi device for radios reached over Bluetooth. It reuses the base IP lookup and
 * relabels a successful connection as WiFi. When a session that included a code plug update
 * closes, it also drops the device from the communication manager and clears its discovery cache
 * entry so a later reconnect can succeed.
 */
#pragma warning disable
namespace Pritatro.Common.Communication.CommunicationManager.Device
{
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.DeviceDiscovery;
    internal class BTDevice : WiFiDevice
    {
        public BTDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile, ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory) : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory) { }

        protected override bool RetrieveIPAddress(ref RNDISRadioProfile _radioProfile)
        {
            // The base lookup alone decides success; a failed lookup leaves the connection type as
            // it was.
            bool isConnectedToMTP = base.RetrieveIPAddress(ref _radioProfile);

            if (isConnectedToMTP)
            {
                this.DeviceInfo.ConnectionInfo.ConnectionType = ConnectionType.WiFi; // BT over PAN
            }
            return isConnectedToMTP;
        }

        public override void CloseSession(bool pendingDeploy)
        {
            // ValidateSession runs outside the try, so if it throws, the finally block never runs
            // and the session is not disposed.
            ValidateSession();
            try
            {
                this.SequenceManager.CloseSession(this.ActiveSession.ID, this.ActiveSession.OperationType, pendingDeploy);

                // if code plug update then needs to remove MTP
                if ((this.ActiveSession.OperationType & RadioOperation.CodePlugUpdate) == RadioOperation.CodePlugUpdate)
                {
                    this.CommunicationManager.RemoveDevice(this.DeviceInfo.RadioID);

                    // for BT, Need to remove the DeviceDiscovery cache, otherwise, reconnect will fail
                    DNSSDDetector.Instance().ClearDevice(_radioProfile);
                }
            }
            finally
            {
                // Runs after a successful close and also when closing or cleanup throws.
                this.DisposeSession();
            }
        }
    }
}
