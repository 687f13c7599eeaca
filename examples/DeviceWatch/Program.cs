using System;
using System.Linq;
using System.Net;
using Autofac;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Mnis.Factory;
using Pritatro.Common.Communication.Mnis.Interfaces;

namespace DeviceWatch
{
    /// <summary>
    /// Does the caller's part: calls the start, starts discovery for every family and prints each
    /// device as it connects and is lost, until standard input ends or a line is entered. An
    /// argument names the discovery work mode (Dynamic when none is given), a second the port of the
    /// MNIS gateway on this machine.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The application's part of the start: where the MNIS gateway listens, and its service factory.
        /// </summary>
        private class Application : Module, IInternalMnisConfiguration
        {
            public IPAddress MnisIPAddress { get { return IPAddress.Loopback; } }

            public int MnisPort { get; set; }

            protected override void Load(ContainerBuilder builder)
            {
                builder.RegisterInstance(this).As<IInternalMnisConfiguration>();
                builder.RegisterInstance(new MnisServiceFactory<int>(this)).As<IMnisServiceFactory>();
            }
        }

        public static void Main(string[] args)
        {
            WorkMode workMode = args.Length > 0 ? (WorkMode)Enum.Parse(typeof(WorkMode), args[0], true) : WorkMode.Dynamic;
            ProductFamily allFamilies = Enum.GetValues(typeof(ProductFamily)).Cast<ProductFamily>().Aggregate((all, family) => all | family);

            var application = new Application { MnisPort = args.Length > 1 ? int.Parse(args[1]) : 0 };

            using (var start = CommunicationStart.Build(application))
            {
                ICommunicationManager manager = start.GetInstance<ICommunicationManager>();
                manager.DeviceConnectedEventHandler += (sender, e) => Print("connected", e.DeviceInfo);
                manager.DeviceLostEventHandler += (sender, e) => Print("lost", e.DeviceInfo);
                manager.Start(allFamilies, workMode);
                Console.WriteLine("discovering radios ({0}); press Enter to stop", workMode);
                Console.ReadLine();
                manager.Stop();
            }
        }

        private static void Print(string what, DeviceInfo info)
        {
            Console.WriteLine("{0}: {1} {2} at {3} ({4}, {5})", what, info.Family, info.RadioID,
                info.ConnectionInfo != null ? info.ConnectionInfo.UniqueAddress : null,
                info.ConnectionInfo != null ? info.ConnectionInfo.ConnectionType : ConnectionType.NONE, info.RadioState);
        }
    }
}
