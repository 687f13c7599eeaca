namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Entry values of the program-mode request (RcmpIshProgramMode.Actions) by the names the RP code uses.
    /// </summary>
    public enum ENTER_PROGRAM_MODE_TYPE : byte
    {
        /// <summary>
        /// Remote programming: the radio restarts its link for the remote programming session.
        /// </summary>
        RP_MODE = 0x07
    }
}
