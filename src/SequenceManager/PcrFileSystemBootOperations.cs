namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Boot operations of the file-system PCR radios: they take the RAM downloader and a boot
    /// reset; their images go through the file-system sequencer, not through RAM writes.
    /// </summary>
    public class PcrFileSystemBootOperations : PcrBootOperations
    {
        public PcrFileSystemBootOperations(IMessageExecutor msgExecutor, int maxDataPayload)
            : base(msgExecutor, maxDataPayload)
        {
        }
    }
}
