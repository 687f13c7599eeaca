/*
 * Groups Autofac registrations into modules per product family, so a host loads only the modules
 * for the radios it supports. Each registration adds another implementation of a shared service
 * (device factory, device detector, sequence manager creator or pipe creator) as a container-wide
 * singleton. Resolving IEnumerable of that service yields all of them, while resolving a single
 * one yields the last registered. The two detector modules overlap and rely on conditional
 * registration so they can be loaded together in either order.
 */
using Autofac;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory.PCRRadioFactory;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using Pritatro.Common.Communication.CommonUtil;
using Common.Communication.Simulator;

namespace Pritatro.Common.Communication
{
    public class PcrDeviceFactoryModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Autofac builds each factory through its constructor, so every constructor dependency
            // must be resolvable from the container when the factory is first resolved.
            // SingleInstance then shares that one factory with all consumers.
            builder.RegisterType<PCRRadioFactory>()
                .As<IDeviceFactory>()
                .SingleInstance();

            builder.RegisterType<PCRRemoteDeviceFactory>().
                As<IDeviceFactory>().
                SingleInstance();

            builder.RegisterType<PCRWiFiRadioFactory>().
                As<IDeviceFactory>().
                SingleInstance();

            builder.RegisterType<PCRBTRadioFactory>().
                As<IDeviceFactory>().
                SingleInstance();

            builder.RegisterType<PcrZeroConfigDeviceFactory>().
                As<IDeviceFactory>()
                .SingleInstance();
        }
    }

    public class PcrDeviceDetectorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // IfNotRegistered keeps a single RNDISDetector and a single DNS-SD detector when this
            // module and AstroDeviceDetectorsModule are both loaded, whichever loads first. The DNS-SD
            // detector is the process's one instance, which the devices reach by Instance(): the
            // container does not dispose it.
            builder.RegisterType<RNDISDetector>().As<IDeviceDetector>().AsSelf().IfNotRegistered(typeof(RNDISDetector)).SingleInstance();
            // AsSelf matters here because IfNotRegistered checks the concrete type as a service,
            // and only AsSelf registers it. Instance() runs as soon as the module loads, even if
            // the registration is later skipped.
            builder.RegisterInstance(DNSSDDetector.Instance()).As<IDeviceDetector>().AsSelf().IfNotRegistered(typeof(DNSSDDetector)).SingleInstance().ExternallyOwned();

            // Unlike the DNS-SD detector, this instance has no IfNotRegistered guard and is not
            // ExternallyOwned. Loading the module twice therefore registers it twice, and the
            // container disposes it along with itself if it is disposable.
            builder.RegisterInstance(PCRRemoteDeviceDetector.Instance()).
                As<IDeviceDetector>().
                SingleInstance();
        }
    }

    public class AstroSequenceManagerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // All eight creators are registered under ISequenceManagerCreator as separate
            // singletons, so a consumer asking for the collection gets every one of them in
            // registration order.
            builder.RegisterType<AstroCpsSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroFileSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroOtapIshSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroOtapFileSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroFlashSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroFileFlashSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroWiFiSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();

            builder.RegisterType<AstroWiFiFileFlashSequenceManagerCreator>().
                As<ISequenceManagerCreator>().
                SingleInstance();
        }
    }

    public class AstroCommunicationPipeModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AstroUsbBtCommPipeCreator>().
                As<ICommunicationPipeCreator>().
                SingleInstance();

            // The OTAP creator is declared for OTAP links and the Wi-Fi creator for Wi-Fi or RNDIS
            // Ethernet links. Registering both as ICommunicationPipeCreator makes them available
            // alongside AstroUsbBtCommPipeCreator.
            builder.RegisterType<AstroOtapCommPipeCreator>().
                As<ICommunicationPipeCreator>().
                SingleInstance();

            builder.RegisterType<AstroWifiCommPipeCreator>().
                As<ICommunicationPipeCreator>().
                SingleInstance();
        }
    }

    public class AstroDeviceDetectorsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Same conditional registrations as in PcrDeviceDetectorModule.
            builder.RegisterType<RNDISDetector>().As<IDeviceDetector>().AsSelf().IfNotRegistered(typeof(RNDISDetector)).SingleInstance();
            builder.RegisterInstance(DNSSDDetector.Instance()).As<IDeviceDetector>().AsSelf().IfNotRegistered(typeof(DNSSDDetector)).SingleInstance().ExternallyOwned();
        }
    }        

    public class AstroDeviceFactoriesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AstroRadioFactory>().
                As<IDeviceFactory>().
                SingleInstance();

            // AstroWiFiRadioFactory carries the single PID entry "WiFi_APX" and chooses between
            // the TLS and the plain Wi-Fi device by the profile's TlsPsk flag.
            builder.RegisterType<AstroWiFiRadioFactory>().
                As<IDeviceFactory>().
                SingleInstance();
        }
    }

    public class VirtualDeviceFactoryModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<VirtualDeviceFactory>().
                As<IDeviceFactory>().
                SingleInstance();
        }
    }

    public class VirtualDeviceDetectorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The virtual detector's Instance() is called as the module loads, and the same
            // process-wide object is handed to every consumer.
            builder.RegisterInstance(VirtualDeviceDetector.Instance()).
                As<IDeviceDetector>().
                SingleInstance();
        }
    }
}
