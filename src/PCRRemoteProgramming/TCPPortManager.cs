using System.Collections.Generic;

namespace Pritatro.Common.Communication.PCRRemoteProgramming
{
    /// <summary>
    /// Keeps the local TCP ports of the P2P listeners: a port reserved while its listener is
    /// rebuilt stays held when the old listener releases it.
    /// </summary>
    public sealed class TCPPortManager
    {
        private readonly HashSet<int> heldPorts = new HashSet<int>();
        private readonly HashSet<int> reservedPorts = new HashSet<int>();

        public static TCPPortManager Instance { get; } = new TCPPortManager();

        private TCPPortManager()
        {
        }

        /// <summary>
        /// Holds the port until Unreserve, whatever listener releases it meanwhile.
        /// </summary>
        public void Reserve(int port)
        {
            lock (this.heldPorts)
            {
                this.reservedPorts.Add(port);
                this.heldPorts.Add(port);
            }
        }

        public void Unreserve(int port)
        {
            lock (this.heldPorts)
            {
                this.reservedPorts.Remove(port);
                this.heldPorts.Remove(port);
            }
        }

        /// <summary>
        /// A listener gives its port up; a reserved port stays held.
        /// </summary>
        public void Release(int port)
        {
            lock (this.heldPorts)
            {
                if (!this.reservedPorts.Contains(port))
                {
                    this.heldPorts.Remove(port);
                }
            }
        }
    }
}
