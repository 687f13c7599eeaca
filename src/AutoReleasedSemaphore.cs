using System.Threading;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Holds semaphores shared across the sequence manager.
    /// </summary>
    public static class AutoReleasedSemaphore
    {
        /// <summary>
        /// Semaphore used to wait until there's space for adding a new upgrade jobs
        /// The maximum number is four.
        /// </summary>
        public static Semaphore addUpgradeJobSem = new Semaphore(4, 4);
    }
}
