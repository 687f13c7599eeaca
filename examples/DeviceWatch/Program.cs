using System;
using System.Linq;
using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;

namespace DeviceWatch
{
    /// <summary>
    /// Does the caller's part: calls the start, starts discovery for every family and prints each
    /// device as it connects and is lost, until standard input ends or a line is entered. An
    /// argument names the discovery work mode (Dynamic when none is given).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            WorkMode workMode = args.Length > 0 ? (WorkMode)Enum.Parse(typeof(WorkMode), args[0], true) : WorkMode.Dynamic;
            ProductFamily allFamilies = Enum.GetValues(typeof(ProductFamily)).Cast<ProductFamily>().Aggregate((all, family) => all | family);

            using (var start = CommunicationStart.Build())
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
