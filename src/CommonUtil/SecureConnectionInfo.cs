using System.Net;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The address and port on which a radio accepts its secure connection.
    /// </summary>
    public class SecureConnectionInfo
    {
        public IPAddress RadioIP { get; set; }

        public ushort RadioPort { get; set; }
    }
}
