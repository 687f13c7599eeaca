using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The input and output of the FlashRegionOperation command of Gemstone radios: back up the
    /// region of RegionType to a file (whose path comes back in FilePathForOperation), or write
    /// the file at FilePathForOperation back. OperationResult and ErrorReason tell how it went.
    /// </summary>
    [Serializable]
    public class FlashRegionOperation
    {
        public FlashOperationType OperationType { get; set; }

        public GemstoneFlashType RegionType { get; set; }

        public string FilePathForOperation { get; set; }

        public bool OperationResult { get; set; }

        public CommRC ErrorReason { get; set; }
    }
}
