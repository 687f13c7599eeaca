/*
 * Registers six PCR sequence manager creators with Autofac, each as a shared singleton under one
 * service, so resolving the collection of that service yields all of them.
 */
using Autofac;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.PCR;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Registers the PCR sequence manager creators under ISequenceManagerCreator: wired CPS, remote
    /// programming (boot and update-file radios), Wi-Fi, HTTP and provisioning.
    /// </summary>
    public class PcrSequenceManagerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Order matters: Autofac enumerates these in registration order, and resolving a
            // single ISequenceManagerCreator gives the last one, the provisioning creator.
            builder.RegisterType<PcrCpsSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<PCRRPSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<PCRRPFileSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<PcrWiFiSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<PcrHttpSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
            builder.RegisterType<PcrProvisioningSequenceManagerCreator>().As<ISequenceManagerCreator>().SingleInstance();
        }
    }
}
