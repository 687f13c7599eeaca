/*
 * Sends messages, prefixed "XNL -- ", to the verbose trace log only when the read-only flag is on;
 * it is false here, so calls do nothing.
 */
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication
{
    internal static class XnlTrace
    {
        private static readonly bool enableXnlTrace = false;

        public static void WriteLine(string msg)
        {
            if (enableXnlTrace == true)
            {
                TraceLogger.Instance.WriteVerbose("XNL -- " + msg);
            }
        }
    }
}
