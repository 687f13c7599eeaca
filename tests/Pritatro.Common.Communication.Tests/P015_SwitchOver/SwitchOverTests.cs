using System.Net;
using Autofac;
using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Mnis.Factory;
using Pritatro.Common.Communication.Mnis.Interfaces;
using Pritatro.Common.Communication.SwitchOverManager;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P015_SwitchOver
{
    /// <summary>
    /// The stand-in also announces itself on UDP 9998, so this shares the announcement port's collection.
    /// </summary>
    [Collection("UDP announcement port")]
    public class SwitchOverTests
    {
        private class MnisConfiguration : IInternalMnisConfiguration
        {
            public IPAddress MnisIPAddress { get { return IPAddress.Loopback; } }

            public int MnisPort { get; set; }
        }

        /// <summary>
        /// The application's part: the MNIS gateway's address and the MNIS service factory.
        /// </summary>
        private class MnisModule : Module
        {
            public int Port { get; set; }

            protected override void Load(ContainerBuilder builder)
            {
                var configuration = new MnisConfiguration { MnisPort = Port };
                builder.RegisterInstance(configuration).As<IInternalMnisConfiguration>();
                builder.RegisterInstance(new MnisServiceFactory<int>(configuration)).As<IMnisServiceFactory>();
            }
        }

        [Fact]
        public void SwitchOverToAPendingSessionIsConfirmedAndAnyOtherRejected()
        {
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "pendingSessions=7" })))
            {
                radio.Start();
                using (var start = CommunicationStart.Build(new PcrCommunicationPipeModule(), new MnisModule { Port = radio.Mnis.Port }))
                {
                    var switchOver = start.GetInstance<ISwitchOverManager>();
                    var device = new DeviceInfo
                    {
                        Family = ProductFamily.PCR,
                        ConnectionInfo = new ConnectionInfo { ConnectionType = ConnectionType.OTAP, UniqueAddress = "127.0.0.1" }
                    };

                    switchOver.SwitchOver(device, 7, 0, SwitchOverOption.None);
                    Assert.Equal(new ushort[] { 7 }, radio.SwitchOver.SwitchedOver);

                    // Session 7 is no longer pending.
                    var rejected = Assert.Throws<CommonCommunicationException>(() => switchOver.SwitchOver(device, 7, 30, SwitchOverOption.None));
                    Assert.Equal((int)CommonCommunicationErrorCode.ErrorSwitchOverReject, rejected.ErrorCode);
                    Assert.Equal((int)GeneralErrorCode.ErrorNotSupport, Assert.Throws<GeneralException>(() => switchOver.SwitchOver(device, 0, 0, SwitchOverOption.None)).ErrorCode);
                }
            }
        }
    }
}
