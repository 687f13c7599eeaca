/*
 * Layers a TLS session over another communication pipe. OpenPort first opens the lower transport
 * through the CommPipeChains base. It then creates a security layer on _lowerTransport,
 * initializes it with materials converted from the authentication list, and connects with a fixed
 * cipher mode. Send and receive go through that layer, and ClosePort tears both levels down. When
 * securityLayer is null, sending and receiving throw NotOpen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TLS;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    public class SecureCommPipe : CommPipeChains
    {
        private ITransportLayerSecurity securityLayer;
        private readonly List<AuthenticationInfo> authenticationInfoList;
        private const int RX_BUF_LEN = 5 * 1024;
        /// <summary>
        /// ReceiveData reuses this buffer on each call and returns a trimmed copy, so callers never
        /// hold the shared array.
        /// </summary>
        private readonly byte[] rx_buffer = new byte[RX_BUF_LEN];
        private const string Default_Key_Id = "KEY1";
        private const string Default_Key_Value = "DEFAULT_KEY_VALUE_PLACEHOLDER";
        private const string Application_Key_Value = "APPLICATION_KEY_VALUE_PLACEHOLDER";

        public SecureCommPipe(ICommunicationPipe transport, List<AuthenticationInfo> authInfoList)
            : base(transport)
        {
            // A null list is replaced by an empty one, so ConvertAuthInfo never iterates a null
            // list.
            if (authInfoList != null)
            {
                this.authenticationInfoList = authInfoList;
            }
            else
            {
                this.authenticationInfoList = new List<AuthenticationInfo>();
            }
        }

        public override void OpenPort(int timeout)
        {
            try
            {
                base.OpenPort(timeout);

                securityLayer = TransportLayerSecurityFactory.Create(_lowerTransport);
                securityLayer.Initialize(ConvertAuthInfo(this.authenticationInfoList));
                securityLayer.Connect((int)SecurityCipherMode.TLS_RSA_WITH_EAP_AES128_CBC_SHA, new OtapSecurityExceptionHandler());
            }
            catch (Exception)
            {
                ClosePort();
                throw;
            }
        }

        public override void SendData(byte[] buffer, int start, int length)
        {
            byte[] sendBuffer = null;
            // When start is 0, the caller's array is passed directly with the given length.
            // Otherwise only the slice [start, start+length) is copied out, because the layer's
            // SendData takes no offset.
            if (start > 0)
            {
                sendBuffer = new byte[length];
                Array.Copy(buffer, start, sendBuffer, 0, length);
            }
            else
            {
                sendBuffer = buffer;
            }

            if (securityLayer != null)
            {
                int bytesSentCount = securityLayer.SendData(sendBuffer, length);
                if (bytesSentCount != length)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotAllDataSent);
                }
            }
            else
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            }
        }

        public override byte[] ReceiveData()
        {
            if (securityLayer != null)
            {
                int bytesRead = securityLayer.ReceiveData(rx_buffer, RX_BUF_LEN);
                // Zero, negative or over-buffer counts are all treated as failure. A count of 300,
                // for example, returns a new 300-byte array.
                if (bytesRead <= 0 || bytesRead > RX_BUF_LEN)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.TlsReceivingFailed);
                }

                return rx_buffer.Take(bytesRead).ToArray();
            }

            throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
        }

        public override byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            // Calls this class's TLS send and receive rather than the base chain's.
            this.SendData(buffer, start, length);
            return this.ReceiveData();
        }

        public override void ClosePort()
        {
            // Each teardown step is wrapped separately, so a TLS error does not stop the lower
            // port from closing; errors are logged, not thrown.
            try
            {
                securityLayer?.Uninitialize();
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Closed with exception: {0} ", ex.ToString());
            }

            try
            {
                base.ClosePort();
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Closed with exception: {0} ", ex.ToString());
            }
            finally
            {
                // Cleared even when a close step fails, so later sends and receives report
                // NotOpen.
                securityLayer = null; // force "uninitialize" of TLS
            }
        }

        private static List<AuthenticationMaterials> ConvertAuthInfo(List<AuthenticationInfo> authInfoList)
        {
            List<AuthenticationMaterials> securityMaterials = new List<AuthenticationMaterials>();
            AuthenticationMaterials materials;

            // Yields one material per list entry, in order; an empty list yields an empty list.
            // Pre-shared-key entries get their own ID and Application_Key_Value prefixed to their
            // key material, while null or other entries get the default ID and value. For example,
            // [PSK, null, certificate] gives three materials: one built from the PSK entry, then
            // two defaults.
            foreach (AuthenticationInfo info in authInfoList)
            {
                if (info != null && info.AuthType == AuthenticationType.ePresharedKey)
                {
                    materials = new AuthenticationMaterials(SecurityEndpointMode.eClient, info.PreSharedKey_ID, Application_Key_Value + info.PreSharedKey_Material);
                }
                else
                {
                    materials = new AuthenticationMaterials(SecurityEndpointMode.eClient, Default_Key_Id, Default_Key_Value);
                }

                securityMaterials.Add(materials);
            }

            return securityMaterials;
        }
    }
}
