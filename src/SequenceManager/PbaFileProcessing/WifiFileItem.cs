/*
 * Pairs a file name with a local file path, and has no behavior.
 */
namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    internal class WifiFileItem
    {
        internal string FileName { get; set; }

        internal string LocalFilePath { get; set; }

    }
}
