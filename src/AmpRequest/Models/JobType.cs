/*
 * The kinds of job an HTTP job descriptor asks the radio to do.
 */
namespace Pritatro.Common.Communication.AmpRequest.Models
{
    public enum JobType
    {
        WriteCodeplug,
        ReadCodeplug,
        DeviceCommand,
    }
}
