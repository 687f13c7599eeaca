using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Tests.P006_Manager;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    /// <summary>
    /// Pipes as the library builds them: the start asks its pipe factory
    /// for the pipe of a device. The application's part, the MNIS configuration the MNIS creators
    /// take, points at an MNIS gateway on this machine.
    /// </summary>
    internal static class LibraryPipes
    {
        public static ICommunicationPipe Create(ConnectionType connectionType, string location = null, bool? tlsPsk = null,
            RadioOperation operation = RadioOperation.Read, int mnisPort = 0)
        {
            var device = new DeviceInfo
            {
                Family = ProductFamily.PCR,
                ConnectionInfo = new ConnectionInfo { ConnectionType = connectionType, UniqueAddress = "127.0.0.1", Location = location, TlsPsk = tlsPsk }
            };
            using (var start = CommunicationStart.Build(new ApplicationModule { MnisPort = mnisPort }))
            {
                return start.GetInstance<ICommunicationPipeFactory>().CreateCommunicationPipe(device, operation);
            }
        }
    }
}
