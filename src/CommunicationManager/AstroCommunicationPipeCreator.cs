/*
 * Builds the communication pipe for a device, one creator class per kind of link. Each creator's
 * Initializer attribute lists the connection types, product families, storage modes and radio
 * operations it is declared for. The Astro OTAP and Wi-Fi creators open a TCP pipe to the device's
 * IP address on a default port, which the connection's Location string can override. The PMR USB
 * creator wraps the device instance, the provisioning creator opens an HTTPS pipe, and the host
 * creator returns a test pipe. Creators keep no fields, so one instance can serve every device.
 */
using System;

using System.Net.NetworkInformation;
using System.Net;
using System.Globalization;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.OTAP, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class AstroOtapCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            IPAddress ipAddress = Utilities.GetIPAddress(deviceInfo);
            int port = Constants.AstroRadioOtapPort;

            // Location overrides the port only when it parses as a base-10 Int32. "5017" gives
            // port 5017, while "abc" (FormatException) or a value beyond Int32 range
            // (OverflowException) is swallowed by the empty catch and the OTAP default stays.
            if (deviceInfo.ConnectionInfo != null && !string.IsNullOrEmpty(deviceInfo.ConnectionInfo.Location))
            {
                try
                {
                    port = Convert.ToInt32(deviceInfo.ConnectionInfo.Location, CultureInfo.InvariantCulture);
                }
                catch { } //if string cannot be converted to an integer, just use the defined OTAP port.
            }

            return new TcpClientCommPipe(ipAddress, port);
        }
    }

    [Initializer(ConnectionType.WIFI | ConnectionType.RNDIS_ETHERNET, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class AstroWifiCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            IPAddress ipAddress = Utilities.GetIPAddress(deviceInfo);
            // Same override rule as the OTAP creator, falling back to the Wi-Fi default port
            // instead.
            int port = Constants.AstroRadioWifiPort;
            
            if (deviceInfo.ConnectionInfo != null && !string.IsNullOrEmpty(deviceInfo.ConnectionInfo.Location))
            {
                try
                {
                    port = Convert.ToInt32(deviceInfo.ConnectionInfo.Location, CultureInfo.InvariantCulture);
                }
                catch { } //if string cannot be converted to an integer, just use the defined WiFi port.
            }

            return new TcpClientCommPipe(ipAddress, port);
        }
    }

    [Initializer(ConnectionType.CEREBRUSUSB, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class FlashzapCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // ConnectionInfo must be non-null here: unlike the TCP creators there is no null check
            // before reading DeviceInstance, so a missing one throws NullReferenceException.
            return new FudallyUSBCommPipe(deviceInfo.ConnectionInfo.DeviceInstance);
        }
    }

    [Initializer(ConnectionType.Ip, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.StageOperation)]
    class PcrProvisioningCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // UniqueAddress must be a literal IP address, since IPAddress.Parse throws on a host
            // name or null rather than falling back to a default.
            IPAddress ipAddress = IPAddress.Parse(deviceInfo.ConnectionInfo.UniqueAddress);
            return new HttpCommPipe(GenerateUrl(ipAddress), 0x36ee80); // Timeout 1 hour
        }

        private string GenerateUrl(IPAddress ip)
        {
            return string.Format("https://{0}:{1}", ip, 35000);
        }
    }

    [Initializer(ConnectionType.Host, ProductFamily.PMR | ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TestCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            IPAddress ipAddress = Utilities.GetIPAddress(deviceInfo);
            // The Host connection is declared for PMR and both Astro families, and resolves the
            // address the same way as the Astro creators.
            return newTestCommPipe(ipAddress, Constants.RadioTCPPort, true);
        }

        private TestCommPipe newTestCommPipe(IPAddress ipAddress, int portNumber, bool noDelay)
        {
            return new TestCommPipe();
        }
    }
}
