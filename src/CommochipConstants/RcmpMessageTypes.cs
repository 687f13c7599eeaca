using Pritatro.Common.Communication.Rcmp;

namespace Pritatro.Common.Communication.CommochipConstants
{
    /// <summary>
    /// Message ids (the leading 16-bit opcode) of what a radio sends back during a switch-over: the
    /// component session message it sends when the session's actions complete, and its reply to the
    /// component session command.
    /// </summary>
    public enum RcmpMessageTypes : ushort
    {
        RcmpMsgSessionRspMsg = XcmpComponentSession.CommandOpcode,
        RcmpMsgSessionRspAckMsg = XcmpComponentSession.ReplyOpcode
    }
}
