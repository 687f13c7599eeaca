using System.Collections;

namespace IshUpgradeUtility
{
    /// <summary>
    /// Reads a PCR radio's partition table (PSDT) and the ISH items of partition dumps.
    /// </summary>
    public interface IIshHelper
    {
        /// <summary>
        /// The start and end offset of the named partition in the PSDT S-record file.
        /// </summary>
        void ProcessPartition(string psdtFile, out ulong memoryPartStart, out ulong memoryPartEnd, string partName);

        /// <summary>
        /// Loads a partition dump (an S-record file) under the partition's name.
        /// </summary>
        void PutFileIntoIsh(string fileName, string partName, int partitionKind);

        /// <summary>
        /// The serial numbers held in the loaded security partition.
        /// </summary>
        ArrayList ReadSerialNumber();
    }
}
