// Stand-in for the MNIS service library (outside code, not served by a registry).
namespace Pritatro.Common.Communication.Mnis.Interfaces
{
    /// <summary>
    /// Makes MNIS service connections for one configuration.
    /// </summary>
    public interface IMnisServiceFactory
    {
        IMnisService Create();
    }
}
