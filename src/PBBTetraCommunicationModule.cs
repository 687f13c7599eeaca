/*
 * Autofac modules that register the Tetra and PBB communication components, plus an aggregate for
 * PCR. Each leaf module registers one kind of component as a single instance under a shared
 * interface: sequence manager creators, pipe creators, device factories or detectors. Each
 * aggregate module pulls in its four leaf modules. Because many types share one interface,
 * resolving an IEnumerable of it yields all of them, while resolving one instance returns the last
 * one registered.
 */
using Autofac;
using Pritatro.Common.Communication.CommunicationManager;
namespace Pritatro.Common.Communication
{
    public class TetraSequenceManagerModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // These eleven creators all share ISequenceManagerCreator. The TetraUART legacy prog
            // creator, registered last, wins when a single instance is resolved.
            builder.RegisterType<TetraATBMPCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraATFrodoSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraGemstoneProgCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraLegacyAppCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraLegacyProgCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraMassStorageCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraUARTATBMPCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraUARTATFrodoSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraUARTGemstoneProgCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraUARTLegacyAppCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<TetraUARTLegacyProgCpsSeqMgrCreator>().As<ISequenceManagerCreator>().SingleInstance();
        }
    }
    public class TetraCommunicationPipeModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // RS232 and virtual pipe creators both register under ICommunicationPipeCreator.
            builder.RegisterType<RS232CommPipeCreators>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<VirutalCommPipeCreators>().As<ICommunicationPipeCreator>().SingleInstance();
        }
    }
    public class TetraDeviceFactoryModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Six Tetra device factories share IDeviceFactory, and every one becomes a single
            // instance.
            builder.RegisterType<LegacyRadioFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<NGCHPairedRadiosFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<FrodoRadioFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<GemstoneDataBoxFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<GemstoneBMPRadioFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<MassStorageRadioFactory>().As<IDeviceFactory>().SingleInstance();
        }
    }
    public class TetraDeviceDetectorModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Only the VCOM detector is registered for Tetra, and Autofac creates it.
            builder.RegisterType<DeviceDiscovery.VCOMDetector>().As<DeviceDiscovery.IDeviceDetector>().SingleInstance();
        }
    }

    public class TetraCommunicationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each leaf module registers a different service, so this order does not change which
            // component is the default for any service.
            builder.RegisterModule<TetraCommunicationPipeModule>();
            builder.RegisterModule<TetraSequenceManagerModule>();
            builder.RegisterModule<TetraDeviceFactoryModule>();
            builder.RegisterModule<TetraDeviceDetectorModule>();
        }
    }

    public class PBBSequenceManagerModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // PBB uses one HTTP-based sequence manager creator.
            builder.RegisterType<PBBHttpSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
        }
    }

    public class PBBCommunicationPipeModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // PBB uses one HTTP-based pipe creator.
            builder.RegisterType<PBBHttpCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
        }
    }

    public class PBBDeviceFactoryModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Both the RNDIS and WiFi PBB factories share IDeviceFactory.
            builder.RegisterType<PBBRadioFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<PBBWiFiRadioFactory>().As<IDeviceFactory>().SingleInstance();
        }
    }

    public class PBBDeviceDetectorModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The existing PBBDetector singleton is registered, so the container and code calling
            // Instance() share one object instead of Autofac building another.
            builder.RegisterInstance(CommonUtil.SingletonBase<DeviceDiscovery.PBBDetector>.Instance()).As<DeviceDiscovery.IDeviceDetector>().SingleInstance();
        }
    }

    public class PBBCommunicationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<PBBCommunicationPipeModule>();
            builder.RegisterModule<PBBSequenceManagerModule>();
            builder.RegisterModule<PBBDeviceFactoryModule>();
            builder.RegisterModule<PBBDeviceDetectorModule>();
        }
    }

    public class PcrCommunicationModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // This pulls in the PCR pipe, sequence manager, device factory and detector modules,
            // in the same order as the Tetra and PBB aggregates.
            builder.RegisterModule<PcrCommunicationPipeModule>();
            builder.RegisterModule<PcrSequenceManagerModule>();
            builder.RegisterModule<PcrDeviceFactoryModule>();
            builder.RegisterModule<PcrDeviceDetectorModule>();
        }
    }
}
