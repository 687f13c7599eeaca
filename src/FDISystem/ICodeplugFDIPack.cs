using System;
using System.Collections.Generic;

namespace FDISystem
{
    /// <summary>
    /// Packs a codeplug's blocks (ID and payload) into an FDI area and reads them back.
    /// </summary>
    public interface ICodeplugFDIPack : IDisposable
    {
        /// <summary>
        /// Lays the blocks out in the area; codeplugSize is the sum of their payload sizes.
        /// </summary>
        void WriteCodeplug(List<KeyValuePair<ushort, byte[]>> codeplugBlocks, uint codeplugSize);

        /// <summary>
        /// The blocks the area holds, in the order they were written.
        /// </summary>
        List<KeyValuePair<ushort, byte[]>> GetCodeplugBlockDataSet();
    }
}
