/*
 * Sends a switchover command for a device session and waits for the device to confirm it.
 * SwitchOver checks its input, opens a switchover pipe from the injected factory, builds the
 * command into a buffer and hands it to DoSwitchOver, which makes up to PcrSwitchOverRetries
 * attempts through SendSwitchoverRequestAndWaitForAnswer. Each attempt sends the buffer, waits for
 * one reply and sorts it as either a completion message or an acknowledgement, turning a negative
 * outcome into an error pair. A failed attempt leads to another, the last failure becomes a
 * timeout, and an error pair from a received reply is thrown as a communication exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommochipConstants;

namespace Pritatro.Common.Communication.SwitchOverManager
{
    public class SwitchOverManager : ISwitchOverManager
    {
        /// <summary>
        /// Source of the pipe; each SwitchOver call creates and disposes its own pipe, so no
        /// connection state is kept on the instance between calls.
        /// </summary>
        private readonly ICommunicationPipeFactory _switchOverPipeFactory;

        public SwitchOverManager( ICommunicationPipeFactory switchOverPipeFactory )
        {
            _switchOverPipeFactory = switchOverPipeFactory;
        }

        public void SwitchOver( DeviceInfo deviceInfo, ushort sessionID, uint delayTime, SwitchOverOption option )
        {
            // A null device info, null connection info, or a null or empty address is rejected
            // before any pipe is created.
            if ( string.IsNullOrEmpty( deviceInfo?.ConnectionInfo?.UniqueAddress ) )
            {
                throw new GeneralException( GeneralErrorCode.ErrorInvalidParam );
            }

            // Session 0 is refused as unsupported rather than as an invalid parameter.
            if ( sessionID == 0 )
            {
                throw new GeneralException( GeneralErrorCode.ErrorNotSupport );
            }

            // The factory result is cast to ISwitchOverPipe, and the using block disposes the pipe
            // even when a later step throws.
            using ( ISwitchOverPipe commPipe = (ISwitchOverPipe) _switchOverPipeFactory.CreateCommunicationPipe(
                                                    deviceInfo, RadioOperation.CommochipRadioOperationSwitchOver ) )
            {
                commPipe.OpenPort( (int) RadioXcmpPriority.DefaultPriority );

                // The flag word ORs ConfirmationRequested with the caller's option bits, so the
                // device is asked to confirm whichever option is chosen.
                XcmpComponentSession switchOverCommand = new XcmpComponentSession( (ushort) ( (int) RcmpSessionFlags.ConfirmationRequested | (int) option ), sessionID, delayTime );
                byte[] requestBuffer = new byte[ 20 ];
                // Only the first requestBufferLength bytes of the 20-byte buffer are passed on and
                // sent.
                int requestBufferLength = switchOverCommand.BuildCommandMessage( requestBuffer );

                DoSwitchOver( commPipe, requestBuffer, requestBufferLength );
            }
        }

        private static void DoSwitchOver( ISwitchOverPipe commPipe, byte[] sendBuffer, int length )
        {
            KeyValuePair<int, string> result = new KeyValuePair<int, string>( (int) GeneralErrorCode.ErrorNone, GeneralErrorCode.ErrorNone.ToString() );

            // Retry switchover if no answer was received
            for ( int i = 0; i < SwitchOverConstants.PcrSwitchOverRetries; i++ )
            {
                // Send switch over request and wait for reply
                if ( SendSwitchoverRequestAndWaitForAnswer( commPipe, sendBuffer, length, out result ) )
                {
                    // A received reply ends the loop even when it reports an error; that error is
                    // raised below instead of being retried.
                    break;
                }
                else if ( i == SwitchOverConstants.PcrSwitchOverRetries - 1 )// Last retry still failed
                {
                    // With PcrSwitchOverRetries at 2, a failure on the second attempt ends here as
                    // a transaction timeout.
                    throw new CommonCommunicationException( CommonCommunicationErrorCode.ErrorTransactionTimeout );
                }
            }

            if ( result.Key != (int) GeneralErrorCode.ErrorNone )
            {
                throw new CommonCommunicationException( result.Key, result.Value );
            }
        }

        private static bool SendSwitchoverRequestAndWaitForAnswer( ISwitchOverPipe commPipe, byte[] sendBuffer, int length, out KeyValuePair<int, string> result )
        {
            // Starts as success; only a negative reply replaces it.
            result = new KeyValuePair<int, string>( (int) GeneralErrorCode.ErrorNone, GeneralErrorCode.ErrorNone.ToString() );
            try
            {
                // Send switch over request
                commPipe.SendData( sendBuffer, 0, length );

                XcmpComponentSession switchOverResponse = null;
                // Waits for one reply from any address, bounded by PcrSwitchOverAckTimeout.
                byte[] responesBuffer = commPipe.ReceiveDataFromAnyIp( SwitchOverConstants.PcrSwitchOverAckTimeout );

                // Extract message ID from buffer, Convert to according endian order.
                byte[] ActionBuffer = BitConverter.IsLittleEndian
                    ? responesBuffer.Take( 2 ).Reverse().ToArray() : responesBuffer.Take( 2 ).ToArray();
                // The first two bytes are read as a big-endian message ID, reversed first on
                // little-endian hosts: bytes 0x12 0x34 give 0x1234 on any host.
                ushort messageID = BitConverter.ToUInt16( ActionBuffer, 0 );

                if ( messageID == (ushort) RcmpMessageTypes.RcmpMsgSessionRspMsg )
                {
                    switchOverResponse = XcmpComponentSession.DecodeCommandMessage( responesBuffer, 0, responesBuffer.Length );
                    TraceLogger.Instance.WriteVerbose( "Receive switchover completed message id[{0}] action: [{1}]",
                        switchOverResponse.SessionID, switchOverResponse.Action );
                    // Success needs every bit of ComponentSwitchoverCompleted in the action word;
                    // any missing bit marks the switchover as uncompleted.
                    if ( ( switchOverResponse.Action & (ushort) RcmpCompleteActions.ComponentSwitchoverCompleted )
                            != (ushort) RcmpCompleteActions.ComponentSwitchoverCompleted )
                    {
                        result = new KeyValuePair<int, string>( (int) CommonCommunicationErrorCode.ErrorUncompletedSwitchOver,
                            CommonCommunicationErrorCode.ErrorUncompletedSwitchOver.ToString() );
                    }
                }
                else if ( messageID == (ushort) RcmpMessageTypes.RcmpMsgSessionRspAckMsg )
                {
                    switchOverResponse = new XcmpComponentSession( (ushort) 0, (ushort) 0 );
                    switchOverResponse.DecodeReplyMessage( responesBuffer, 0, responesBuffer.Length );
                    TraceLogger.Instance.WriteVerbose( "Receive switchover reply id[{0}] result[{1}] action[{2}]", switchOverResponse.ReplySessionId,
                        switchOverResponse.ReplyResult, switchOverResponse.CompletedActions );
                    // Any reply result other than success means the device turned the switchover
                    // down.
                    if ( switchOverResponse.ReplyResult != RcmpReplyResult.ReplyMessageSuccess )
                    {
                        result = new KeyValuePair<int, string>( (int) CommonCommunicationErrorCode.ErrorSwitchOverReject,
                            CommonCommunicationErrorCode.ErrorSwitchOverReject.ToString() );
                    }
                }

                // A reply with any other message ID leaves the response null, so the attempt
                // counts as failed.
                if ( switchOverResponse != null )
                {
                    return true;
                }
            }
            catch ( Pritatro.Common.CustomException.CommonException e )
            {
                // Only CommonException is caught, logged and turned into a failed attempt; other
                // exceptions leave the method.
                TraceLogger.Instance.WriteVerbose( "Receive switchover ack Error: [{0}]", e.ToString() );
            }
            return false;
        }
    }
}
