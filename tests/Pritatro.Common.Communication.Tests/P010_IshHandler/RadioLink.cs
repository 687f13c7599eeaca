using System;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Tests.P007_Pipes;
using RadioStandIn;

namespace Pritatro.Common.Communication.Tests.P010_IshHandler
{
    /// <summary>
    /// The radio stand-in and the library's chain to it: TCP pipe (as the library's pipe factory
    /// builds it, to the radio TCP port), NLCommPipe (XNL), RcmpMessageExecutor, then IOController
    /// and CommonIshHandler.
    /// </summary>
    internal sealed class RadioLink : IDisposable
    {
        public RadioLink(int maxPacketSize, params string[] settings)
        {
            Radio = new StandInRadio(StandInSettings.Parse(settings.Concat(new[] { "xnlPort=" + Constants.RadioTCPPort }).ToArray()));
            Radio.Start();
            Pipe = new NLCommPipe(LibraryPipes.Create(ConnectionType.RNDIS), Constants.NLOptions.XNL_TRANSPORT);
            Pipe.OpenPort(5000);
            Executor = new RcmpMessageExecutor(Pipe);
            IO = new IOController(Executor, maxPacketSize, false) { MaxDataTransferSize = maxPacketSize };
            Ish = new CommonIshHandler(Executor, maxPacketSize);
        }

        public StandInRadio Radio { get; private set; }

        public NLCommPipe Pipe { get; private set; }

        public RcmpMessageExecutor Executor { get; private set; }

        public IOController IO { get; private set; }

        public CommonIshHandler Ish { get; private set; }

        public void Dispose()
        {
            Pipe.Dispose();
            Radio.Dispose();
        }
    }
}
