namespace Pritatro.Common.Communication
{
    /// <summary>
    /// How a language pack update goes on the radio: which of the new packs to write and the old
    /// ones to delete comes first, or only one of them.
    /// </summary>
    public enum LPUpdateType
    {
        WriteLP,
        WriteLPAndDeleteOld,
        DeleteOldAndWriteLP,
        DeleteLP,
        /// <summary>
        /// The packs are written in the new format (.tlp) beside the old ones.
        /// </summary>
        WriteNewLP,
    }
}
