/*
 * Static factory methods that construct message executors over a given pipe. Three of them take a
 * timeout that goes straight to the constructor, and the HTTP one takes only the pipe.
 */
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.SequenceManager;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class newMessageExecutor
    {
        public static PcrRcmpMessageExecutor newPRMessageExecutor(ICommunicationPipe iCommPipe, int Timeout)
        {
            return new PcrRcmpMessageExecutor(iCommPipe, Timeout);
        }

	    public static PCRRPRcmpMessageExecutor newPCRRPRMessageExecutor(ICommunicationPipe iCommPipe, int Timeout)
        {
            return new PCRRPRcmpMessageExecutor(iCommPipe, Timeout);
        }

        /// <summary>
        /// The Wi-Fi XCMP executor is returned through the PcrRcmpMessageExecutor type, so callers
        /// receive it as that type.
        /// </summary>
        public static PcrRcmpMessageExecutor newWiFiMessageExecutor(ICommunicationPipe iCommPipe, int Timeout)
        {
            return new PCRWiFiXcmpMessageExecutor(iCommPipe, Timeout);
        }
        
        public static HttpMessageExecutor newHttpMessageExecutor(ICommunicationPipe iCommPipe)
        {
            return new HttpMessageExecutor(iCommPipe);
        }
    }
}
