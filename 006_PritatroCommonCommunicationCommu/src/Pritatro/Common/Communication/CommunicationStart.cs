using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.Service;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// The start of the library. CommunicationServiceRegistry registers the core singletons (the
    /// communication manager, its detector and device factory, the pipe and sequence-manager
    /// factories); the Autofac modules register the plug-ins (detectors, device factories, pipe and
    /// sequence-manager creators). The plug-ins are built by Autofac with the core singletons
    /// taken from StructureMap, and the core classes get every plug-in of a kind from Autofac, so
    /// resolving ICommunicationManager from the container returned gives the one manager that
    /// holds them all.
    /// </summary>
    public static class CommunicationStart
    {
        /// <summary>
        /// The start with the modules of the parts in the build: the PBB units and the virtual
        /// (simulator) devices. Each part's issue adds its module here as the part comes into the
        /// build.
        /// </summary>
        public static StructureMap.IContainer Build()
        {
            return Build(new PBBCommunicationModule(), new VirtualCommunicationModule());
        }

        /// <summary>
        /// The start with the plug-ins the given modules register. Disposing the container returned
        /// disposes the plug-ins' container too.
        /// </summary>
        public static StructureMap.IContainer Build(params IModule[] modules)
        {
            StructureMap.Container core = null;

            var builder = new ContainerBuilder();
            foreach (IModule module in modules)
            {
                builder.RegisterModule(module);
            }
            builder.Register(c => core.GetInstance<ICommunicationManager>()).As<ICommunicationManager>().ExternallyOwned();
            builder.Register(c => core.GetInstance<IObserver>()).As<IObserver>().ExternallyOwned();
            builder.Register(c => core.GetInstance<ISequenceManagerFactory>()).As<ISequenceManagerFactory>().ExternallyOwned();
            builder.Register(c => core.GetInstance<ICommunicationPipeFactory>()).As<ICommunicationPipeFactory>().ExternallyOwned();
            IContainer plugIns = builder.Build();

            core = new StructureMap.Container(registry =>
            {
                registry.AddRegistry<CommunicationServiceRegistry>();
                registry.For<IEnumerable<ICommunicationPipeCreator>>().Use(() => plugIns.Resolve<IEnumerable<ICommunicationPipeCreator>>());
                registry.For<IEnumerable<ISequenceManagerCreator>>().Use(() => plugIns.Resolve<IEnumerable<ISequenceManagerCreator>>());
                registry.For<IEnumerable<IDeviceFactory>>().Use(() => plugIns.Resolve<IEnumerable<IDeviceFactory>>());
                registry.For<IEnumerable<IDeviceDetector>>().Use(() => plugIns.Resolve<IEnumerable<IDeviceDetector>>());
                registry.For<IContainer>().Use(plugIns);
            });
            return core;
        }
    }
}
