#region Using Directives

using System.Collections.Generic;

using Pritatro.Common.Communication.CommonUtil;

using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Communication.Pba;

#endregion

namespace Pritatro.Common.Communication.IshHandler
{
    /// <summary>
    /// Partition IDs here are bytes, while the file operations in IRadioCommand take UInt16
    /// partition IDs.
    /// </summary>
    public interface IIshHandler
    {
        #region Properties
        /// <summary>
        /// communication packet size, the maximum length of transfer data
        /// </summary>
        int MaxPacketSize { get; set; }
        #endregion

        /// <summary>
        /// read the ish item type list by partition id
        /// </summary>
        /// <param name="partition">partition id</param>
        /// <returns>ish type list</returns>
        /// <exception cref="CommonCommunicationError.CommonCommunicationException">
        /// Thrown when Link does not return a success errcode or the returned results are not correct
        /// </exception>
        List<ushort> ReadIshTypeSet(byte partition);

        /// <summary>
        /// Paged form: asks for at most typeCount types starting at offset, and returns the raw
        /// reply instead of a flattened list.
        /// </summary>
        RcmpReadIshTypeSet ReadIshTypeSet(byte partition, ushort typeCount, ushort offset);

        /// <summary>
        /// Reads the ish item list of a specific partition
        /// </summary>
        /// <param name="partition">partition id</param>
        /// <returns>ish item list</returns>
        /// <exception cref="CommonCommunicationError.CommonCommunicationException">
        /// Thrown when Link does not return a success errcode or the returned results are not correct
        /// </exception>
        List<IshHeader> ReadIshTypeIdPairSet(byte partition, IProgressIndicator progressIndicator);
        /// <summary>
        /// Same as the overload above, but only the listed types are queried.
        /// </summary>
        List<IshHeader> ReadIshTypeIdPairSet(byte partition, ushort[] types, IProgressIndicator progressIndicator);


        /// <summary>
        /// to read matched ishItems which the type is in typesFilter collection
        /// </summary>
        /// <param name="partition"></param>
        /// <param name="typesFilter"></param>
        IshItemCollection ReadIshPartion(byte partition, IProgressIndicator progressIndicator, List<ushort> typesFilter=null, List<ushort> skippedIshTypes = null);
        /// <summary>
        /// Adds results to the caller's ishItems instead of returning a new collection. Null
        /// filters mean no filtering or skipping.
        /// </summary>
        void ReadIshPartions(IshItemCollection ishItems, byte[] partitions, IProgressIndicator progressIndicator, List<ushort> typesFilter = null, List<ushort> skippedIshTypes = null);
        IshItemCollection ReadCodeplug(byte[] partitions, IProgressIndicator progressIndicator, List<ushort> typesFilter = null);
        IshItemCollection ReadIshItems(IEnumerable<IshHeader> ishHeaders, IProgressIndicator progressIndicator);
        /// <summary>
        /// Returns nothing; whatever could be read is added to ishItems.
        /// </summary>
        void TryReadIshItems(IshItemCollection ishItems, List<IshHeader> ishHeadersToQuest, IProgressIndicator progressIndicator);

        /// <summary>
        /// typesFilter defaults to null, and types is a List here rather than the array the
        /// non-bundled overload takes.
        /// </summary>
        List<IshHeader> BundleReadIshTypeIdPairSet(byte partition, List<ushort> types, IProgressIndicator progressIndicator, List<ushort> typesFilter = null);
        void BundleSendMessages(List<RcmpBaseMessage> rcmpMessages, IProgressIndicator progressIndicator);
        void ReorgIshPartition(List<byte> partitionList);
        /// <summary>
        /// WriteToDual defaults to false, so callers must opt in to writing the second board.
        /// </summary>
        void WriteIshItems(IshItemCollection writeItems, IProgressIndicator progressIndicator, bool WriteToDual = false);
        void DeleteIshItem(List<IshHeader> ishHeaderList, IProgressIndicator progressIndicator);
    }
}
