using System.Net;
using Autofac;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Mnis.Factory;
using Pritatro.Common.Communication.Mnis.Interfaces;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    /// <summary>
    /// Pipes as the library builds them: the start with the PCR pipe module asks its pipe factory
    /// for the pipe of a device. The application's part, the MNIS configuration the MNIS creators
    /// take, points at an MNIS gateway on this machine.
    /// </summary>
    internal static class LibraryPipes
    {
        private class MnisConfiguration : IInternalMnisConfiguration
        {
            public IPAddress MnisIPAddress { get { return IPAddress.Loopback; } }

            public int MnisPort { get; set; }
        }

        private class ApplicationModule : Module
        {
            public int MnisPort { get; set; }

            protected override void Load(ContainerBuilder builder)
            {
                var configuration = new MnisConfiguration { MnisPort = MnisPort };
                builder.RegisterInstance(configuration).As<IInternalMnisConfiguration>();
                builder.RegisterInstance(new MnisServiceFactory<int>(configuration)).As<IMnisServiceFactory>();
            }
        }

        public static ICommunicationPipe Create(ConnectionType connectionType, string location = null, bool? tlsPsk = null,
            RadioOperation operation = RadioOperation.Read, int mnisPort = 0)
        {
            var device = new DeviceInfo
            {
                Family = ProductFamily.PCR,
                ConnectionInfo = new ConnectionInfo { ConnectionType = connectionType, UniqueAddress = "127.0.0.1", Location = location, TlsPsk = tlsPsk }
            };
            using (var start = CommunicationStart.Build(new PcrCommunicationPipeModule(), new ApplicationModule { MnisPort = mnisPort }))
            {
                return start.GetInstance<ICommunicationPipeFactory>().CreateCommunicationPipe(device, operation);
            }
        }
    }
}
