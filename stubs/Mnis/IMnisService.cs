// Stand-in for the MNIS service library (outside code, not served by a registry): the client of an
// MNIS gateway, which relays data between the PC and radios.
using System.Net;
using System.Threading.Tasks;

namespace Pritatro.Common.Communication.Mnis.Interfaces
{
    /// <summary>
    /// A connection to an MNIS gateway that carries data to and from radios, each named by its
    /// IP end point.
    /// </summary>
    public interface IMnisService
    {
        /// <summary>
        /// Connects to the gateway.
        /// </summary>
        Task StartAsync(IPAddress mnisIPAddress, int mnisPort);

        bool IsConnected();

        /// <summary>
        /// Starts keeping the data the radio sends, for Receive.
        /// </summary>
        void SubscribeForDataRXReceived(IPEndPoint radio);

        /// <summary>
        /// Waits for the next data from the radio.
        /// </summary>
        byte[] Receive(IPEndPoint radio);

        Task SendDataAsync(byte[] data, IPEndPoint radio);

        void Stop();
    }
}
