namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Entry values of the enter-program-mode request beside enter (0) and exit (1).
    /// </summary>
    public enum ENTER_PROGRAM_MODE_TYPE : byte
    {
        /// <summary>
        /// Remote programming: the radio restarts its link for the remote programming session.
        /// </summary>
        RP_MODE = 0x02
    }
}
