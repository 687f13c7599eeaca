using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TLS;
using Pritatro.Common.Communication.Security;
using CommonCommunicationException = CommonCommunicationError.CommonCommunicationException;
using CommonCommunicationErrorCode = CommonCommunicationError.CommonCommunicationErrorCode;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Comm pipe that wraps Upgrade protocol around TLS
    /// </summary>
    public class SecureUpgradeCommPipe : CommPipeChains
    {
        #region Private Variables

        /// <summary>
        /// Frames each message with a 2-byte big-endian length ahead of the payload, sent over TLS.
        /// </summary>
        private readonly TcpClientCommPipe tcpClientCommPipe;

        private ITransportLayerSecurity securityLayer;

        /// <summary>
        /// 3 * 4096 = 12288 bytes, the maximum per TLS read.
        /// </summary>
        private static readonly int SEC_COMM_PIPE_READ_BUFFER_SIZE = 3 * 4096; //12KB

        private readonly byte[] ReadBuffer = new byte[SEC_COMM_PIPE_READ_BUFFER_SIZE];

        /// <summary>
        /// 3 * 4096 = 12288 bytes, the maximum per TLS write.
        /// </summary>
        private static readonly int SEC_COMM_PIPE_SEND_BLOCK_SIZE = 3 * 4096; //12KB

        private readonly byte[] WriteBuffer = new byte[SEC_COMM_PIPE_SEND_BLOCK_SIZE];

        private AuthenticationInfo authenticationInfo;

        private readonly AuthenticationMaterials authMaterials;

        /// <summary>
        /// Possible values of this variable are as follow according to NewUP.VsmFirmware.Spec2.docx.
        ///
        /// TLSV1_0 = 2,     Reserved
        /// TLSV1_2 = 3,     Reserved for Next Release of Common Services
        /// </summary>
        private readonly int tlsvID;

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor with the transport pipe, the authentication info and the TLS version ID.
        /// </summary>
        /// <param name="transport"> Communication pipe</param>
        public SecureUpgradeCommPipe(ICommunicationPipe transport, AuthenticationInfo authInfoList, int tlsvID)
            : base(transport)
        {
            authenticationInfo = authInfoList;
            tcpClientCommPipe = transport as TcpClientCommPipe;
            // The transport must be a TcpClientCommPipe. For any other type the cast yields null
            // and this line throws NullReferenceException.
            tcpClientCommPipe.needExtractHeader = false;
            this.tlsvID = tlsvID;
            // Built once from the auth info, so a null authInfoList throws here. The material
            // always sits first in the list OpenPort hands to Initialize.
            authMaterials = new AuthenticationMaterials(SecurityEndpointMode.eClient, authenticationInfo.AuthType, authenticationInfo.StreType, authenticationInfo.Certificate_File, authenticationInfo.Public_Key, authenticationInfo.PreSharedKey_Material);
        }

        ///<summary>
        /// Opens the port specified in the constructor.
        /// </summary>
        /// <param name="timeout"> Timeout in milliseconds. </param>
        /// <returns> None. </returns> 
        /// <exception cref="Pritatro.Common.Communication.CommonCommunicationException"> </exception>
        /// <seealso cref="Pritatro.Common.Communication.CommonCommunicationException" /> 
        public override void OpenPort(int timeout)
        {
            // There is no catch in this method, so a later failure propagates without ClosePort
            // running.
            base.OpenPort(timeout); //opens next chain

            List<AuthenticationMaterials> authMaterials = new List<AuthenticationMaterials>() { this.authMaterials };

            securityLayer = TransportLayerSecurityFactory.Create(_lowerTransport);

            // tlsvID 2 selects TLS 1.0, and any other value selects TLS 1.2.
            securityLayer.SetProtocolVersion(tlsvID == 2 ? TlsProtocolVersion.eTlsv1 : TlsProtocolVersion.eTlsv1_2, false);

            PreparePskAuthenticationMaterials(ref authMaterials);

            securityLayer.Initialize(authMaterials);

            // PSK cipher if any material, including the constructor's, has the PSK type. Otherwise
            // RSA.
            int negotiatedCipher =
                authMaterials.Any(authm => (AuthenticationType)authm.CERTTYPE == AuthenticationType.ePresharedKey)
                    ? (int) SecurityCipherMode.TLS_PSK_WITH_AES128_CBC_SHA
                    : (int) SecurityCipherMode.TLS_RSA_WITH_AES128_CBC_SHA;

            securityLayer.Connect(negotiatedCipher, null);
        }

        private void PreparePskAuthenticationMaterials(ref List<AuthenticationMaterials> authMaterialList)
        {
            // Extra PSK entries are added only when tlsvID is 2, and only pairs that pass
            // IsPskValid.
            if (tlsvID == 2 && authenticationInfo.PreSharedKeys != null && authenticationInfo.PreSharedKeys.Any())
            {
                foreach (KeyValuePair<string, string> pskKeyAndValue in
                    authenticationInfo.PreSharedKeys.Where(kvp => AuthenticationMaterials.IsPskValid(kvp.Key, kvp.Value)))
                {
                    AuthenticationMaterials pskAuthMaterials =
                        new AuthenticationMaterials(SecurityEndpointMode.eClient, pskKeyAndValue.Key, pskKeyAndValue.Value);
                    authMaterialList.Add(pskAuthMaterials);
                }
            }
        }

        /// <summary>
        /// Writes in chunks of at most 12288 bytes. 30000 bytes go out as 12288, 12288 and 5424. Up
        /// to 12288 bytes are sent straight from buffer in one write.
        /// </summary>
        private void SendDataToBaseStream(byte[] buffer, int start, int length)
        {
            var sendBlock = buffer;
            if (length > SEC_COMM_PIPE_SEND_BLOCK_SIZE)
            {
                sendBlock = new byte[SEC_COMM_PIPE_SEND_BLOCK_SIZE];
            }

            var actuallyTotalWritten = 0;
            while (length - actuallyTotalWritten > 0)
            {
                int bytesToWrite = (length - actuallyTotalWritten > SEC_COMM_PIPE_SEND_BLOCK_SIZE)
                    ? SEC_COMM_PIPE_SEND_BLOCK_SIZE
                    : length - actuallyTotalWritten;

                //Copy to tlsBuffer when not equal
                if (length > SEC_COMM_PIPE_SEND_BLOCK_SIZE)
                {
                    Array.Copy(buffer, start + actuallyTotalWritten, sendBlock, 0, bytesToWrite);
                }

                // A short write aborts with NotAllDataSent. Earlier chunks have already been sent.
                if (securityLayer.SendData(sendBlock, bytesToWrite) != bytesToWrite)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.NotAllDataSent);
                }

                actuallyTotalWritten += bytesToWrite;
            }
        }

        /// <summary>
        /// Sends the specified data to the communication pipe.
        /// </summary>
        /// <param name="buffer"> The data to send. </param>
        /// <param name="start"> The start position of data buffer. </param>
        /// <param name="length"> The length of data send each time.  </param>
        /// <exception cref="Pritatro.Common.Communication.CommonCommunicationException"> </exception>
        /// <seealso cref="Pritatro.Common.Communication.CommonCommunicationException" />
        public override void SendData(byte[] buffer, int start, int length)
        {
            // Serializes senders, because WriteBuffer is shared and the prefix and payload must go
            // out together.
            lock (WriteBuffer.SyncRoot)
            {
                // A payload over 12286 bytes does not fit after the 2-byte prefix, so a new array
                // is used.
                var sendBuffer = (length + 2 > WriteBuffer.Length) ? new byte[length + 2] : WriteBuffer;
                // The prefix holds the low 16 bits, big-endian. 300 bytes gives 0x01, 0x2C.
                sendBuffer[0] = (byte)((length >> 8) & 0xFF);
                sendBuffer[1] = (byte)(length & 0x00FF);
                System.Buffer.BlockCopy(buffer, start, sendBuffer, 2, length);
                //Implemented Thread Safe Sending
                SendDataToBaseStream(sendBuffer, 0, length + 2);
            }
        }

        /// <summary>
        /// Loops until length bytes arrive, reading at most 12288 per call. A read of zero or less
        /// returns 0 and drops any bytes already copied.
        /// </summary>
        private int ReceiveDataFromBaseStream(byte[] buffer, int start, int length)
        {
            int receiveBlockSize;
            var totalReadLen = 0;
            try
            {
                do
                {
                    receiveBlockSize = length - totalReadLen;
                    if (receiveBlockSize > SEC_COMM_PIPE_READ_BUFFER_SIZE)
                    {
                        receiveBlockSize = SEC_COMM_PIPE_READ_BUFFER_SIZE;
                    }

                    // Pushed to the TCP pipe before every read so a per-call timeout from
                    // ReceiveData takes effect.
                    tcpClientCommPipe.ReceiveTimeout = ReceiveTimeout;
                    var readLen = securityLayer.ReceiveData(ReadBuffer, receiveBlockSize);

                    if (readLen > 0)
                    {
                        Array.Copy(ReadBuffer, 0, buffer, start + totalReadLen, readLen);

                        totalReadLen += readLen;

                    }
                    else
                    {
                        return 0;
                    }

                } while (totalReadLen < length);
            }
            catch (System.IO.IOException ex)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ReceivingFailed, ex);
            }
            catch (System.ArgumentOutOfRangeException ex)
            {
                // An out-of-range offset or length is reported as BadArgument.
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.GeneralExceptionCode_BadArgument, ex);
            }

            return totalReadLen;
        }

        /// <summary>
        /// Reads data form the communication pipe.
        /// </summary>
        /// <param name="timeout"> Timeout in milliseconds. 
        ///                 Timeout when sent 0 mean "Immediate" no data then return null.  </param>
        /// <returns>The data read. </returns>
        /// <exception cref="Pritatro.Common.Communication.CommonCommunicationException"> </exception>
        /// <seealso cref="Pritatro.Common.Communication.CommonCommunicationException" />
        public override byte[] ReceiveData(int timeout)
        {
            // A timeout above 0 replaces ReceiveTimeout for this call and is restored afterwards.
            // Zero or a negative value keeps the current setting.
            var orgTimeout = 0;
            if (timeout > 0)
            {
                orgTimeout = ReceiveTimeout;
                ReceiveTimeout = timeout;
            }
            const int headBufferLength = 2;  //Upgrade message header is 2 bytes
            uint expectDataLength = 0;
            byte[] headBuffer;
            byte[] msgBuffer = null;

            //Read two bytes from IP Stream Lib to know the length of packet
            headBuffer = new byte[headBufferLength];
            // If the header read fails the length stays 0 and the method returns null.
            if (ReceiveDataFromBaseStream(headBuffer, 0, headBuffer.Length) > 0)
            {
                // Big-endian: bytes 0x01, 0x2C give 300.
                expectDataLength = (uint)headBuffer[0] << 8;
                expectDataLength += (uint)headBuffer[1];
            }

            //messages buffer
            if (expectDataLength > 0)
            {
                msgBuffer = new byte[expectDataLength];
                // A short payload also returns null, so null covers no data, a zero length and a
                // truncated message alike.
                if (ReceiveDataFromBaseStream(msgBuffer, 0, (int)expectDataLength) < (int)expectDataLength)
                {
                    msgBuffer = null;
                }
            }

            if (orgTimeout > 0)
            {
                ReceiveTimeout = orgTimeout;
            }

            return msgBuffer;

        }

        /// <summary>
        /// Executes a "send" then a "receive" against the communication pipe.
        /// </summary>
        /// <param name="buffer"> The data to send. </param>
        /// <param name="start"> The start position of data buffer. </param>
        /// <param name="length"> The length of data send each time. </param>
        /// <param name="timeout"> Timeout in milliseconds. </param>
        /// <returns>The data read. </returns>
        /// <exception cref="Pritatro.Common.Communication.CommonCommunicationException"> </exception>
        /// <seealso cref="Pritatro.Common.Communication.CommonCommunicationException" />
        public override byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            this.SendData(buffer, start, length);

            // The timeout applies only to the receive. The send uses whatever the lower pipe has.
            return ReceiveData(timeout);
        }

        /// <summary>
        /// Closes the port.
        /// </summary>
        /// <returns> None. </returns>
        public override void ClosePort()
        {
            if (securityLayer != null)
            {
                try
                {
                    // TLS is torn down before the lower transport is closed, and each step's
                    // errors are logged and not thrown.
                    securityLayer.Uninitialize();
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("Closed with exception: {0} ", ex.ToString());
                }
                finally
                {
                    securityLayer = null; // force "uninitialize" of TLS
                }
            }

            try
            {
                base.ClosePort();
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Closed with exception: {0} ", ex.ToString());
            }
        }

        #endregion
    }
}
