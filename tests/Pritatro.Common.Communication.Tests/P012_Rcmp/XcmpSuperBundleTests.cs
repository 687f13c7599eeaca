/*
 * Builds an XcmpSuperBundle from three RCMP children, checks its encoded request against a fixed
 * byte string, and decodes one reply that is split among the children, one of which failed. The
 * second test chains the static CRC-16 over split ranges and checks that the bundle's CRC covers
 * only its children's own encodings. Build, Hex and Decode are static members of RcmpMessageTests,
 * brought in by the using static directive.
 */
using System.Linq;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.Rcmp;
using Xunit;
using static Pritatro.Common.Communication.Tests.P012_Rcmp.RcmpMessageTests;

namespace Pritatro.Common.Communication.Tests.P012_Rcmp
{
    public class XcmpSuperBundleTests
    {
        [Fact]
        public void BundleCarriesItsChildrenAndSplitsTheirReplies()
        {
            var model = new RcmpReadWriteModelNumber((byte)ReadWriteOperationType.READ, null);
            var serial = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadDeviceSerialNumber, (string)null);
            var item = new RcmpReadIshItem(1, 2, 3, 2, 0);
            var bundle = new XcmpSuperBundle(true);
            // AddRcmpMessage returns false for null, and the null adds nothing to the request
            // checked below.
            Assert.False(bundle.AddRcmpMessage(null));
            foreach (RcmpBaseMessage child in new RcmpBaseMessage[] { model, serial, item })
            {
                bundle.AddRcmpMessage(child);
            }

            byte[] request = Build(bundle);
            Assert.Equal(Hex("00 2E 03 01 00 03 00 12 00 00 03 00 11 00 00 0B 01 01 01 00 02 00 03 00 02 00 00"), request);
            Assert.True(bundle.MaxMessageSize >= request.Length);

            // The child replies come back in order, each behind its length; one child failed.
            Decode(bundle, Hex("80 2E 00 03 00 06 80 12 00 4D 58 00 00 03 80 11 03 00 10 81 01 00 01 00 02 00 03 00 02 00 00 00 02 AB CD"));
            // The bundle's own result is Success even though the serial child failed, because each
            // child takes its result and data from its own part of the reply.
            Assert.Equal(RcmpReplyResult.Success, bundle.ReplyResult);
            Assert.Equal("MX", model.ModelNumber);
            Assert.Equal(RcmpReplyResult.ParameterError, serial.ReplyResult);
            Assert.Null(serial.SerialRawBytes);
            Assert.Equal(Hex("AB CD"), item.Data);

            // A radio without super bundles answers with the bare header.
            Assert.Equal((int)CommonCommunicationErrorCode.InvalidOpcode,
                Assert.Throws<CommonCommunicationException>(() => Decode(new XcmpSuperBundle(false), Hex("80 2E 02"))).ErrorCode);
        }

        [Fact]
        public void Crc16RunsAcrossCallsAndOverTheBundledChildrenOnly()
        {
            // CRC-16/CCITT with a zero start gives 0x31C3 for the check string "123456789".
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            uint running = 0;
            // The first call covers the 4 bytes "1234" and leaves its state in running. The second
            // call continues over the 5 bytes from offset 4, so the 9 bytes together give the
            // one-pass check value.
            RcmpBaseMessage.CalculateCRC16(ref running, check, 0, 4);
            Assert.Equal(0x31C3, RcmpBaseMessage.CalculateCRC16(ref running, check, 4, 5));

            var bundle = new XcmpSuperBundle(false);
            bundle.AddRcmpMessage(new RcmpReadUUID());
            bundle.AddRcmpMessage(new RcmpVersionInformation(VersionInfoType.KernelVersion));
            byte[] request = Build(bundle);
            uint otap = 0;
            // The CRC is computed over the whole request, and the running state is passed by ref
            // as with the static method.
            ushort bundleCrc = bundle.CalculateMessageCRC16(ref otap, request, 0, request.Length);

            // The expected value is the CRC over each child's own encoding laid end to end,
            // without the bundle's header or length fields. The state left in otap must equal the
            // state that plain run leaves.
            byte[] bodies = Build(new RcmpReadUUID()).Concat(Build(new RcmpVersionInformation(VersionInfoType.KernelVersion))).ToArray();
            uint expected = 0;
            Assert.Equal(RcmpBaseMessage.CalculateCRC16(ref expected, bodies, 0, bodies.Length), bundleCrc);
            Assert.Equal(expected, otap);

            // A child that runs past the given message length is refused.
            uint broken = 0;
            Assert.Equal((int)CommonCommunicationErrorCode.InvalidCRC,
                Assert.Throws<CommonCommunicationException>(() => bundle.CalculateMessageCRC16(ref broken, request, 0, request.Length - 1)).ErrorCode);
        }
    }
}
