/*
 * Holds one radio's link settings (radio type, connector position, flow control, baud rate and IP
 * address) in read-only fields that the constructor sets once and nothing changes afterwards.
 */
using System;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    #region RadioSerialInfo
    internal class RadioSerialInfo
    {
        private readonly int radioType;
        private readonly int connectorPosition;
        private readonly FlowControls flowControl;
        private readonly int baudRate;
        /// <summary>
        /// The String.Empty initializer is always overwritten by the constructor, so the stored
        /// value is whatever the caller passes, including null.
        /// </summary>
        private readonly string radioIPAddress = String.Empty;

        private int RadioType
        {
            get { return radioType; }
        }

        private int ConnectorPosition
        {
            get { return connectorPosition; }
        }

        private FlowControls FlowControl
        {
            get { return flowControl; }
        }

        private int BaudRate
        {
            get { return baudRate; }
        }

        private string RadioIPAddress
        {
            get { return radioIPAddress; }
        }

        /// <summary>
        /// Stores each argument as given, with no range or null checks.
        /// </summary>
        public RadioSerialInfo(int radioType, int connectorPosition, FlowControls flowControl, int baudRate, string radioIPAddress)
        {
            this.radioType = radioType;
            this.connectorPosition = connectorPosition;
            this.flowControl = flowControl;
            this.baudRate = baudRate;
            this.radioIPAddress = radioIPAddress;
        }
    }
    #endregion
}
