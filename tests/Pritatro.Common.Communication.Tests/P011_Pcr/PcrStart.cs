using System;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory.PCRRadioFactory;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Tests.P006_Manager;
using RadioStandIn;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// The radio stand-in as a PCR radio (HTTP on a free port, XCMP over TCP on the radio port for wired radios) and the start as the
    /// application builds it, with the application's MNIS configuration the PCR pipe creators take. A radio is
    /// attached by the profile discovery would report for it.
    /// </summary>
    internal sealed class PcrStart : IDisposable
    {
        private readonly StructureMap.IContainer start;

        public PcrStart(WorkMode workMode, params string[] settings)
        {
            Radio = new StandInRadio(StandInSettings.Parse(new[] { "httpPort=0", "family=PCR" }.Concat(settings).ToArray()));
            Radio.Start();
            start = CommunicationStart.Build(new ApplicationModule());
            Manager = start.GetInstance<ICommunicationManager>();
            Manager.Start(ProductFamily.PCR, workMode);
        }

        /// <summary>
        /// The start with the stand-in taking XCMP on the radio port, where wired radios are reached.
        /// </summary>
        public static PcrStart Wired(WorkMode workMode, params string[] settings)
        {
            return new PcrStart(workMode, new[] { "xcmpPort=" + Constants.RadioTCPPort }.Concat(settings).ToArray());
        }

        public StandInRadio Radio { get; private set; }

        public ICommunicationManager Manager { get; private set; }

        /// <summary>
        /// The pipe the start builds for a PCR radio on the given connection (the library's own
        /// pipes may only be built by the library).
        /// </summary>
        public ICommunicationPipe Pipe(ConnectionType connectionType, string location = null, bool? tlsPsk = null)
        {
            var device = new DeviceInfo
            {
                Family = ProductFamily.PCR,
                ConnectionInfo = new ConnectionInfo { ConnectionType = connectionType, UniqueAddress = "127.0.0.1", Location = location, TlsPsk = tlsPsk }
            };
            return start.GetInstance<ICommunicationPipeFactory>().CreateCommunicationPipe(device, RadioOperation.Read);
        }

        /// <summary>
        /// The wired radio as the USB network detector reports it.
        /// </summary>
        public ITorlalioDevice AttachWired()
        {
            var profile = new RNDISRadioProfile
            {
                PID = PCRRadioFactory.PCR_RNDIS_PID,
                IPAddress = "127.0.0.1",
                PortName = Constants.RadioTCPPort.ToString(),
                DeviceInstanceID = "USB_PCR_1"
            };
            Manager.AttachDevice(profile);
            return Manager.GetDevice(profile.RadioIdString);
        }

        /// <summary>
        /// The unit on its USB link as zero-config discovery reports it, reached over plain HTTP.
        /// </summary>
        public ITorlalioDevice AttachZeroConfig()
        {
            var profile = new LDTRadioProfile
            {
                PID = "USB_RC",
                IMEI = "356938035643809",
                IPAddress = "127.0.0.1",
                PortName = Radio.Settings.Get("httpPort", null),
                DeviceInstanceID = "USB_RC_1",
                RadioSerialNumber = "867TSA0001",
                ConnectMode = LDTConnectMode.USBRestricted,
                TlsPsk = false
            };
            Manager.AttachDevice(profile);
            return Manager.GetDevice("356938035643809");
        }

        public void Dispose()
        {
            Manager.Stop();
            start.Dispose();
            Radio.Dispose();
        }
    }
}
