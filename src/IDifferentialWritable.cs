/*
 * Declares a differential-write capability flag and a check per session and operation.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    public interface IDifferentialWritable
    {
        bool DifferentialWriteCapableRadio { get; set; }

        bool DifferentialWriteSupported(ushort sessionID, RadioOperation operation);
    }
}
