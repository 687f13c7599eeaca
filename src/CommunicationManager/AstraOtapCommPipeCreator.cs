/*
 * Builds the TCP client pipe for OTAP connections to ASTRO-family radios. It uses the device's IP
 * address and a port that defaults to a constant. A Location string in the connection info can
 * override that port, but only if it parses as an integer.
 */
using System;
using System.Globalization;
using System.Net;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.OTAP, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class AstraOtapCommPipeCreator: ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            IPAddress ipAdd = Utilities.GetIPAddress(deviceInfo);
            int port = Constants.AstroRadioOtapPort;
            if (deviceInfo.ConnectionInfo != null && !String.IsNullOrEmpty(deviceInfo.ConnectionInfo.Location))
            {
                try
                {
                    // A Location of "5000" gives port 5000. A value that doesn't parse as an int
                    // throws, and the empty catch keeps the default port.
                    port = Convert.ToInt32(deviceInfo.ConnectionInfo.Location, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }
            // The third argument, false, is passed as the pipe's noDelay flag.
            return newTcpClientCommPipe.newTCCommPipe(ipAdd, port, false);
        }

        public System.Type ExpectedType
        {
            get { return typeof(TcpClientCommPipe); }
        }
    }
}
