/*
 * Builds the pipe for PCR zero-config USB and Wi-Fi connections. UniqueAddress is parsed as the
 * device IP and Location serves as the port. When TlsPsk is true, the result is an HTTPS pipe over
 * a raw TCP client pipe that uses TLS-PSK credentials. Otherwise it is an HttpCommPipe with a
 * one-hour timeout.
 */
using System;
using System.Linq;
using System.Net;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.PCR
{
    [Initializer(ConnectionType.ZeroConfigUSBRestricted | ConnectionType.ZeroConfigWiFi, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class PcrHttpCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // IPAddress.Parse throws FormatException if UniqueAddress is not a literal IP address,
            // and ConnectionInfo must be non-null.
            var ip = IPAddress.Parse(deviceInfo.ConnectionInfo.UniqueAddress);
            string targetUri = GenerateUrl(ip, deviceInfo.ConnectionInfo);

            // TlsPsk is nullable, so null and false both take this branch. Location is also parsed
            // as an int in the TLS branch, so it must be numeric there.
            if (deviceInfo.ConnectionInfo.TlsPsk != true)
            {
                //HTTP pipe (HTTPS without TLS-PSK if TlsPsk is not set).
                return new HttpCommPipe(targetUri, (int)TimeSpan.FromHours(1).TotalMilliseconds);
            }
            else
            {
                //HTTPS pipe with TLS-PSK secure context.
                var tcpClientCommPipe = new TcpClientCommPipe(ip, int.Parse(deviceInfo.ConnectionInfo.Location), true);

                var tlsAuthInfo = PrepareAuthInfo(deviceInfo);

                return new SecureHttpsCommPipe(tcpClientCommPipe, tlsAuthInfo, new Uri(targetUri));
            }

        }

        /// <summary>
        /// Copies the keys from the first ProtocolSequencePsk entry in the device's auth list. The
        /// null-conditional chain leaves PreSharedKeys null if ConnectionInfo, the list or a
        /// matching entry is absent.
        /// </summary>
        private static AuthenticationInfo PrepareAuthInfo(DeviceInfo deviceInfo)
        {
            var tlsAuthInfo = new AuthenticationInfo
            {
                AuthType = AuthenticationType.ProtocolSequencePsk,

                StreType = StreamType.TlsPskConfiguredCipher,

                PreSharedKeys = deviceInfo.ConnectionInfo?.AuthInfoList?.FirstOrDefault(auth => auth.AuthType == AuthenticationType.ProtocolSequencePsk)?.PreSharedKeys
            };
            return tlsAuthInfo;
        }

        private static string GenerateUrl(IPAddress ip, ConnectionInfo connectionInfo)
        {
            //This is default behavior, but we can remove TlsPsk value from the variable in XML metadata so we should check it for explicitly "False" value.
            if (connectionInfo.TlsPsk == false)
            {
                return $"http://{ip}:{connectionInfo.Location}";
            }
            else
            {
                return $"https://{ip}:{connectionInfo.Location}";
            }
        }
    }
}
