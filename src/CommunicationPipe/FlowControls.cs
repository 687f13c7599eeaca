/*
 * Flow-control modes as distinct bits, so hardware and software can be combined.
 */
using System;
namespace Pritatro.Common.Communication.CommunicationPipe
{
    [Flags]
    internal enum FlowControls
    {
        NONE = 0,
        HARDWARE_FLOW_CONTROL = 0x0200,
        SOFTWARE_FLOW_CONTROL = 0x0400
    }
}
