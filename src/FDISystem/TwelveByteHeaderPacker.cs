using System.Collections.Generic;
using Pritatro.Common.Communication.TetraUtility;

namespace FDISystem
{
    /// <summary>
    /// The packer of FDI version 3 and 4 areas, whose units carry 12-byte headers: the blocks are broken
    /// into units, the units spread over all blocks but the last (the spare), and written with
    /// their headers (layout in CodeplugFDILayout).
    /// </summary>
    internal sealed partial class TwelveByteHeaderPacker
    {
        private IFDI fdi;

        internal TwelveByteHeaderPacker(IFDI fdi)
        {
            this.fdi = fdi;
        }

        public void WriteCodeplug(List<KeyValuePair<ushort, byte[]>> codeplugBlocks, uint codeplugSize)
        {
            List<byte[]> units = CodeplugFDILayout.FillUnitHeaders(BreakdownCodeplugBlock(codeplugBlocks.ToArray()), UnitHeaderSizeV3_2, fdi.ByteOrder);
            CodeplugFDILayout.WriteBlocks(fdi, units, DistributeUnites(units, codeplugSize));
        }

        public List<KeyValuePair<ushort, byte[]>> GetCodeplugBlockDataSet()
        {
            return CodeplugFDILayout.ReadBlocks(fdi, UnitHeaderSizeV3_2, FDIVersion.FDIV3V4);
        }

        public void Dispose()
        {
            fdi = null;
        }
    }
}
