/*
 * Registers only the virtual device factory and virtual device detector modules with an Autofac
 * container.
 */
using Autofac;

namespace Pritatro.Common.Communication
{
    public class VirtualCommunicationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<VirtualDeviceFactoryModule>();
            builder.RegisterModule<VirtualDeviceDetectorModule>();
        }
    }
}
