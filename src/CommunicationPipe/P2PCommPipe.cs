using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using CommonCommunicationError;
using Pritatro.Common.Communication.TLS;
using Pritatro.Common.Communication.Security;
using Pritatro.Common.Communication.CommonUtil;
using GeneralError;
using System.Reflection;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    using CommError = Pritatro.Common.Communication.CommonUtil.HandleErrors;
    /// <summary>
    /// Communication pipe that copes to Point to Point devices such as the APX900.
    /// This implementation stacks on the TLS (Transport Layer Security) solution that handles the Security in the connection.
    /// It acknowledges proxy communication between devices, and has the capacity to define the header of the data frames being
    /// sent. Along with TLS the Store and Forward (SAF) solution is implemented so it encapsulates both. 
    /// </summary>
    public class P2PCommPipe : CommPipeChains
    {
        #region Models for Space allocation and pre-initialization

        /// <summary>
        ///  size of the read buffer, 4096
        /// </summary>
        private const int P2P_COMM_PIPE_READ_BUFFER_SIZE = 4096;
        /// <summary>
        /// block size used when sending, 1200
        /// </summary>
        private const int P2P_COMM_PIPE_SEND_BLOCK_SIZE = 1200;
        /// <summary>
        /// new huge block size for huge transfer
        /// </summary>
        private const int P2P_COMM_PIPE_SEND_BLOCK_SIZE_HUGE = 65535;

        //we have a write buffer. in its startup, allocated as small size, 
        private byte[] WriteBuffer = new byte[P2P_COMM_PIPE_SEND_BLOCK_SIZE];
        /// <summary>
        /// Shared by every receive; each chunk is read here, at most 4096 bytes, before being
        /// copied out.
        /// </summary>
        private readonly byte[] ReadBuffer = new byte[P2P_COMM_PIPE_READ_BUFFER_SIZE];

        #endregion

        #region TLS member definition

        ITransportLayerSecurity securityLayer = null;
        readonly TcpListenerCommPipe tcpListenerCommPipe = null;
        public  List<AuthenticationInfo> AuthenticationInfo { get; }
        #endregion

        #region SAF member definition

        readonly bool IsInRPMode = false;
        public System.Net.IPAddress RemoteIPAddress => m_RemoteIPAddress;
        #endregion

        #region Device Info based

        public readonly DeviceInfo DeviceInfo;

        #endregion

        #region Properties, easy util

        System.Net.IPAddress m_RemoteIPAddress { get; set; }
        public bool Validated { get; set; }
        public int TargetPeerID { get; }
        public int LocalPortNum { get; }

        private bool isInHugeMode;

        /// <summary>
        /// This is set during the accept() startup process
        /// </summary>
        public PCRRPConstants.ProxyResponse returnFromProxy { get; private set; }

        /// <summary>
        /// to enlarge the write buffer size and block size.
        /// </summary>
        public bool IsInHugeMode
        {
            private get
            {
                return isInHugeMode;
            }
            // Replaces WriteBuffer with 65535 bytes in huge mode and 1200 otherwise, dropping the
            // old contents. Framed SendData needs length + 2 to fit this buffer, and
            // SendDataToBaseStream still cuts sends into 1200-byte blocks.
            set
            {
                this.isInHugeMode = value;
                //of course, if we are in huge mode,we need to write more bytes into the device
                if (this.isInHugeMode)
                    WriteBuffer = new byte[P2P_COMM_PIPE_SEND_BLOCK_SIZE_HUGE];
                else
                    WriteBuffer = new byte[P2P_COMM_PIPE_SEND_BLOCK_SIZE];
            }
        }
        #endregion


        #region Constructor
        public P2PCommPipe(ICommunicationPipe transport, List<AuthenticationInfo> authInfo, System.Net.IPAddress RemoteIPAddress, int TargetPeerID, int receiveTimeout, bool isInRPMode = false, DeviceInfo deviceInfo = null, PCRRPConstants.ProxyResponse proxyResponse = PCRRPConstants.ProxyResponse.RSP_OK)
            :base(transport)
        {
            this.m_RemoteIPAddress = RemoteIPAddress;
            this.TargetPeerID = TargetPeerID;
            this.IsInRPMode = isInRPMode;
            this.AuthenticationInfo = authInfo;

            // transport must be a TcpListenerCommPipe; the as-cast gives null for any other type
            // and the next line throws NullReferenceException.
            tcpListenerCommPipe = transport as TcpListenerCommPipe;
            // This class reads the length headers itself, so the listener is told not to extract
            // one.
            tcpListenerCommPipe.needExtractHeader = false;
            tcpListenerCommPipe.ReceiveTimeout = receiveTimeout;
            this.ReceiveTimeout = receiveTimeout;
            this.LocalPortNum = tcpListenerCommPipe.LocalPortNumber;
            this.DeviceInfo = deviceInfo;
            // In RP mode OpenPort sends no proxy request, so this value (RSP_OK by default) alone
            // decides whether accept proceeds.
            this.returnFromProxy = proxyResponse;
        }

        #endregion

        #region CommPipe Core interface fill overwrite

        /// <summary>
        /// Used to open the communication port with a client. It will wait until the timeout expires or a client is accepted.
        /// @see Accept(int)
        /// </summary>
        public override void OpenPort(int timeout)
        {
            // The listener is started before the device is asked, through the proxy request, to
            // connect to this port.
            tcpListenerCommPipe.Listen();

            try
            {
                // Register API will skip the proxy connection setup.
                if (this.IsInRPMode == false)
                {
                    // The timeout parameter is not used; the accept wait comes from
                    // PCRRPConstants.
                    this.returnFromProxy = (PCRRPConstants.ProxyResponse)LEDeviceManager.Instance.SendProxyConnectRequest((uint)TargetPeerID, System.Net.IPAddress.Any.ToString(), (uint)tcpListenerCommPipe.LocalPortNumber, PCRRPConstants.PROXY_TCP);
                }
            }
            catch (Exception)
            {
                // Any failure of the proxy request closes the lower transport before rethrowing.
                base.ClosePort();
                throw;
            }

            //Start the connection
            OpenPort();

            //Here it is. Security Transport Layer Activities.
            securityLayer = TransportLayerSecurityFactory.Create(base._lowerTransport);
            // NOTE: setting the protocol version is an initialize step as new TCP connections are made. These protocol settings takes effect
            // during this new TCP connection. 
            securityLayer.SetProtocolVersion(TlsProtocolVersion.TlsVersion1_0, TlsProtocolVersion.TlsVersion1_2, false, true);


            List<AuthenticationMaterials> authMaterialList = new List<AuthenticationMaterials>();
            PrepareAuthenticationMaterials(ref authMaterialList);

            // we want to use the TLS service and use the PSK for this device
            int operationMode = authMaterialList.Any(authm => (AuthenticationType)authm.CERTTYPE == AuthenticationType.Psk) ? 16 : 4;
            // Materials are built after the proxy request because PrepareAuthenticationMaterials
            // reads returnFromProxy. operationMode is 16 when any material is PSK, otherwise 4.
            securityLayer.Initialize(authMaterialList);

            try
            {
                securityLayer.Accept(operationMode, null);
            }
            catch (Exception exp)
            {
                // Only this exact message changes DeviceInfo.Family. Once it is no longer PCR, a
                // later OpenPort picks the non-PCR certificate and password. Every failure is
                // rethrown wrapped as ConnectTransportSecurityLayerFailed.
                if (exp.Message != null && exp.Message.Equals("handshake_failure(40)"))
                {
                    DeviceInfo.Family = ProductFamily.PA;
                }
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ConnectTransportSecurityLayerFailed, exp);
            }
        }

        /// <summary>
        /// Used to fill the Authentication objects with certificates
        /// </summary>
        /// <param name="authMaterialList"></param>
        private void PrepareAuthenticationMaterials(ref List<AuthenticationMaterials> authMaterialList)
        {
            // Certificate entries are overwritten in place, so the caller's AuthenticationInfo
            // objects keep the chosen file and password.
            foreach (var authInfo in AuthenticationInfo)
            {
                if (authInfo.AuthType == AuthenticationType.Certificate)
                {
                    string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    // Choose this for PCR.
                    if (DeviceInfo.Family == ProductFamily.PCR)
                    {
                        // Both branches look under Metadata/PCR beside the executing assembly;
                        // they differ only in which constants are read.
                        authInfo.Certificate_File = Path.Combine(path, "Metadata", "PCR", PCRRPConstants.RetrieveASCIIString(PCRRPConstants.SSLCERTFTX));
                        authInfo.PreSharedKey_Material = PCRRPConstants.RetrieveASCIIString(PCRRPConstants.SSLPSWDFTX);
                    }
                    else
                    {
                        authInfo.Certificate_File = Path.Combine(path, "Metadata", "PCR", PCRRPConstants.RetrieveASCIIString(PCRRPConstants.SSLCERT));
                        authInfo.PreSharedKey_Material = PCRRPConstants.RetrieveASCIIString(PCRRPConstants.SSLPSWD);
                    }

                    AuthenticationMaterials authMat = new AuthenticationMaterials(
                                        SecurityEndpointMode.endpoint_server,
                                        authInfo.AuthType,
                                        authInfo.Certificate_File,
                                        authInfo.PreSharedKey_Material
                                        );
                    authMaterialList.Add(authMat);
                }
                else if (authInfo.AuthType == AuthenticationType.Psk &&
                    returnFromProxy == PCRRPConstants.ProxyResponse.RSP_MOTStartTLS &&
                    authInfo.PreSharedKeys != null && authInfo.PreSharedKeys.Any())
                {
                    // PSK entries count only when the proxy answered RSP_MOTStartTLS. Pairs
                    // failing IsPskValid are skipped silently, so the list can end up empty.
                    foreach (var kvp in authInfo.PreSharedKeys.Where(kvp => AuthenticationMaterials.IsPskValid(kvp.Key, kvp.Value)))
                    {
                        AuthenticationMaterials authMat = new AuthenticationMaterials(
                            SecurityEndpointMode.endpoint_server,
                            kvp.Key,
                            kvp.Value
                            );
                        authMaterialList.Add(authMat);
                    }
                }
            }
        }

        /// <summary>
        /// Depending on the implicit returnFromProxy value, decide what to do, 
        /// or, throw a very specific exception about the PCR connection failure.
        /// </summary>
        private void OpenPort()
        {
            try
            {
                // we are here because we have finished setting up the proxy connection.
                if (returnFromProxy == PCRRPConstants.ProxyResponse.RSP_OK
                    || returnFromProxy == PCRRPConstants.ProxyResponse.RSP_MOTStartTLS)
                {
                    // wait for the device to connect; RP mode uses its own accept timeout
                    uint timeout = PCRRPConstants.ACCEPT_TIMEOUT;
                    if (this.IsInRPMode)
                    {
                        timeout = PCRRPConstants.ACCEPT_RP_TIMEOUT;
                    }
                    tcpListenerCommPipe.Accept((int)timeout);
                    // Set only after a device has connected.
                    IsOpen = true;
                }
                // we still face a problem with opening another proxy connection
                else
                {
                    CommonException ex = null;
                    switch (returnFromProxy)
                    {
                        case PCRRPConstants.ProxyResponse.RSP_Busy:
                            ex = new CommonCommunicationException(CommonCommunicationErrorCode.NetworkFaultyBusyMessage);
                            break;
                        case PCRRPConstants.ProxyResponse.RSP_Failed:
                            ex = new CommonCommunicationException(CommonCommunicationErrorCode.NetworkFaultyFailMessage);
                            break;
                        case PCRRPConstants.ProxyResponse.RSP_Refused:
                            ex = new CommonCommunicationException(CommonCommunicationErrorCode.NetworkFaultyRefusedMessage);
                            break;
                        case PCRRPConstants.ProxyResponse.RSP_STARTTLS:
                            ex = new CommonCommunicationException(CommonCommunicationErrorCode.NetworkFaultyStartTLSMessage);
                            break;
                    }
                    // A response not listed leaves ex null. Throwing null raises
                    // NullReferenceException, which the second catch wraps as
                    // ConnectTransportSecurityLayerFailed.
                    throw ex;
                }
            }
            catch (CommonException)
            {
                // Must come before the general catch so the specific proxy error codes reach the
                // caller unwrapped.
                base.ClosePort();
                throw;
            }
            catch (Exception ex)
            {
                base.ClosePort();
                throw new CommonCommunicationException(CommonCommunicationErrorCode.ConnectTransportSecurityLayerFailed, ex);
            }
        }

        private void SendDataToBaseStream(byte[] buffer, int start, int length)
        {
            byte[] CopyBuffer = buffer;
            // securityLayer.SendData takes a buffer and count from index 0. A nonzero start, or
            // more than one block, therefore needs a scratch block.
            bool needsCopy = length > P2P_COMM_PIPE_SEND_BLOCK_SIZE || start != 0;
            if (needsCopy)
                CopyBuffer = new byte[P2P_COMM_PIPE_SEND_BLOCK_SIZE];

            int index = 0;
            while ((length - index) > 0)
            {
                // Example: 3000 bytes go out as blocks of 1200, 1200 and 600.
                int blockSize = ((length - index) > P2P_COMM_PIPE_SEND_BLOCK_SIZE) ? P2P_COMM_PIPE_SEND_BLOCK_SIZE : length - index;
                if (needsCopy)
                    System.Array.Copy(buffer, start + index, CopyBuffer, 0, blockSize);
                // A short send fails the whole call; blocks already sent stay sent.
                if (securityLayer.SendData(CopyBuffer, blockSize) != blockSize)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationFailed);
                }
                index += blockSize;
            }
        }

        private int ReceiveDataFromBaseStream(byte[] buffer, int start, int length)
        {
            int receivedDataLength = 0;
            int readLength = length;
            
            try
            {
                do
                {
                    int needToReadLength = readLength - receivedDataLength;
                    if (needToReadLength > P2P_COMM_PIPE_READ_BUFFER_SIZE)
                        needToReadLength = P2P_COMM_PIPE_READ_BUFFER_SIZE;

                    // Read is called multiple times till the required data is received                    
                    tcpListenerCommPipe.ReceiveTimeout = ReceiveTimeout;

                    // ReceiveTimeout is reapplied on every pass so a value changed by the
                    // ReceiveData overloads takes effect.
                    int readCount = securityLayer.ReceiveData(ReadBuffer, needToReadLength);
                    if (readCount > 0)
                    {                        
                        // The data read till now is appended to the original buffer. The index is maintained to append the subsequently read data                        
                        System.Array.Copy(ReadBuffer, 0, buffer, start + receivedDataLength, readCount);
                        receivedDataLength += readCount;
                    }
                    else
                    {
                        // Returns 0 even if earlier chunks were already copied into buffer;
                        // callers treat 0 as nothing received.
                        return 0;
                    }
                } while (receivedDataLength < readLength);
            }
            catch (IOException ioe)
            {
                // IOException is reported as a receive timeout; ArgumentOutOfRangeException is
                // reported as EOF.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationReceiveTimeout, ioe);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new GeneralException(GeneralErrorCode.CommonGeneralEOFException, aore);
            }
            return receivedDataLength;
        }
        
        /// <summary>
        /// Used to send data throw the communications link.
        /// 
        /// Security: sending behavior. In validated RP mode, just forward the sending to lower level pipe. otherwise, add the two length bytes.
        /// </summary>
        /// <param name="buffer">Buffer with the data to be send.</param>
        /// <param name="start">Indicates the start position of the data to be send to the device, in most cases it will be 0.</param>
        /// <param name="length">Length of the data to send.</param>
        public override void SendData(byte[] buffer, int start, int length)
        {
            // Validated RP mode sends the payload without the two-byte length header.
            CommError.ValidateArrayStartLength(buffer, start, length);

            // in RP mode, data is only handled once all P2P infrastructure + SAF needs are handled. Otherwise, just add
            // data frame header and send.
            if (this.IsInRPMode && this.Validated)
            {
                SendDataToBaseStream(buffer, start, length);
            }
            else
            {
                // the first 2 bytes of WriteBuffer hold the number of bytes to be written, followed by the data.
                // lock each time we copy the data because we are reusing the WriteBuffer
                lock (WriteBuffer.SyncRoot)
                {
                    // Example: length 300 gives 0x01, 0x2C, then the 300 payload bytes, so 302
                    // bytes are sent.
                    WriteBuffer[0] = (byte)(length >> 8);   // length header, high byte
                    WriteBuffer[1] = (byte)(length & 0xFF); // length header, low byte
                    System.Buffer.BlockCopy(buffer, start, WriteBuffer, 2, length);

                    SendDataToBaseStream(WriteBuffer, 0, length + 2);
                }
            }
            return;
        }
        /// <summary>
        /// @see SAF design docs. 
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public override byte[] ReceiveData(int timeout)
        {
            int prevTimeout = 0;
            // A timeout of 0 or less keeps the current ReceiveTimeout. A positive one applies to
            // this call only and is restored at the end.
            if (timeout > 0)
            {
                prevTimeout = this.ReceiveTimeout;
                this.ReceiveTimeout = timeout;
            }

            int extractHeaderSize = 2;
            uint dataLength = 0;
            byte[] receivedData = null;
            byte[] dataHeader = null;
            if (IsInRPMode && Validated)
            {
                // in SAF systems, we need a to indicate the message type and then read the length
                extractHeaderSize = 5;
            }
                
            // read message header
            dataHeader = new byte[extractHeaderSize];
            // A zero result leaves dataLength at 0, so null is returned.
            if (ReceiveDataFromBaseStream(dataHeader, 0, dataHeader.Length) > 0)
            {
                if (IsInRPMode && Validated)
                {
                    // in the RP mode, we use 4 bytes to denote the length
                    dataLength = XnlPacket.ReadDwordFromBytes(dataHeader, 1);
                }
                else
                {
                    // in normal mode, we just use the first two bytes to denote the length
                    dataLength = XnlPacket.ReadWordFromBytes(dataHeader, 0);
                }
            }

            // read message data
            if (dataLength > 0) //this condition: does the length convey any message?
            {
                if (IsInRPMode && Validated)
                {
                    // the length plus the header must fit into a single array
                    if (dataLength > (uint)(int.MaxValue - extractHeaderSize))
                    {
                        // The largest accepted dataLength is int.MaxValue - 5; anything larger
                        // could not be cast to int or allocated with the header.
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.CommunicationFailed);
                    }
                    // The RP result keeps the 5-byte header in front of the payload; for example,
                    // dataLength 10 gives a 15-byte array. Normal mode returns the payload only.
                    receivedData = new byte[dataLength + extractHeaderSize];
                    System.Array.Copy(dataHeader, receivedData, dataHeader.Length);
                    ReceiveDataFromBaseStream(receivedData, extractHeaderSize, (int)dataLength);
                }
                else
                {
                    receivedData = new byte[dataLength];
                    ReceiveDataFromBaseStream(receivedData, 0, (int)dataLength);
                }
            }

            if (prevTimeout > 0)
            {
                this.ReceiveTimeout = prevTimeout;
            }

            // null when no header arrived or the length is zero.
            return receivedData;
        }

        public override int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
           
            int prevTimeout = 0;
            if (timeout > 0)
            {
                prevTimeout = this.ReceiveTimeout;
                this.ReceiveTimeout = timeout;
            }

            // support no timeout on this operation
            if (timeout == -1)
            {
                // -1 means no limit: the timeout is raised to Int32.MaxValue for this call.
                prevTimeout = this.ReceiveTimeout;
                this.ReceiveTimeout = Int32.MaxValue;
            }

                    int readLength = 0;
                    // An expectedlength of 0 or less reads nothing and returns 0.
                    if (expectedlength > 0)
                    {
                        readLength = ReceiveDataFromBaseStream(buffer, start, expectedlength);
                    }

                    if (prevTimeout > 0)
                    {
                        this.ReceiveTimeout = prevTimeout;
                    }

            return readLength;
        }

        public override int AvailableReadBytesCount
        {
            get
            {
                return tcpListenerCommPipe.AvailableReadBytesCount;
            }
        }

        /// <summary>
        /// Used to request data to the device: it sends the request and waits for the response.
        /// </summary>
        /// <param name="buffer">Buffer with infromation to sent to the device.</param>
        /// <param name="start">Indicate the positionthe information starts inside the buffer.</param>
        /// <param name="length">Length of the information to send.</param>
        /// <param name="timeout">Timeout to wait for the response.</param>
        /// <returns></returns>
        public override byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            this.SendData(buffer, start, length);
            // Returns null when the reply header is missing or announces zero length.
            return this.ReceiveData(timeout);
        }

        public override void ClosePort()
        {
            // Closing a closed pipe is a no-op.
            if (!IsOpen)
                return;

            if (securityLayer != null)
            {
                // TLS is torn down before the lower transport is closed.
                securityLayer.Uninitialize();
                base.ClosePort();
                IsOpen = false;
            }
            else
            {
                // Thrown when the pipe is marked open but no security layer was created.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.AlreadyDisconnectedException);
            }
        } 
        #endregion
    }
}
