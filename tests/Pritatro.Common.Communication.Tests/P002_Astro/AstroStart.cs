using System;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory.AmpRadioFactory;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Tests.P006_Manager;
using Pritatro.Common.Parameters;
using RadioStandIn;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    /// <summary>
    /// The radio stand-in as a wired Astro radio (XCMP over TCP on the radio port) and the start as
    /// the application builds it, the radio attached by the profile the USB network detector
    /// reports for it.
    /// </summary>
    internal sealed class AstroStart : IDisposable
    {
        private readonly StructureMap.IContainer start;

        public AstroStart(params string[] settings)
            : this(ProductFamily.ASTRO, settings)
        {
        }

        /// <summary>
        /// The stand-in as a radio of the family (an Astro radio, or an AMP radio's baseband
        /// processor), attached by its USB product ID.
        /// </summary>
        public AstroStart(ProductFamily family, params string[] settings)
        {
            Radio = new StandInRadio(StandInSettings.Parse(settings.Concat(new[] { "xcmpPort=" + Constants.RadioTCPPort }).ToArray()));
            Radio.Start();
            start = CommunicationStart.Build(new ApplicationModule());
            Manager = start.GetInstance<ICommunicationManager>();
            Manager.Start(family, WorkMode.PermanentMode);
            var profile = new RNDISRadioProfile
            {
                PID = family == ProductFamily.Amp ? AmpBpRadioFactory.BpPID : AstroRadioFactory.AstroUsbPID,
                IPAddress = "127.0.0.1",
                PortName = Constants.RadioTCPPort.ToString(),
                DeviceInstanceID = "USB_ASTRO_1"
            };
            Manager.AttachDevice(profile);
            Device = (TorlalioDevice)Manager.GetDevice(profile.RadioIdString);
        }

        public StandInRadio Radio { get; private set; }

        /// <summary>
        /// Attaches the AMP radio's application processor by its USB product ID, on the port of the
        /// stand-in's HTTP side, and hands its device.
        /// </summary>
        public TorlalioDevice AttachAp()
        {
            var profile = new RNDISRadioProfile
            {
                PID = AmpApRadioFactory.ApPIDs[0],
                IPAddress = "127.0.0.1",
                PortName = Radio.Amp.Port.ToString(),
                DeviceInstanceID = "USB_AMP_AP_1"
            };
            Manager.AttachDevice(profile);
            return (TorlalioDevice)Manager.GetDevice(profile.RadioIdString);
        }

        public ICommunicationManager Manager { get; private set; }

        public TorlalioDevice Device { get; private set; }

        /// <summary>
        /// Opens a session on the device for a radio keeping its data in the given storage and
        /// hands the session's sequence manager.
        /// </summary>
        public T Open<T>(RadioStorage storage, RadioOperation operation) where T : class
        {
            Device.DeviceInfo.RadioStorage = storage;
            Device.OpenSession(operation, new SessionParameter(0, false));
            return (T)Device.SequenceManager;
        }

        public void Dispose()
        {
            Manager.Stop();
            start.Dispose();
            Radio.Dispose();
        }
    }
}
