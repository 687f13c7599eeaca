using System;
using System.Globalization;
using System.Net;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Like the plain TCP creator, but the port can be overridden by the device's connection
    /// settings.
    /// </summary>
    internal class AstraOtapCommPipeCreator: ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            IPAddress ipAdd = Utilities.GetIPAddress(deviceInfo);
            int port = Constants.AstroRadioOtapPort;
            // Location, when set, is read as the port number in invariant culture, so "4002" gives
            // port 4002.
            if (deviceInfo.ConnectionInfo != null && !String.IsNullOrEmpty(deviceInfo.ConnectionInfo.Location))
            {
                try
                {
                    port = Convert.ToInt32(deviceInfo.ConnectionInfo.Location, CultureInfo.InvariantCulture);
                }
                catch
                {
                }
            }
            return newTcpClientCommPipe.newTCCommPipe(ipAdd, port, false);
        }

        public System.Type ExpectedType
        {
            get { return typeof(TcpClientCommPipe); }
        }
    }
}
