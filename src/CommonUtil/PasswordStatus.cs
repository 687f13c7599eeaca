namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The codeplug password state a radio reports: its policy, the key-derivation algorithm and
    /// salt, whether the configuration is locked, the attempts left and the result of the last
    /// password validation.
    /// </summary>
    public class PasswordStatus
    {
        public PasswordPolicy Policy { get; set; }

        public uint AlgorithmID { get; set; }

        public byte[] Salt { get; set; }

        public byte ConfigurationLocked { get; set; }

        public byte RemainingAttempts { get; set; }

        public bool IsPasswordValidationSuccess { get; set; }
    }
}
