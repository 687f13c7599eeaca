/*
 * Declares one call that sets configuration from a tg value and a version string.
 */
namespace Pritatro.Common.Communication.Pba
{
    public interface IFwdl
    {
        bool SetFWDLConfig(ushort tg, string version);
    }
}
