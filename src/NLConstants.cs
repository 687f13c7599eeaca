using CommonCommunicationError;
using System;

namespace Pritatro.Common.Communication
{
    internal static class NLConstants
    {
        private const int MasterWaitTimeout = 200;

        //By default amount of time to wait after we detect device (through status broadcast) before sending
        // request for channel/device config.
        public const int DeviceInitStatusTimeout = 1000;

        public const int ConnectWaitTimeout = 500;

        public static byte ConnectionRequestNeedAckXnlFlags = 0x0008; // set the XNL_NEED_ACK flag. 
        /// <summary>
        /// These and the two lines below are mutable statics rather than constants. Xnl.SetTimer
        /// overwrites DefaultTimeout and AdditionalAckTimeout for the whole process.
        /// </summary>
        public static int DefaultTimeout = 100;
        public static int AdditionalAckTimeout = 400;
        public static int BroadcastPollPeriod = 50;
        public static int BroadcastPollWaitTimeout = 5;
        public const int XnlRetries = 3;

        /// <summary>
        /// Equals Timeout.Infinite, so WaitOne given this value never times out.
        /// </summary>
        public const int InfiniteTimeOut = -1;
        public const int XnlSucess = 1;
        private const int XnlFailure = 0;

        public const int XnlHeaderSize = 12;
        // XNL connect reply Packet has a 2 bytes for Major,2 bytes for minor, 2-bytes for patch and +4 bytes for capability==> 14
        public const int XnlConnectReplyPayloadSize = 14;
        public const int XnlDeviceInitStatusBroadcastPayloadSize = 7;

        // Timeout for opening pipe on host
        public const int XnlOpenPortTimeout = 2000;


        // Timeout for closing a pipe on host
        public const int XnlDisconnectTimeout = 5000;

        // Rnl Constants
        public const int RnlHeaderSize = 5;

        /// <summary>
        /// Fixed IDs. The pool keys entries by ID, so at most one pending request can hold each of
        /// them at a time.
        /// </summary>
        public const UInt16 RnlTransactionID = 0xFFFF;
        public const UInt16 RnlBcstTransactionID = 0xFFFE;
    }
}
