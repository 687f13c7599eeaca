// Stand-in for the MNIS service library (outside code, not served by a registry): where the MNIS
// gateway listens.
using System.Net;

namespace Pritatro.Common.Communication.Mnis.Interfaces
{
    /// <summary>
    /// The address and TCP port of the MNIS gateway.
    /// </summary>
    public interface IInternalMnisConfiguration
    {
        IPAddress MnisIPAddress { get; }

        int MnisPort { get; }
    }
}
