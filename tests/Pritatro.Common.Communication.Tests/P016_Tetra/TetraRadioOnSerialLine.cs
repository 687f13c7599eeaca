using System;
using System.Linq;
using Autofac;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using RadioStandIn;

namespace Pritatro.Common.Communication.Tests.P016_Tetra
{
    /// <summary>
    /// A Tetra radio on a serial line as an application reaches it: the start with the library's
    /// Tetra pipe and sequence-manager creators (the plug-ins the Tetra module registers; the
    /// module file itself waits for the PCR and PBB parts), the RS232 device factory building the
    /// device for the stand-in's serial port, and the device added to the communication manager.
    /// </summary>
    internal sealed class TetraRadioOnSerialLine : IDisposable
    {
        private readonly StructureMap.IContainer start;

        private class TetraPlugIns : Module
        {
            protected override void Load(ContainerBuilder builder)
            {
                Type[] library = typeof(CommunicationStart).Assembly.GetTypes();
                builder.RegisterTypes(library.Where(t => t.Name == "RS232CommPipeCreators").ToArray()).As<ICommunicationPipeCreator>().SingleInstance();
                builder.RegisterTypes(library.Where(t => t.Name.StartsWith("Tetra") && t.Name.EndsWith("SeqMgrCreator")).ToArray())
                    .As<ISequenceManagerCreator>().SingleInstance();
            }
        }

        public TetraRadioOnSerialLine(params string[] settings)
        {
            Radio = new TetraSerialService(StandInSettings.Parse(settings));
            start = CommunicationStart.Build(new TetraPlugIns());
            Manager = start.GetInstance<ICommunicationManager>();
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
                throw new InvalidOperationException("the RS232 factory built no device for " + Radio.PortName);
            }
            Manager.AddDevice(Device);
        }

        public TetraSerialService Radio { get; private set; }

        public ICommunicationManager Manager { get; private set; }

        public ITorlalioDevice Device { get; private set; }

        public void Dispose()
        {
            start.Dispose();
            Radio.Dispose();
        }
    }
}
