/*
 * Converts between a list of codeplug blocks keyed by ushort ids and a MemoryImage holding one
 * flash unit, using the FDI container library. Pack and Unpack map the caller's byte order and FDI
 * version onto the library's settings in the same way. Both then hand the data to a codeplug FDI
 * pack built over an IFDI instance. Pack writes the blocks into a new FDI of the given geometry,
 * and Unpack reads them back out of existing raw FDI bytes.
 */
namespace Pritatro.Common.Communication.SequenceManager
{
    using System.Collections.Generic;

    using FDISystem;
    using Pritatro.Common.Communication.TetraUtility;
    using Pritatro.Common.Communication.CommonUtil;

    public static class FDIUtilImpl
    {
        public static int ValidateFreeSpace()
        {
            return -1;
        }

        public static MemoryImage Pack(List<KeyValuePair<ushort, byte[]>> fdiBlockList,
                                            uint cpRawSize,
            uint cpStartAddress,
                                            uint blockSize,
                                            uint blockNumber,
                                            Pritatro.Common.Communication.TetraUtility.FDIVersion fdiVersion,
                                            Pritatro.Common.Communication.TetraUtility.ByteOrder byteOrder)
        {
            MemoryImage packedImage = null;
            // Any byte order other than LittleEndian is treated as big-endian, and any version
            // other than TETRAFDIV3 as FDIV5; Unpack applies the same mapping, so both directions
            // agree.
            Pritatro.Common.Communication.TetraUtility.ByteOrder srcByteOrder = Pritatro.Common.Communication.TetraUtility.ByteOrder.BigEndian;
            Pritatro.Common.Communication.TetraUtility.FDIVersion srcFdiVer = Pritatro.Common.Communication.TetraUtility.FDIVersion.FDIV5;

            if (byteOrder == Pritatro.Common.Communication.TetraUtility.ByteOrder.LittleEndian)
            {
                srcByteOrder = Pritatro.Common.Communication.TetraUtility.ByteOrder.LittleEndian;
            }
            if (fdiVersion == Pritatro.Common.Communication.TetraUtility.FDIVersion.TETRAFDIV3)
            {
                srcFdiVer = Pritatro.Common.Communication.TetraUtility.FDIVersion.FDIV3V4;
            }

            // check if normal
            if (fdiBlockList.Count == 1 && fdiBlockList[0].Key == TetraCommConstants.GEMSTONE_BLOCK_ID)
            {
                FlashMemoryUnit fmUnit = new FlashMemoryUnit();
                // The address is passed as an invariant decimal string, so 0x20000000 becomes
                // "536870912" regardless of the current culture.
                fmUnit.ChargeUnit(cpStartAddress.ToString(System.Globalization.CultureInfo.InvariantCulture), fdiBlockList[0].Value);
                packedImage = new MemoryImage();
                packedImage.AddItem(fmUnit);
                return packedImage;               
            }

            // The FDI is sized from blockNumber and blockSize. It and the pack are disposed when
            // the using blocks end, which is after the raw stream has been charged into the flash
            // unit.
            using (IFDI fdiInstance = FDIEntity.CreateFDI(blockNumber, blockSize, 32, srcByteOrder, srcFdiVer))
            {
                using (ICodeplugFDIPack fdiPack = CodeplugFDIFactory.CreateCodeplugFDIPack(fdiInstance))
                {
                    // cpRawSize is passed to the pack's writer along with the blocks, and the
                    // resulting container bytes are then read from FDIRawStream.
                    fdiPack.WriteCodeplug(fdiBlockList, cpRawSize);

                    FlashMemoryUnit fmUnit = new FlashMemoryUnit();
                    fmUnit.ChargeUnit(cpStartAddress.ToString(System.Globalization.CultureInfo.InvariantCulture), fdiInstance.FDIRawStream);

                    packedImage = new MemoryImage();
                    packedImage.AddItem(fmUnit);
                    return packedImage;
                }
            }
        }
        public static List<KeyValuePair<ushort, byte[]>> Unpack(MemoryImage image,
                                        Pritatro.Common.Communication.TetraUtility.FDIVersion fdiVersion,
                                        Pritatro.Common.Communication.TetraUtility.ByteOrder byteOrder)
        {
            List<KeyValuePair<ushort, byte[]>> cpBlockList = null;
            Pritatro.Common.Communication.TetraUtility.ByteOrder srcByteOrder = Pritatro.Common.Communication.TetraUtility.ByteOrder.BigEndian;
            Pritatro.Common.Communication.TetraUtility.FDIVersion srcFdiVer = Pritatro.Common.Communication.TetraUtility.FDIVersion.FDIV5;

            if (byteOrder == Pritatro.Common.Communication.TetraUtility.ByteOrder.LittleEndian)
                srcByteOrder = Pritatro.Common.Communication.TetraUtility.ByteOrder.LittleEndian;
            if (fdiVersion == Pritatro.Common.Communication.TetraUtility.FDIVersion.TETRAFDIV3)
                srcFdiVer = Pritatro.Common.Communication.TetraUtility.FDIVersion.FDIV3V4;
            // Only the first unit of the image is read, and it is always parsed as an FDI; there
            // is no counterpart to the raw single-block branch of Pack.
            byte[] fdiRawData = image[0].Data;
            using (IFDI fdiInstance = FDIEntity.CreateFDI(fdiRawData, srcFdiVer, srcByteOrder))
            {
                using (ICodeplugFDIPack fdiPack = CodeplugFDIFactory.CreateCodeplugFDIPack(fdiInstance))
                {
                    cpBlockList = fdiPack.GetCodeplugBlockDataSet();
                }
            }
            return cpBlockList;
        }
    }
}
