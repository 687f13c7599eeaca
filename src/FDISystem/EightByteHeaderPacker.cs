using System.Collections.Generic;
using Pritatro.Common.Communication.TetraUtility;

namespace FDISystem
{
    /// <summary>
    /// The packer of FDI version 5 areas, whose units carry 8-byte headers: the blocks are broken
    /// into units, the units spread over all blocks but the last (the spare), and written with
    /// their headers (layout in CodeplugFDILayout).
    /// </summary>
    internal sealed partial class EightByteHeaderPacker
    {
        private IFDI fdi;

        internal EightByteHeaderPacker(IFDI fdi)
        {
            this.fdi = fdi;
        }

        public void WriteCodeplug(List<KeyValuePair<ushort, byte[]>> codeplugBlocks, uint codeplugSize)
        {
            List<byte[]> units = CodeplugFDILayout.FillUnitHeaders(BreakdownCodeplugBlock(codeplugBlocks.ToArray()), UnitHeaderSize, fdi.ByteOrder);
            CodeplugFDILayout.WriteBlocks(fdi, units, DistributeUnites(units, codeplugSize));
        }

        public List<KeyValuePair<ushort, byte[]>> GetCodeplugBlockDataSet()
        {
            return CodeplugFDILayout.ReadBlocks(fdi, UnitHeaderSize, FDIVersion.FDIV5);
        }

        public void Dispose()
        {
            fdi = null;
        }
    }
}
