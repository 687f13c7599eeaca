using System;

using Autofac;

using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;


namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Creates Astro radios that are reached over Wi-Fi; only profiles whose product ID matches an
    /// entry in PIDList are handled here.
    /// </summary>
    public class AstroWiFiRadioFactory : LDTDeviceFactory
    {
        public AstroWiFiRadioFactory(CommonUtil.IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, communicationManager, communicationPipeFactory, sequenceManagerFactory)
        {
            PIDList = new string[]
            {
                "WiFi_APX"
            };
        }

        /// <summary>
        /// Forces the profile's radio type to IP before building the device, since a Wi-Fi radio is
        /// always addressed over the network. A radio whose profile marks its link TLS-PSK gets the
        /// TLS device, which is not prefetched through a session.
        /// </summary>
        protected override ITorlalioDevice CreateRadio(Pritatro.Common.Communication.DeviceDiscovery.LDTRadioProfile profile, ConnectionInfo connectionInfo)
        {
            profile.RadioType = RadioType.IP;
            var deviceInfo = new AstroDeviceInfo
            {
                Family = ProductFamily.Astro,
                ConnectionInfo = connectionInfo
            };
            if (profile.TlsPsk == true)
            {
                return new AstroWifiTlsDevice(deviceInfo, profile, this.SequenceManagerFactory, this.CommunicationManager, this.CommunicationPipeFactory);
            }
            return new AstroWiFiDevice(deviceInfo, profile, this.SequenceManagerFactory, this.CommunicationManager, this.CommunicationPipeFactory);
        }

        /// <summary>
        /// Name used by the base factory; kept as the fixed "ASTRO_" value.
        /// </summary>
        public override string PAC_Name
        {
            get { return "ASTRO_"; }
        }

    }
}
