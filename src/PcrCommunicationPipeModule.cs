using Autofac;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.PCR;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Registers the PCR pipe creators under ICommunicationPipeCreator: TCP on the radio port (wired
    /// radios), P2P through the link-establishment peer (remote repeaters), UDP
    /// FxP for Wi-Fi, HTTP for zero-config radios, HTTPS provisioning, the Matrix USB pipe, and RUDP
    /// through MNIS for over-the-air sessions and switch-over.
    /// </summary>
    public class PcrCommunicationPipeModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TcpCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<PCRRPCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<UdpCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<PcrHttpCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<PcrProvisioningCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<FlashzapCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<OtapMnisCiCommPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
            builder.RegisterType<SwitchOverMnisPipeCreator>().As<ICommunicationPipeCreator>().SingleInstance();
        }
    }
}
