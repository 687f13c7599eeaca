// Stand-in for the MNIS service library (outside code, not served by a registry).
using Pritatro.Common.Communication.Mnis.Interfaces;

namespace Pritatro.Common.Communication.Mnis.Factory
{
    /// <summary>
    /// Makes MNIS service connections for a configuration. T is the id type the library's service
    /// flavours are keyed by; the stand-in has one flavour.
    /// </summary>
    public class MnisServiceFactory<T> : IMnisServiceFactory
    {
        private readonly IInternalMnisConfiguration configuration;

        public MnisServiceFactory(IInternalMnisConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public IMnisService Create()
        {
            return new MnisService();
        }
    }
}
