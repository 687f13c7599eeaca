using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.SwitchOverManager;
using Pritatro.Common.Communication.Tests.P006_Manager;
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
        [Fact]
        public void SwitchOverToAPendingSessionIsConfirmedAndAnyOtherRejected()
        {
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "pendingSessions=7" })))
            {
                radio.Start();
                using (var start = CommunicationStart.Build(new ApplicationModule { MnisPort = radio.Mnis.Port }))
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
                    // Session 0 fails in a different way from a rejected session: it throws a
                    // GeneralException with ErrorNotSupport, not a CommonCommunicationException.
                    Assert.Equal((int)GeneralErrorCode.ErrorNotSupport, Assert.Throws<GeneralException>(() => switchOver.SwitchOver(device, 0, 0, SwitchOverOption.None)).ErrorCode);
                }
            }
        }
    }
}
