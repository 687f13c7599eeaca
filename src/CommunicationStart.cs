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
        /// The start with every module of the library (the virtual-device, Astro, Tetra, PBB and PCR
        /// plug-ins) and the application's own registrations: the MNIS configuration and service
        /// factory (IInternalMnisConfiguration, IMnisServiceFactory) that the PCR MNIS pipe creators
        /// take. An attached profile goes to the first detector that takes it, and the USB detectors
        /// take every one but a UDP unit's, so the virtual-device detector, which takes only its
        /// own, comes first.
        /// </summary>
        public static StructureMap.IContainer Build(IModule application)
        {
            return BuildWith(new VirtualCommunicationModule(), new AstroCommunicationModule(), new TetraCommunicationModule(),
                new PBBCommunicationModule(), new PcrCommunicationModule(), application);
        }

        /// <summary>
        /// The start with only the plug-ins the given modules register. Disposing the container returned
        /// disposes the plug-ins' container too.
        /// </summary>
        public static StructureMap.IContainer BuildWith(params IModule[] modules)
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
