/*
 * Registers the Astro communication components with an Autofac container by loading four
 * sub-modules (pipes, sequence managers, device detectors and device factories), then adding two
 * sequence manager creators and two radio factories, each as one shared instance.
 */
using Autofac;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.AMP;
using Pritatro.Common.Communication.CommunicationManager.DeviceFactory.AmpRadioFactory;

namespace Pritatro.Common.Communication
{
    public class AstroCommunicationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<AstroCommunicationPipeModule>();
            builder.RegisterModule<AstroSequenceManagerModule>();
            builder.RegisterModule<AstroDeviceDetectorsModule>();
            builder.RegisterModule<AstroDeviceFactoriesModule>();

            // Both creators are registered as ISequenceManagerCreator, so resolving the enumerable
            // yields both, while resolving a single ISequenceManagerCreator gives the last
            // registration under Autofac's rules.
            builder.RegisterType<AmpCpsSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<AmpFileFlashSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<AmpBpRadioFactory>().As<IDeviceFactory>().SingleInstance();
            builder.RegisterType<AmpApRadioFactory>().As<IDeviceFactory>().SingleInstance();
        }
    }
}
