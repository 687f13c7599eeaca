using System.Net;
using Autofac;
using Pritatro.Common.Communication.Mnis.Factory;
using Pritatro.Common.Communication.Mnis.Interfaces;

namespace Pritatro.Common.Communication.Tests.P006_Manager
{
    /// <summary>
    /// The application's part of the start: the MNIS gateway on this machine (at the port given) and
    /// the MNIS service factory that the PCR MNIS pipe creators take.
    /// </summary>
    internal class ApplicationModule : Module
    {
        private class MnisConfiguration : IInternalMnisConfiguration
        {
            public IPAddress MnisIPAddress { get { return IPAddress.Loopback; } }

            public int MnisPort { get; set; }
        }

        public int MnisPort { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            var configuration = new MnisConfiguration { MnisPort = MnisPort };
            builder.RegisterInstance(configuration).As<IInternalMnisConfiguration>();
            builder.RegisterInstance(new MnisServiceFactory<int>(configuration)).As<IMnisServiceFactory>();
        }
    }
}
