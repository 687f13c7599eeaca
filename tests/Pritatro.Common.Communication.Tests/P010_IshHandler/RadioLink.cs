using System;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Tests.P018_NetworkLayer;
using RadioStandIn;

namespace Pritatro.Common.Communication.Tests.P010_IshHandler
{
    /// <summary>
    /// The radio stand-in and the library's chain to it: TCP pipe, NLCommPipe (XNL),
    /// RcmpMessageExecutor, then IOController and CommonIshHandler. The TCP pipe is the tests'
    /// LoopbackTcpPipe until 007's TcpClientCommPipe is in the build.
    /// </summary>
    internal sealed class RadioLink : IDisposable
    {
        public RadioLink(int maxPacketSize, params string[] settings)
        {
            Radio = new StandInRadio(StandInSettings.Parse(settings));
            Radio.Start();
            Pipe = new NLCommPipe(new LoopbackTcpPipe(Radio.Settings.GetInt("xnlPort", 0)), Constants.NLOptions.XNL_TRANSPORT);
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
