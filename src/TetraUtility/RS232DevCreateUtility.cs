using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The RS232 ports the Tetra serial links hold open, by port name, so that the RS232 device
    /// handling can tell which ports are in use.
    /// </summary>
    public sealed class RS232DevCreateUtility
    {
        private readonly Dictionary<string, SerialPort> openingPorts = new Dictionary<string, SerialPort>(StringComparer.OrdinalIgnoreCase);

        public static RS232DevCreateUtility Instance { get; } = new RS232DevCreateUtility();

        private RS232DevCreateUtility()
        {
        }

        /// <summary>
        /// Records an opened port; opening it again replaces the entry.
        /// </summary>
        public void AddOpeningRS232Port(string portName, SerialPort port)
        {
            lock (this.openingPorts)
            {
                this.openingPorts[portName] = port;
            }
        }

        public void RemoveOpeningRS232Port(string portName)
        {
            lock (this.openingPorts)
            {
                this.openingPorts.Remove(portName);
            }
        }
    }
}
