namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// How a secure pipe authenticates. PreSharedKey and Certificate keep the numbers of the
    /// security layer's AuthenType (0 and 1), which takes the value as an int; Psk and
    /// ePresharedKey are other spellings of PreSharedKey.
    /// </summary>
    public enum AuthenticationType
    {
        PreSharedKey = 0,
        Psk = PreSharedKey,
        ePresharedKey = PreSharedKey,
        Certificate = 1,
        ProtocolSequencePsk = 2,
        S2 = 3
    }
}
