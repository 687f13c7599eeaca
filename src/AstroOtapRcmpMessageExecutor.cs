/*
 * Sends RCMP requests over a communication pipe for OTAP and decodes each reply, keeping a running
 * checksum over the sent bytes. Execute sends the request, passes the sent bytes and the checksum
 * field to the message's CRC routine, then waits up to the receive timeout for the reply. Callers
 * read Checksum and call ResetChecksum to start a new run.
 */
using CommonCommunicationError;

using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Rcmp Message executor for OTAP.
    /// </summary>
    public class AstroOtapRcmpMessageExecutor : RcmpMessageExecutor
    {
        #region OTAP Checksum Data Members
        private const uint OtapChecksumIV = 0x00000000;
        private uint m_OtapChecksum = OtapChecksumIV;
        #endregion

        #region OTAP Checksum Properties
        public ushort Checksum
        {
            // Only the low 16 bits of the stored uint are returned.
            get { return (ushort)m_OtapChecksum; }
        }
        #endregion

        #region OTAP Checksum Methods
        public void ResetChecksum()
        {
            m_OtapChecksum = OtapChecksumIV;
        }
        #endregion

        /// <summary>
        /// The constructor replaces this value, so 180000 ms holds only until construction
        /// finishes.
        /// </summary>
        private readonly int OtapReceiveTimeout = 180000;

        private readonly byte[] rcvBuf = new byte[65535];

        /// <summary>
        /// Create new instance of AstroOtapRcmpMessageExecutor.
        /// </summary>
        /// <param name="commPipe">Communication Pipe.</param>
        /// <param name="inactivityTimeout">Receive timeout in seconds.</param>
        public AstroOtapRcmpMessageExecutor(ICommunicationPipe commPipe, int inactivityTimeout)
            : base(commPipe)
        {
            // Seconds become milliseconds; for example 30 gives 30000.
            this.OtapReceiveTimeout = inactivityTimeout * 1000;
        }

        protected override void Execute(int sendLength, IMessage rcmpMessage)
        {
            lock (this.sendBuffer.SyncRoot)
            {
                // The checksum is updated only after SendData returns, so a send that throws
                // leaves it unchanged.
                this.CommPipe.SendData(this.sendBuffer, 0, sendLength);

                (rcmpMessage as RcmpBaseMessage).CalculateMessageCRC16(ref m_OtapChecksum, sendBuffer, 0, sendLength);
            }

            int length;
            lock (this.rcvBuf.SyncRoot)
            {
                // The reply length returned here bounds how much of the shared buffer is decoded.
                length = this.CommPipe.ReceiveData(this.rcvBuf, 0, OtapReceiveTimeout);
                rcmpMessage.DecodeReplyMessage(this.rcvBuf, 0, length);
            }
            
            TraceLogger.Instance.WriteVerbose("Rx: {0}", rcmpMessage.ToString());
        }
    }
}
