/*
 * Round-trips a six-block codeplug through FDIUtilImpl.Pack and Unpack in two header layouts. It
 * also checks the FDIException codes for a codeplug too large for its blocks and for corrupt,
 * mismatched or erased images. Codeplug builds the same blocks on every call from a fixed seed.
 * Pack supplies the codeplug size from TetraUtil.CalculateCpSize and the fixed start address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FDISystem;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P020_FDI
{
    public class FdiPackTests
    {
        /// <summary>
        /// Start address of the packed image; the tests expect it back, as a decimal string, as the
        /// address of the image's only memory unit.
        /// </summary>
        private const uint CpStart = 0xF00000;

        private static List<KeyValuePair<ushort, byte[]>> Codeplug()
        {
            var random = new Random(17);
            var blocks = new List<KeyValuePair<ushort, byte[]>>();
            // The sizes total 6757 bytes, and the keys come out as 1, 4, 7, 10, 13 and 16, so they
            // are neither contiguous nor zero-based.
            foreach (int size in new[] { 40, 1012, 2000, 5, 3000, 700 })
            {
                var data = new byte[size];
                random.NextBytes(data);
                blocks.Add(new KeyValuePair<ushort, byte[]>((ushort)(blocks.Count * 3 + 1), data));
            }
            return blocks;
        }

        private static MemoryImage Pack(List<KeyValuePair<ushort, byte[]>> blocks, uint blockSize, uint blockCount,
            FDIVersion version, ByteOrder order)
        {
            return FDIUtilImpl.Pack(blocks, TetraUtil.CalculateCpSize(blocks), CpStart, blockSize, blockCount, version, order);
        }

        [Fact]
        public void CodeplugBlocksPackedIntoFdiUnpackToTheSameBlocks()
        {
            // The 8-byte (version 5, big-endian) and the 12-byte (version 3, little-endian) layouts.
            foreach (var layout in new[] { Tuple.Create(FDIVersion.V5x, ByteOrder.BigEndian), Tuple.Create(FDIVersion.TETRAFDIV3, ByteOrder.LittleEndian) })
            {
                var blocks = Codeplug();
                MemoryImage image = Pack(blocks, 0x1000, 6, layout.Item1, layout.Item2);

                Assert.Equal(1, image.Count);
                Assert.Equal(CpStart.ToString(), image[0].Address);
                // Six blocks of 0x1000 bytes give 24576 bytes, so the image spans every block,
                // however much of them the codeplug fills.
                Assert.Equal(6 * 0x1000u, image.Size);

                var unpacked = FDIUtilImpl.Unpack(image, layout.Item1, layout.Item2);
                // Unpack must return the keys in the order they were packed, not just the same
                // set.
                Assert.Equal(blocks.Select(b => b.Key), unpacked.Select(b => b.Key));
                for (int i = 0; i < blocks.Count; i++)
                {
                    Assert.Equal(blocks[i].Value, unpacked[i].Value);
                }
            }
        }

        [Fact]
        public void CodeplugThatDoesNotFitTheBlocksRaisesCodeplugExceedBlockSize()
        {
            // 6757 bytes over 2 blocks (one is the spare) leave 6757 bytes for one 4 KB block.
            var ex = Assert.Throws<FDIException>(() => Pack(Codeplug(), 0x1000, 2, FDIVersion.V5x, ByteOrder.BigEndian));
            Assert.Equal(FDIErrorCodes.CodeplugExceedBlockSize, ex.ErrorCode);
            // GetCustomErrorCode turns the numeric code into the string form shown here.
            Assert.Equal("RD4004_FDI_CodeplugExceedBlockSize", FDIException.GetCustomErrorCode(ex.ErrorCode));

            // The share fits, but a block overshoots it by the units that close it.
            ex = Assert.Throws<FDIException>(() => Pack(Codeplug(), 1800, 5, FDIVersion.V5x, ByteOrder.BigEndian));
            Assert.Equal(FDIErrorCodes.CodeplugExceedBlockSize, ex.ErrorCode);
        }

        [Fact]
        public void CorruptOrForeignFdiDataRaisesFdiError()
        {
            MemoryImage image = Pack(Codeplug(), 0x1000, 6, FDIVersion.V5x, ByteOrder.BigEndian);
            // Flipping every bit of a single byte inside the packed data is enough for Unpack to
            // reject the image.
            image[0].Data[32 + 3] ^= 0xFF;
            var ex = Assert.Throws<FDIException>(() => FDIUtilImpl.Unpack(image, FDIVersion.V5x, ByteOrder.BigEndian));
            Assert.Equal(FDIErrorCodes.FDIError, ex.ErrorCode);
            Assert.Equal("RD4998", FDIException.GetCustomErrorCode(ex.ErrorCode));

            // Packed in the 8-byte layout, read as the 12-byte one.
            image = Pack(Codeplug(), 0x1000, 6, FDIVersion.V5x, ByteOrder.BigEndian);
            Assert.Throws<FDIException>(() => FDIUtilImpl.Unpack(image, FDIVersion.TETRAFDIV3, ByteOrder.BigEndian));

            var erased = new FlashMemoryUnit();
            // A single 0x1000-byte unit of 0xFF bytes at address "0" gives Unpack an erased block
            // with no packed codeplug in it.
            erased.ChargeUnit("0", Enumerable.Repeat((byte)0xFF, 0x1000).ToArray());
            var blank = new MemoryImage();
            blank.AddItem(erased);
            Assert.Throws<FDIException>(() => FDIUtilImpl.Unpack(blank, FDIVersion.V5x, ByteOrder.BigEndian));
        }
    }
}
