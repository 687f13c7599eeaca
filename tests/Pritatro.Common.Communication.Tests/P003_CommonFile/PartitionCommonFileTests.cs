/*
 * Round-trips codeplug items and type counters through PartitionCommonFile's Serialize and
 * Deserialize, and checks that a broken checksum, an unknown header version and a wrong FastLZ
 * length are each rejected with their own GeneralException error code. Codeplug and Pack build the
 * input, and Pack sets the header's level and version. Every test builds fresh objects, so
 * expected values come from a second, independent build rather than from the object that was
 * packed.
 */
using System;
using System.IO;
using System.Linq;
using GeneralError;
using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P003_CommonFile
{
    public class PartitionCommonFileTests
    {
        private static PbaObject Codeplug()
        {
            // Three items whose data lengths match their count arguments (4, 3 and 2), and the
            // third has a different first argument, so the round trip covers more than one group
            // of items.
            var items = new IshItemCollection();
            items.AddItem(0, 0x0010, 1, 4, new byte[] { 1, 2, 3, 4 });
            items.AddItem(0, 0x0011, 7, 3, new byte[] { 9, 8, 7 });
            items.AddItem(0x80, 0x0020, 2, 2, new byte[] { 0x55, 0xAA });
            var pba = new PbaObject();
            pba.SetCodeplug(items);
            return pba;
        }

        /// <summary>
        /// The version defaults to 0x10, which is the only version these tests expect Deserialize
        /// to accept; UnknownHeaderVersionIsRejected passes 0x11.
        /// </summary>
        private static byte[] Pack(PbaObject pba, InfoLevel level, byte version = 0x10)
        {
            var header = new CodeplugCommFileHeader { Level = level, HeaderVer = version };
            return new PartitionCommonFile(false).Serialize(header, pba);
        }

        [Fact]
        public void CodeplugPackedToCmpUnpacksToTheSameItems()
        {
            byte[] file = Pack(Codeplug(), InfoLevel.CodeplugData);

            // Deserialize takes the packed bytes directly here; DamagedFileIsRejectedByItsChecksum
            // uses the overload that reads from a file path.
            var unpacked = new PartitionCommonFile(false).Deserialize(file).GetCodeplugInIshItemCollection();

            var expected = Codeplug().GetCodeplugInIshItemCollection();
            Assert.Equal(expected.Count, unpacked.Count);
            foreach (var pair in expected)
            {
                Assert.True(unpacked.ContainsHeader(pair.Key), pair.Key.ToString());
                Assert.Equal(pair.Value.Data, unpacked[pair.Key].Data);
            }
        }

        [Fact]
        public void ACodeplugRepeatingDataFurtherBackThan256KiBUnpacks()
        {
            // The builder is called twice, once to pack and once for the expected values; the
            // fixed seed 1 makes both calls produce identical random data.
            Func<PbaObject> build = () =>
            {
                var random = new Random(1);
                var items = new IshItemCollection();
                byte[] first = new byte[60000];
                random.NextBytes(first);
                items.AddItem(0, 0x0010, 1, first.Length, first);
                for (ushort id = 2; id <= 5; id++)
                {
                    byte[] data = new byte[60000];
                    random.NextBytes(data);
                    items.AddItem(0, 0x0010, id, data.Length, data);
                }
                // Item 6 repeats item 1 after five 60000-byte items, that is 300000 bytes later,
                // which is further back than 256 KiB (262144 bytes).
                items.AddItem(0, 0x0010, 6, first.Length, (byte[])first.Clone());
                var pba = new PbaObject();
                pba.SetCodeplug(items);
                return pba;
            };

            var unpacked = new PartitionCommonFile(false).Deserialize(Pack(build(), InfoLevel.CodeplugData)).GetCodeplugInIshItemCollection();

            foreach (var pair in build().GetCodeplugInIshItemCollection())
            {
                Assert.Equal(pair.Value.Data, unpacked[pair.Key].Data);
            }
        }

        [Fact]
        public void TypeCountersRoundTripWithTheirPartition()
        {
            var pba = new PbaObject();
            // 70000 does not fit in 16 bits (the maximum is 65535), so the round trip checks the
            // counter's full width.
            pba.CodeplugData.SetTypeCounters(new[] {
                new TypeLevelChangeDiscovery { IshType = 0x0010, Counter = 70000 } }.ToList());

            var counters = new PartitionCommonFile(false).Deserialize(Pack(pba, InfoLevel.TypeLevelChangeDisc)).CodeplugData.TypeCounters;

            Assert.Equal(0x0010, Assert.Single(counters).IshType);
            Assert.Equal(70000u, counters[0].Counter);
        }

        [Fact]
        public void DamagedFileIsRejectedByItsChecksum()
        {
            byte[] file = Pack(Codeplug(), InfoLevel.CodeplugData);
            // Inverting the last byte changes the file without changing its length.
            file[file.Length - 1] ^= 0xFF;
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            try
            {
                var error = Assert.Throws<GeneralException>(() => new PartitionCommonFile(false).Deserialize(path));
                Assert.Equal((int)GeneralErrorCode.InvalidChecksum, error.ErrorCode);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UnknownHeaderVersionIsRejected()
        {
            byte[] file = Pack(Codeplug(), InfoLevel.CodeplugData, 0x11);

            var error = Assert.Throws<GeneralException>(() => new PartitionCommonFile(false).Deserialize(file));
            Assert.Equal((int)GeneralErrorCode.InvalidVersion, error.ErrorCode);
        }

        [Fact]
        public void FastLzFragmentIsDecompressedAndChecked()
        {
            // header (version, level, full) + one type counter + CRC of both, stored as FastLZ literals
            byte[] body = { 0x10, (byte)InfoLevel.TypeLevelChangeDisc, 0x00, 0x10, 0x00, 0x05, 0x00, 0x00, 0x00 };
            byte[] plain = body.Concat(BitConverter.GetBytes(CheckSumCrc32.GetCrc32CheckSum(body))).ToArray();
            // A FastLZ literal-run opcode holds the run length minus one, so the 13 plain bytes (9
            // body bytes plus the 4-byte CRC) give the byte 12.
            byte[] fastLz = new[] { (byte)(plain.Length - 1) }.Concat(plain).ToArray();
            // The layout is two leading bytes, then the compressed length at offsets 2 to 5, the
            // plain length at offsets 6 to 9, the FastLZ bytes and four zero bytes. In the body,
            // the type 0x0010 is stored as two little-endian bytes and the counter 5 as four.
            byte[] fragment = new byte[] { 0x10, 0x20 }
                .Concat(BitConverter.GetBytes(fastLz.Length)).Concat(BitConverter.GetBytes(plain.Length))
                .Concat(fastLz).Concat(new byte[4]).ToArray();

            var counters = new PartitionCommonFile(false).Deserialize(fragment).CodeplugData.TypeCounters;

            Assert.Equal(5u, Assert.Single(counters).Counter);

            // This raises the stored plain length from 13 to 14, so the output of decompression no
            // longer matches the declared size.
            fragment[6]++;
            var error = Assert.Throws<GeneralException>(() => new PartitionCommonFile(false).Deserialize(fragment));
            Assert.Equal((int)GeneralErrorCode.DecompressionFailed, error.ErrorCode);
        }
    }
}
