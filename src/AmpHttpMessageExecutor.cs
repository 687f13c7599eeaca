using Pritatro.Common.Communication.AmpRequest;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// The class for executing HTTP messages.
    /// </summary>
    public class AmpHttpMessageExecutor : MessageExecutorBase
    {
        public string Port { get; }

        public string Ip { get; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="pipe">The Communication pipe object.</param>
        /// <param name="port">Port as string</param>
        /// <param name="ip">Ip as string</param>
        public AmpHttpMessageExecutor(ICommunicationPipe pipe, string port, string ip)
        {
            Port = port;
            Ip = ip;
            CommPipe = pipe;
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="sendBuffer">the byte buffer to be sent to the radio.</param>
        /// <param name="length">the number of bytes to be sent.</param>
        protected override void validateSendBuffer(byte[] sendBuffer, int length)
        {
            //do nothing
        }

        /// <summary>
        /// Sends a classic AMP message and receives its response.
        /// </summary>
        /// <param name="msg">The message to be sent</param>
        public override void SendAndReceiveMessage(IMessage msg)
        {
            // The message must be an HttpAmpMessageBase; any other type makes httpMessage null,
            // and the next line throws. A relative request URI is turned into an absolute https
            // URI before the command bytes are built.
            HttpAmpMessageBase httpMessage = msg as HttpAmpMessageBase;
            httpMessage.RequestMessage.RequestUri = ConstructUri(httpMessage.RequestMessage.RequestUri);
            preSendMessage(httpMessage);

            lock (sendBuffer.SyncRoot)
            {
                int sendLength = httpMessage.BuildCommandMessage(sendBuffer);
                validateSendBuffer(sendBuffer, sendLength);
                Execute(sendLength, httpMessage);
            }
        }

        /// <summary>
        /// append data sent to the CommunicationPipe
        /// </summary>
        /// <param name="sendLength">the data length of sendBuffer to be sent</param>
        /// <param name="msg">the message block</param>
        protected override void Execute(int sendLength, IMessage msg)
        {
            //make sure the pipe can only be used by one thread at any time
            lock (sendBuffer.SyncRoot)
            {
                if (!(msg is HttpAmpMessageBase message))
                {
                    throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.GeneralInternalError,
                        "Failed to cast IMessage");
                }
                if (!(CommPipe is IHttpPipe pipe))
                {
                    throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.GeneralInternalError,
                        "Failed to cast ICommunicationPipe");
                }

                // Only requests without a body have their text logged. Requests with content pass
                // the body to the pipe separately.
                if (!message.HasContent)
                {
                    string s = Encoding.UTF8.GetString(sendBuffer, 0, sendLength).Replace("\r\n", " ").Trim();

                    TraceLogger.Instance.WriteVerbose($"Sent HTTP message, Len: {sendLength}. Data: {s}.");
                    receiveBuffer = pipe.RequestData(sendBuffer, 0, sendLength, message.ReadTimeout);
                }
                else
                {
                    receiveBuffer = pipe.RequestData(sendBuffer, message.RequestMessage.Content,
                        0, sendLength, message.ReadTimeout);
                }

                if (receiveBuffer == null)
                {
                    throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.AmpHttpBadRequest);
                }

                string rcv = Encoding.UTF8.GetString(receiveBuffer, 0, receiveBuffer.Length);

                // Zip replies are cut to at most 150 characters for the log.
                if (rcv.Contains(@"application/zip"))
                {
                    rcv = rcv.Substring(0, Math.Min(150, rcv.Length)) + "... (data truncated).";
                }
                // Doubled braces keep the text literal if the logger treats its input as a format
                // string. Line breaks and tabs are flattened so the entry stays on one line.
                rcv = rcv.Replace("{", "{{");
                rcv = rcv.Replace("}", "}}");
                rcv = rcv.Replace("\r\n", " ");
                rcv = rcv.Replace("\r", " ");
                rcv = rcv.Replace("\n", " ");
                rcv = rcv.Replace("\t", " ");

                TraceLogger.Instance.WriteVerbose($"Received HTTP message, Len: {receiveBuffer.Length}. Data: {rcv}.");

                // A reply with no chunked header, or one already holding the last chunk, is treated
                // as complete and decoded as it is.
                bool isLastChunk = !CheckIsTransferEncodingChunked(receiveBuffer) || CheckForLastChunk(receiveBuffer);
                if (isLastChunk)
                {
                    message.DecodeReplyMessage(receiveBuffer, 0, receiveBuffer.Length);
                    return;
                }

                List<byte> receivedBytes = new List<byte>(receiveBuffer);
                while (!isLastChunk)
                {
                    byte[] receivedData = pipe.ReceiveData();
                    // A null read ends the loop with NoResponse instead of waiting forever. Each
                    // chunk that arrives is appended, even the final one, and the last chunk is
                    // looked for in all bytes so far, as its leading CRLF may have come before.
                    if (receivedData != null)
                    {
                        receivedBytes.AddRange(receivedData);
                        isLastChunk = CheckForLastChunk(receivedBytes.ToArray());

                        TraceLogger.Instance.WriteVerbose($"Received HTTP message cont, Len: {receivedData.Length}. " +
                            $"Data: {UtilityMethods.ToHexString(receivedData, 0, receivedData.Length, true)}");
                    }
                    else
                    {
                        TraceLogger.Instance.WriteError($"Receive HTTP message failed!");
                        throw new Common.CustomException.CommonException(Common.CustomException.CommonErrorCode.NoResponse);
                    }
                }
                message.DecodeReplyMessage(receivedBytes.ToArray(), 0, receivedBytes.Count);
            }
        }

        /// <summary>
        /// Check if the HTTP message is in chunked mode.
        /// </summary>
        /// <param name="message">The message to be checked.</param>
        /// <returns>If the HTTP transfer encoding is in chunked mode.</returns>
        private static bool CheckIsTransferEncodingChunked(byte[] message)
        {
            var stringMessage = Encoding.UTF8.GetString(message);
            return stringMessage.Contains("Transfer-Encoding: chunked");
        }

        /// <summary>
        /// Construct URI from endpoint and end of URI.
        /// </summary>
        /// <param name="uri">URI that should be the end of the new URI.</param>
        /// <returns>URI with prefix "https://".</returns>
        private Uri ConstructUri(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                return new UriBuilder("https", Ip, Int32.Parse(Port), uri.OriginalString).Uri;
            }

            return uri;
        }

        /// <summary>
        /// Check for the bytes representing the last chunk in the message.
        /// </summary>
        /// <param name="message">The message to be checked.</param>
        /// <returns>If the last chunk's bytes exists in the message or not.</returns>
        private static bool CheckForLastChunk(byte[] message)
        {
            int offset = Math.Max(0, message.Length - 7);
            if (offset + HttpTlsPskConstants.TailChunk.Length > message.Length)
            {
                return false;
            }
            var lastChunk =
                    new ArraySegment<byte>(message, offset
                                                , HttpTlsPskConstants.TailChunk.Length)
                    .ToArray();
            return lastChunk.SequenceEqual(HttpTlsPskConstants.TailChunk);
        }
    }
}
