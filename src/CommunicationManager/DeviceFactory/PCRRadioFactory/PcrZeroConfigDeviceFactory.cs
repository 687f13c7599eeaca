/*
 * Zero-config factory for PCR radios. It marks the discovered profile as PCR and builds a
 * PCRDeviceInfo carrying the supplied connection info. For USB-restricted or Wi-Fi modes it then
 * creates a PcrZeroConfigDevice.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager.Device;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager.DeviceFactory.PCRRadioFactory
{
    public class PcrZeroConfigDeviceFactory : ZeroConfigDeviceFactory
    {
        public PcrZeroConfigDeviceFactory(
            IObserver observer,
            ICommunicationManager communicationManager,
            ICommunicationPipeFactory communicationPipeFactory,
            ISequenceManagerFactory sequenceManagerFactory)
            : base(observer, communicationManager, communicationPipeFactory, sequenceManagerFactory)
        {
        }
        protected override ITorlalioDevice CreateRadio(LDTRadioProfile profile, ConnectionInfo connectionInfo)
        {
            // Changes the caller's profile object, so it is marked PCR even when its connect mode
            // is rejected below.
            profile.RadioType = RadioType.PCR;

            var deviceInfo = new PCRDeviceInfo
            {
                Family = ProductFamily.PCR,
                ConnectionInfo = connectionInfo
            };

            switch (profile.ConnectMode)
            {
                case LDTConnectMode.USBRestricted:
                case LDTConnectMode.WiFi:
                    return new PcrZeroConfigDevice(deviceInfo, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
                default:
                    // The two accepted modes match those handled by
                    // ZeroConfigDeviceFactory.GetConnectionType, so a device created here can also
                    // rebuild its connection info.
                    throw new ArgumentOutOfRangeException("ConnectMode", string.Format("Not supported connection method: {0}", profile.ConnectMode));
            }
        }

        public override string PAC_Name
        {
            get
            {
                return "PCR_";
            }
        }
    }
}
