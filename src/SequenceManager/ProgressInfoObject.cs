namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// The slice of the progress bar (in percent) an image write covers, and the share each
    /// operation takes; both scopes start at 0.
    /// </summary>
    public class ProgressInfoObject
    {
        public int startScope;

        public int endScope;

        public int percentPerOperation;
    }
}
