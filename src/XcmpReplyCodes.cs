namespace Pritatro.Common.Communication
{
    /// <summary>
    /// XCMP reply codes of a refused codeplug parameter (the reply result byte).
    /// </summary>
    public enum XcmpReplyCodes
    {
        XCCP_REPLY_BAD_PARAM_1 = 0x03,
        XCCP_REPLY_BAD_SIZE_PARAM = 0x0C,
    }
}
