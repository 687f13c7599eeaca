using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// Makes the TLS layer over a pipe.
    /// </summary>
    public static class TransportLayerSecurityFactory
    {
        public static ITransportLayerSecurity Create(ICommunicationPipe pipe)
        {
            return new TransportLayerSecurity(pipe);
        }
    }
}
