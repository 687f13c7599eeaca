using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P016_Tetra
{
    /// <summary>
    /// The AT and RP jobs: a Gemstone portable on RS232 (ASTRO) gets the BMP AT sequence manager,
    /// a radio of the plain TETRA family the RP sequence manager, both picked by the start's
    /// factories and asked through their general operations.
    /// </summary>
    public class TetraAtRpTests
    {
        /// <summary>
        /// Serializes the optional input with BinaryFormatter, passing null when there is none, and
        /// deserializes the output buffer into T. The cast throws if the manager answers with
        /// another type, and a null output makes the MemoryStream constructor throw.
        /// </summary>
        private static T Ask<T>(ITetraSeqMgrSpecialOperation manager, TetraGeneralCommandCode command, object input = null)
        {
            byte[] inputBuffer = null;
            if (input != null)
            {
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, input);
                    inputBuffer = stream.ToArray();
                }
            }
            byte[] output;
            manager.GeneralOperation(command, inputBuffer, out output);
            using (var stream = new MemoryStream(output))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        [Fact]
        public void AtAndRpRadiosAnswerTheirQueriesAndAWrongDmsCodeIsRefused()
        {
            // Passing false builds no device on the manager, so the sequence managers come
            // straight from the container's factories.
            using (var line = new TetraRadioOnSerialLine(false))
            {
                ITetraSeqMgrSpecialOperation at = line.OpenSequenceManager(ProductFamily.ASTRO);
                BatteryStatus battery = Ask<BatteryStatus>(at, TetraGeneralCommandCode.GET_BATTERY_STATUS);
                Assert.Equal(CommRC.SUCCESS, battery.OperationResult);
                Assert.Equal(80, battery.BCL);
                ATRadioManuInfo manufacturer = Ask<ATRadioManuInfo>(at, TetraGeneralCommandCode.GET_MANUINFO);
                Assert.Equal("0123456789ABCDEF", manufacturer.RadioATInfo.cpuID);
                Assert.Equal("T14.001.0106", manufacturer.RadioATInfo.swVer);
                Assert.Equal(CommRC.SecurityInvalid, Ask<CustomerATMsg>(at, TetraGeneralCommandCode.GET_DMS, "12345678").OperationResult);
                Assert.Equal("DMS-EMPTY", Ask<CustomerATMsg>(at, TetraGeneralCommandCode.GET_DMS, "00000000").CustomerMsg);
                at.Dispose();

                // The RP manager opens its channel on request.
                ITetraSeqMgrSpecialOperation rp = line.OpenSequenceManager(ProductFamily.TETRA);
                byte[] none;
                // The output of this call is not read, so it is called directly rather than
                // through Ask, which would deserialize it.
                rp.GeneralOperation(TetraGeneralCommandCode.RpOpenChannel, null, out none);
                RPVersionInfo version = Ask<RPVersionInfo>(rp, TetraGeneralCommandCode.RpGetVersionInfo);
                Assert.Equal(CommRC.OK, version.OperationResult);
                Assert.Equal((ushort)106, version.PortableFwVersion);
                RPStatusIndicationInfo indication = Ask<RPStatusIndicationInfo>(rp, TetraGeneralCommandCode.RpGetIndication);
                Assert.Equal(DeviceMode.RP_DEVICE_MODE_NORMAL, indication.DevMode);
                Assert.Equal("8262010000012345", indication.TerminalId);
                rp.Dispose();
            }
        }
    }
}
