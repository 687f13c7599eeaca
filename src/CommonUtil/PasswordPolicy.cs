namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The codeplug password policy byte from the radio's password-lock status reply. No named
    /// value is used yet.
    /// </summary>
    public enum PasswordPolicy : byte
    {
    }
}
