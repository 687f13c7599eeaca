using System;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Tests.P006_Manager;
using RadioStandIn;

namespace Pritatro.Common.Communication.Tests.P016_Tetra
{
    /// <summary>
    /// A Tetra radio on a serial line as an application reaches it: the start, the RS232 device
    /// factory building the device for the stand-in's serial port, and the device added to the
    /// communication manager.
    /// </summary>
    internal sealed class TetraRadioOnSerialLine : IDisposable
    {
        private readonly StructureMap.IContainer start;

        public TetraRadioOnSerialLine(params string[] settings)
            : this(true, settings)
        {
        }

        /// <summary>
        /// The radio and the start; the device is built only when asked for.
        /// </summary>
        public TetraRadioOnSerialLine(bool buildDevice, params string[] settings)
        {
            Radio = new TetraSerialService(StandInSettings.Parse(settings));
            start = CommunicationStart.Build(new ApplicationModule());
            Manager = start.GetInstance<ICommunicationManager>();
            if (!buildDevice)
            {
                return;
            }
            var factory = new RS232ConnectionDeviceFactory(Manager, start.GetInstance<ICommunicationPipeFactory>(), start.GetInstance<ISequenceManagerFactory>());
            var info = new TetraDeviceInfo
            {
                RadioID = Radio.PortName,
                Family = ProductFamily.TETRA,
                ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.RS232, Location = Radio.PortName }
            };
            Device = factory.CreateRadio(info);
            if (Device == null)
            {
                Dispose();
                throw new InvalidOperationException("the RS232 factory built no device for " + Radio.PortName);
            }
            Manager.AddDevice(Device);
        }

        public TetraSerialService Radio { get; private set; }

        /// <summary>
        /// A session's sequence manager for a radio of the given family on the stand-in's port, as
        /// the start's factories pick the pipe and the manager; its session is open.
        /// </summary>
        public ITetraSeqMgrSpecialOperation OpenSequenceManager(ProductFamily family)
        {
            var info = new TetraDeviceInfo
            {
                Family = family,
                ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.RS232, Location = Radio.PortName }
            };
            ICommunicationPipe pipe = start.GetInstance<ICommunicationPipeFactory>().CreateCommunicationPipe(info, RadioOperation.Read);
            ISequenceManager manager = start.GetInstance<ISequenceManagerFactory>().CreateSequenceManager(info, RadioOperation.Read, pipe, null);
            var special = (ITetraSeqMgrSpecialOperation)manager;
            special.Profile = new DeviceDiscovery.TetraRadioProfile { Path = Radio.PortName, PhysicalLocation = Radio.PortName, TetraRadioType = TetraRadioType.PortableStation };
            manager.OpenSession(0, RadioOperation.Read);
            return special;
        }

        public ICommunicationManager Manager { get; private set; }

        public ITorlalioDevice Device { get; private set; }

        public void Dispose()
        {
            start.Dispose();
            Radio.Dispose();
        }
    }
}
