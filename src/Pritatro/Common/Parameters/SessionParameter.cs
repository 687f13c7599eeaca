namespace Pritatro.Common.Parameters
{
    /// <summary>
    /// Options of a session opened on a device. Null stands for the default: the primary codeplug,
    /// not an archive session.
    /// </summary>
    public class SessionParameter
    {
        public SessionParameter(int codeplugIndex, bool archiveSession)
        {
            CodeplugIndex = codeplugIndex;
            ArchiveSession = archiveSession;
        }

        /// <summary>
        /// The codeplug the session works on; 0 is the primary one.
        /// </summary>
        public int CodeplugIndex { get; }

        /// <summary>
        /// True for an archive session: the radio's codeplug is read or written for archiving and
        /// the session is opened with the archive scope.
        /// </summary>
        public bool ArchiveSession { get; }
    }
}
