using System.Net;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// This class is inherited from UdpCommPipe class. It implement methods related to switch-over flow of the devices.
    /// </summary>
    public class SwitchOverUdpPipe : UdpCommPipe, ISwitchOverPipe
    {
        /// <summary>
        /// Passes 0 as the first base argument and Constants.DefaultReceiveTimeout as the receive
        /// timeout.
        /// </summary>
        public SwitchOverUdpPipe(int remotePortNumber, IPAddress remoteIPAddress)
            : base(0, remotePortNumber, remoteIPAddress, receiveTimeout: Constants.DefaultReceiveTimeout)
        {
        }

        /// <summary>
        /// switch-over flow CPS receive data from any IP address.
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds.</param>
        /// <returns>The data received.</returns>
        public byte[] ReceiveDataFromAnyIp(int timeout)
        {
            // Delegates to the base ReceiveDataFrom with the given timeout.
            return ReceiveDataFrom(timeout);
        }
    }
}
