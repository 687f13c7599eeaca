/*
 * Extends the RCMP executor for PCR devices with a configurable read timeout, USB pipe delay
 * switching, and forwarding of network-layer broadcast messages to the
 * BroadcastDataMessageReceived event. preSendMessage sets each message's timeout from CommTimeout,
 * and SetMessageTimeout turns that value from a lower bound into a forced value.
 */
using System;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using GeneralError;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.SequenceManager
{
    public class PcrRcmpMessageExecutor : RcmpMessageExecutor
    {
        public event Action<object, EventArgs> BroadcastDataMessageReceived;
        
        private bool SpecialTimeout;
        protected int CommTimeout;

        public PcrRcmpMessageExecutor(ICommunicationPipe commPipe, int commTimeout) : base(commPipe)
        {
            CommTimeout = commTimeout;
            SpecialTimeout = false;
        }

        protected override void preSendMessage(IMessage msg)
        {
            if (msg == null)
            {
                throw new GeneralException(GeneralErrorCode.NULL_REF);
            }

            // After SetMessageTimeout the timeout is forced, even downward: with CommTimeout 500,
            // a message asking for 2000 gets 500. Otherwise it is only raised, so 2000 stays 2000
            // and 100 becomes 500.
            if (SpecialTimeout)
            {
                msg.ReadTimeout = CommTimeout;
            }
            else if (msg.ReadTimeout < CommTimeout)
            {
                msg.ReadTimeout = CommTimeout;
            }
        }

        /// <summary>
        /// Rejects only zero or negative lengths; no upper bound against the buffer size is checked
        /// here.
        /// </summary>
        protected override void validateSendBuffer(byte [] sendBuffer, int length)
        {
            if (length <= 0)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.INVALID_PACKET_SIZE);
            }
        }

        internal void SetMessageTimeout(int newTimeout)
        {
            CommTimeout = newTimeout;
            SpecialTimeout = true;
        }

        /// <summary>
        /// This method and ConfigurePipeForNormalCommunication do nothing unless the current pipe
        /// is a FudallyUSBCommPipe.
        /// </summary>
        internal void ConfigurePipeForDelayedBootload()
        {
            FudallyUSBCommPipe usbPipe = this.CommPipe as FudallyUSBCommPipe;
            
            if (usbPipe != null)
            {
                TraceLogger.Instance.WriteInfo("{0}\t Message Executor: setting pipe to delay mode...", DateTime.Now);

                usbPipe.SetUsbBulkTransferDelayForMatrixRepBootloading();
            }
        }

        internal void ConfigurePipeForNormalCommunication()
        {
            FudallyUSBCommPipe usbPipe = this.CommPipe as FudallyUSBCommPipe;

            if (usbPipe != null)
            {
                TraceLogger.Instance.WriteInfo("{0}\t Message Executor: setting pipe to normal mode...", DateTime.Now);

                usbPipe.ResetUsbBulkTransferDelay();
            }
        }

        /// <summary>
        /// Registers for broadcast messages received on the network layer pipe.
        /// </summary>
        internal void ListenOnBroadcastMessage()
        {
            (CommPipe as NLCommPipe).RegisterBroadcastMessageListener(ProcessBroadcastMessage);
        }

        /// <summary>
        /// Forwards a received broadcast message to the subscribers of BroadcastDataMessageReceived.
        /// </summary>
        private void ProcessBroadcastMessage(object sender, EventArgs e)
        {
            // The null check skips forwarding when no handler has subscribed.
            if (BroadcastDataMessageReceived != null)
            {
                BroadcastDataMessageReceived(sender, e);
            }
        }
    }
}
