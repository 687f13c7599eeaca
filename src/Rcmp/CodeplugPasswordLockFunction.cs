namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Codeplug password lock functions
    /// </summary>
    public enum CodeplugPasswordLockFunction : byte
    {
        /// <summary>
        /// RequestStatus is 0, so default(CodeplugPasswordLockFunction) asks for status.
        /// </summary>
        RequestStatus = 0x00,
        VerifyPassword = 0x01,
        PairDevice = 0x02,
        UnpairDevice = 0x03,
        VerifyPair = 0x04,

        // Other spellings used by the callers
        RequestPasswordStatus = RequestStatus,
        SendLocalPasswordValidation = VerifyPassword,
    }
}
