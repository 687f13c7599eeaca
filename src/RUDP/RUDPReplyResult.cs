namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Outcome of a socket call, as RUDPSocket returns it to the pipe.
    /// </summary>
    public enum RUDPReplyResult
    {
        RUDPReply_Success,
        RUDP_REPLY_OK = RUDPReply_Success,
        RUDPReply_Uninitialized,
        RUDPReply_ReceiveTimeout,
        RUDPReply_ReceiveFailed,
        RUDPReply_CloseInProgress,
        RUDPReply_ConnectFail,
        RUDPReply_CloseFail,
        RUDPReply_ServerRefusedConnection
    }
}
