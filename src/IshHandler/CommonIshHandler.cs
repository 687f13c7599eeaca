/*
 * Reads, writes and deletes ISH items addressed by partition, type and ID through an
 * IMessageExecutor, and sizes every request from the packet size. A partition read runs in stages:
 * its type set, then each type's ID set, then each item's size, then the item content in chunks.
 * Bundled stages build request lists and hand them to BundleSendMessages, which packs them into
 * super bundles below the packet size; results are then read back from the same request objects.
 * ReadIshTypeSet and ReadIshIdSet instead send one request at a time and page by offset. Progress
 * is shared between stages through IteratedProgressIndicator fractions.
 */
using CommonCommunicationError;
using GeneralError;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritatro.Common.Communication.IshHandler
{
    public class CommonIshHandler : IIshHandler
    {
        public CommonIshHandler(IMessageExecutor rcmpWrapper, int maxPacketSize)
        {
            if(rcmpWrapper == null)
            {
                throw new GeneralException(GeneralErrorCode.NullParameter);
            }
            if(maxPacketSize<=0)
            {
                throw new GeneralException(GeneralErrorCode.InvalidParameter);
            }
            m_RcmpWrapper = rcmpWrapper;
            m_MaxPacketSize = maxPacketSize;
        }

        /// <summary>
        /// The setter has no positive check like the constructor's, and every later size
        /// computation (paging, write chunks, read chunks, bundle packing) uses the value current
        /// at call time.
        /// </summary>
        public int MaxPacketSize
        {
            get { return m_MaxPacketSize; }
            set { m_MaxPacketSize = value; }
        }

        /// <summary>
        /// Sorts the caller's list in place, then merges headers into ID ranges. For example, IDs
        /// 3, 4 and 6 of one type and partition become two delete requests, 3–4 and 6–6. Merging
        /// only happens between neighbours in IshHeader's own sort order.
        /// </summary>
        public void DeleteIshItem(List<CommonUtil.IshHeader> ishHeaderList, IProgressIndicator progressIndicator)
        {
            ishHeaderList.Sort();
            List<RcmpBaseMessage> deleteIshMessages = new List<RcmpBaseMessage>();
            RcmpDeleteIshIDs lastDeleteIshIDs = null;
            byte lastPartition = 0;
            foreach (CommonUtil.IshHeader ishHeader in ishHeaderList)
            {
                // A run only extends when the type matches and the ID is exactly one past the
                // current end, within the same partition.
                if (lastDeleteIshIDs != null && lastPartition == ishHeader.PartitionNumber && lastDeleteIshIDs.IshType == ishHeader.IshType && lastDeleteIshIDs.EndID + 1 == ishHeader.IshID)
                {
                    lastDeleteIshIDs.EndID = ishHeader.IshID;
                }
                else
                {
                    // A new range starts and ends at this ID and is added to the list at once;
                    // later matches widen it through EndID on the same object.
                    lastDeleteIshIDs = new RcmpDeleteIshIDs(ishHeader.PartitionNumber, ishHeader.IshType, ishHeader.IshID, ishHeader.IshID);
                    lastPartition = ishHeader.PartitionNumber;
                    deleteIshMessages.Add(lastDeleteIshIDs);
                }
            }
            BundleSendMessages(deleteIshMessages, progressIndicator);
        }

        #region write functions
        /// <summary>
        /// Every item is split into write requests first, then all are packed and sent together;
        /// WriteToDual is passed unchanged into every request.
        /// </summary>
        public void WriteIshItems(CommonUtil.IshItemCollection writeItems, IProgressIndicator progressIndicator, bool WriteToDual=false)
        {
            List<RcmpBaseMessage> writeIshMessages = GenerateBundleWriteIshItemsMessages(writeItems,WriteToDual);
            BundleSendMessages(writeIshMessages, progressIndicator);
        }

        /// <summary>
        /// Returns a fresh collection filled from all listed partitions, with typesFilter handled
        /// as in BundleReadIshTypeIdPairSet.
        /// </summary>
        public CommonUtil.IshItemCollection ReadCodeplug(byte[] partitions, IProgressIndicator progressIndicator, List<ushort> typesFilter = null)
        {
            CommonUtil.IshItemCollection ishItems = new CommonUtil.IshItemCollection();
            ReadIshPartions(ishItems, partitions, progressIndicator, typesFilter);
            return ishItems;
        }

        #endregion

        #region read functions
        /// <summary>
        /// Each partition gets an equal share of the progress (three partitions get a third each).
        /// All results land in the one collection passed in, so items from earlier partitions stay
        /// in it.
        /// </summary>
        public void ReadIshPartions(CommonUtil.IshItemCollection ishItems, byte[] partitions, IProgressIndicator progressIndicator, List<ushort> typesFilter = null, List<ushort> skippedIshTypes = null)
        {
            double partitionProgress = 1.0 / partitions.Length;
            foreach (byte partition in partitions)
            {
                ReadIshPartion(ishItems, partition, new IteratedProgressIndicator(progressIndicator, partitionProgress), typesFilter, skippedIshTypes);
            }
        }
        public CommonUtil.IshItemCollection ReadIshPartion(byte partition, IProgressIndicator progressIndicator, List<ushort> typesFilter = null, List<ushort> skippedIshTypes = null)
        {
            CommonUtil.IshItemCollection ishItems = new CommonUtil.IshItemCollection();
            ReadIshPartion(ishItems, partition, progressIndicator, typesFilter, skippedIshTypes);
            return ishItems;
        }
        /// <summary>
        /// Headers whose ID is ushort.MaxValue are first expanded to every ID of that type before
        /// the items are read.
        /// </summary>
        public CommonUtil.IshItemCollection ReadIshItems(IEnumerable<CommonUtil.IshHeader> ishHeaders, IProgressIndicator progressIndicator)
        {
            CommonUtil.IshItemCollection ishItems = new CommonUtil.IshItemCollection();
            ishHeaders = GetRealIshHeaders(ishHeaders);
            BundleReadIshItems(ishItems, ishHeaders, progressIndicator);
            return ishItems;
        }

        /// <summary>
        /// An ID of ushort.MaxValue acts as a wildcard and is replaced by one header per ID that
        /// ReadIshIdSet returns for the same partition and type. Every other header passes through
        /// in its original order.
        /// </summary>
        List<CommonUtil.IshHeader> GetRealIshHeaders(IEnumerable<CommonUtil.IshHeader> ishHeaders)
        {
            List<CommonUtil.IshHeader> ret = new List<CommonUtil.IshHeader>();
            foreach(CommonUtil.IshHeader ishHeader in ishHeaders)
            {
                if(ishHeader.IshID==ushort.MaxValue)
                {
                    foreach (ushort id in ReadIshIdSet(ishHeader.PartitionNumber, ishHeader.IshType))
                    {
                        ret.Add(new CommonUtil.IshHeader(ishHeader.PartitionNumber, ishHeader.IshType, id));
                    }
                }
                else 
                {
                    ret.Add(ishHeader);
                }
            }
            return ret;
        }

        /// <summary>
        /// Keeps only headers whose type appears in the partition's type set and whose ID appears
        /// in that type's ID set, and silently drops the rest. It then reads the survivors in
        /// bundles into the given collection.
        /// </summary>
        public void TryReadIshItems(CommonUtil.IshItemCollection ishItems, List<CommonUtil.IshHeader> ishHeadersToQuest, IProgressIndicator progressIndicator)
        {
            List<CommonUtil.IshHeader> ishHeaders = new List<CommonUtil.IshHeader>(ishHeadersToQuest.Count);
            // Type sets are cached per partition and ID sets per partition and type, so each set
            // is read from the radio at most once.
            Dictionary<ushort, List<ushort>> existTypeSet = new Dictionary<ushort, List<ushort>>();
            // This cache is keyed by partition and type, so each partition has its own ID list.
            Dictionary<Tuple<byte, ushort>, List<ushort>> existIdSet = new Dictionary<Tuple<byte, ushort>, List<ushort>>();
            foreach (CommonUtil.IshHeader ishHeader in ishHeadersToQuest)
            {
                if (!existTypeSet.ContainsKey(ishHeader.PartitionNumber))
                {
                    existTypeSet.Add(ishHeader.PartitionNumber, ReadIshTypeSet(ishHeader.PartitionNumber));
                }
                if (existTypeSet[ishHeader.PartitionNumber].Contains(ishHeader.IshType))
                {
                    Tuple<byte, ushort> idSetKey = Tuple.Create(ishHeader.PartitionNumber, ishHeader.IshType);
                    if (!existIdSet.ContainsKey(idSetKey))
                    {
                        existIdSet.Add(idSetKey, ReadIshIdSet(ishHeader.PartitionNumber, ishHeader.IshType));
                    }
                    if (existIdSet[idSetKey].Contains(ishHeader.IshID))
                    {
                        ishHeaders.Add(ishHeader);
                    }
                }
            }
            BundleReadIshItems(ishItems, ishHeaders, progressIndicator);
        }

        /// <summary>
        /// Reads ID sets one type at a time without bundling and advances the progress by
        /// 1/types.Length per type, so four types advance it by 0.25 each.
        /// </summary>
        public List<CommonUtil.IshHeader> ReadIshTypeIdPairSet(byte partition,ushort []types, IProgressIndicator progressIndicator)
        {
            List<CommonUtil.IshHeader> pairs = new List<CommonUtil.IshHeader>(types.Length);
            foreach (ushort type in types)
            {
                foreach (ushort id in ReadIshIdSet(partition, type))
                {
                    pairs.Add(new CommonUtil.IshHeader(partition, type, id));
                }
                if (progressIndicator != null)
                {
                    progressIndicator.IncreaseProcess(1.0 / types.Length);
                }
            }
            return pairs;
        }

        /// <summary>
        /// Without a filter, one bundled pass asks each type for a single ID to learn its total ID
        /// count (20% of the progress), and a second bundled pass fetches all IDs page by page
        /// (80%). With a filter, each type listed in typesFilter yields one header with ID 0 and no
        /// request. Other types are read one at a time through ReadIshIdSet, and that path never
        /// touches the progress indicator. The result is sorted in both cases.
        /// </summary>
        public List<CommonUtil.IshHeader> BundleReadIshTypeIdPairSet(byte partition, List<ushort> types, IProgressIndicator progressIndicator, List<ushort> typesFilter = null)
        {
            List<CommonUtil.IshHeader> pairs = new List<CommonUtil.IshHeader>();
            if (typesFilter == null)
            {
                List<RcmpBaseMessage> readIshTyesIdsCountMessages = BundleReadIshTypeIdsCount(partition, types, new IteratedProgressIndicator(progressIndicator, 0.2));
                pairs = BundleReadIshIds(readIshTyesIdsCountMessages, new IteratedProgressIndicator(progressIndicator, 0.8));
            }
            else
            {
                foreach (ushort type in types)
                {
                    if(typesFilter.Contains(type))
                    {
                        pairs.Add(new CommonUtil.IshHeader(partition, type, 0));
                    }
                    else
                    {
                        foreach (ushort id in ReadIshIdSet(partition, type))
                        {
                            pairs.Add(new CommonUtil.IshHeader(partition, type, id));
                        }
                    }
                }
            }
            pairs.Sort();
            return pairs;
        }

        public List<CommonUtil.IshHeader> ReadIshTypeIdPairSet(byte partition, IProgressIndicator progressIndicator)
		{
            List<ushort> types = ReadIshTypeSet(partition);
            return BundleReadIshTypeIdPairSet(partition, types, progressIndicator);
        }

        /// <summary>
        /// Pages through the type set, asking each time for as many two-byte types as fit after the
        /// request header. If the header size were 10, a packet size of 100 would give (100 - 12) /
        /// 2 = 44 types per page. The offset advances by the count actually returned until it
        /// reaches the reported total. A non-Ok reply or a total of zero throws.
        /// </summary>
        public List<ushort> ReadIshTypeSet(byte partition)
        {
            ushort typeCount = (ushort)((m_MaxPacketSize - (2 + RcmpReadIshTypeSet.HeaderSize)) / 2);
            ushort offset = 0;
            List<ushort> ret = new List<ushort>();
            RcmpReadIshTypeSet message;
            do
            {
                message = ReadIshTypeSet(partition, typeCount, offset);
                if (message.ReplyResult != RcmpReplyResult.Ok || message.TotalTypeCount == 0)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RcmpReadIshTypeSetFailed);
                }
                foreach (ushort type in message.Types)
                {
                    ret.Add(type);
                }
                offset += (ushort)message.Types.Length;
            } while (offset < message.TotalTypeCount);
            return ret;
        }
        #endregion

        #region bundle functions

        /// <summary>
        /// Packs requests into super bundles in list order and sends each bundle, then callers read
        /// the replies from their own request objects. Every request must implement
        /// ISuperBundlerMessage and is counted at its MaxMessageSize plus 2 bytes.
        /// </summary>
        public void BundleSendMessages(List<RcmpBaseMessage> rcmpMessages, IProgressIndicator progressIndicator)
        {
            int totalBundleMessageSize = 0;
            foreach (RcmpBaseMessage rcmpMessage in rcmpMessages)
            {
                totalBundleMessageSize += (rcmpMessage as ISuperBundlerMessage).MaxMessageSize + 2;
            }
            int emptySuperBundleSize = 2+XcmpSuperBundle.HeaderSize;
            List<XcmpSuperBundle> superBundles = new List<XcmpSuperBundle>();
            XcmpSuperBundle superBundle = new XcmpSuperBundle(true);
            superBundles.Add(superBundle);
            int currentSuperBundleSize = emptySuperBundleSize;
            foreach (RcmpBaseMessage rcmpMessage in rcmpMessages)
            {
                int currentMessageSize = (rcmpMessage as ISuperBundlerMessage).MaxMessageSize + 2;
                // A new bundle opens when adding the request would reach or pass the packet size.
                // Example: with packet size 100, empty bundle size 10 and requests counted at 42,
                // the first two bring the size to 52 and 94, and the third would make 136, so it
                // starts a second bundle at 52.
                if (currentSuperBundleSize + currentMessageSize >= m_MaxPacketSize)
                {
                    superBundle = new XcmpSuperBundle(true);
                    superBundles.Add(superBundle);
                    currentSuperBundleSize = emptySuperBundleSize;
                }
                currentSuperBundleSize += currentMessageSize;
                superBundle.AddRcmpMessage(rcmpMessage);
            }

            foreach (XcmpSuperBundle tmpSuperBundle in superBundles)
            {
                // The first bundle stays empty when the list is empty or the first request alone
                // reaches the limit; empty bundles are skipped for sending but still count for
                // progress.
                if (tmpSuperBundle.ChildCount > 0)
                {
                    RcmpBaseMessage currentRcmpMessage;
                    // A bundle holding one request is sent as that bare request rather than
                    // wrapped.
                    if (tmpSuperBundle.ChildCount == 1)
                    {
                        currentRcmpMessage = tmpSuperBundle[0];
                        m_RcmpWrapper.SendAndReceiveMessage(currentRcmpMessage);
                    }
                    else
                    {
                        currentRcmpMessage = tmpSuperBundle;
                        m_RcmpWrapper.SendAndReceiveMessage(currentRcmpMessage);
                    }

                    // A Pending reply is passed over here and callers that read the results decide
                    // what it means. Any other non-Ok reply throws, so bundles after it are not
                    // sent.
                    if (currentRcmpMessage.ReplyResult == RcmpReplyResult.Pending)
                    {
                        continue;
                    }
                    else if (currentRcmpMessage.ReplyResult != RcmpReplyResult.Ok)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.RcmpReadSelectCodeplugFailed, currentRcmpMessage.ToString());
                    }
                }
                if (progressIndicator != null)
                {
                    progressIndicator.IncreaseProcess(1.0 / superBundles.Count);
                }
            }
        }

        /// <summary>
        /// Sends a reorganisation request with the Normal action for each partition in list order
        /// and stops at the first non-Ok reply, so the remaining partitions are not sent.
        /// </summary>
        public void ReorgIshPartition(List<byte> partitionList)
        {
            for (int i = 0; i < partitionList.Count; i++)
            {
                RcmpIshReorgControl message = new RcmpIshReorgControl(partitionList[i], (byte)RcmpIshReorgControl.Actions.Normal);
                m_RcmpWrapper.SendAndReceiveMessage(message);
                if (message.ReplyResult != RcmpReplyResult.Ok)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RcmpMessageInvalidOffsetOrLen);
                }
            }
        }

        #region private functions

        /// <summary>
        /// Splits each item into write requests of at most maxDataLengthInOneMessage bytes, which
        /// leaves room for both the super bundle and the write header in one packet. For example,
        /// 250 bytes with a limit of 100 gives offsets 0, 100 and 200 with lengths 100, 100 and 50,
        /// and each request carries the full ItemSize. Data must hold at least ItemSize bytes, or
        /// the copy throws.
        /// </summary>
        private List<RcmpBaseMessage> GenerateBundleWriteIshItemsMessages(CommonUtil.IshItemCollection writeItems, bool WriteToDual)
        {
            List<RcmpBaseMessage> ret = new List<RcmpBaseMessage>(writeItems.Count);

            UInt16 maxDataLengthInOneMessage = (UInt16)(m_MaxPacketSize - (2 + XcmpSuperBundle.HeaderSize) - (2 + RcmpWriteIshItem.HeaderSize));
            foreach (KeyValuePair<CommonUtil.IshHeader, CommonUtil.IshItem> pair in writeItems)
            {
                GeneralErrorHelper.CheckIfParameterIsNull(pair.Value.Data, GeneralErrorCode.NullParameter);
                if (pair.Value.ItemSize <= 0 || pair.Value.Data.Length == 0)
                {
                    throw new GeneralException(GeneralErrorCode.InvalidParameter);
                }
                UInt16 offset = 0;
                do

                {
                    UInt16 dataLength = (UInt16)(pair.Value.ItemSize - offset);
                    if (dataLength >= maxDataLengthInOneMessage)
                    {
                        dataLength = maxDataLengthInOneMessage;
                    }
                    byte[] data = new byte[dataLength];
                    Buffer.BlockCopy(pair.Value.Data, offset, data, 0, dataLength);
                    ret.Add(new RcmpWriteIshItem(pair.Key.PartitionNumber, pair.Key.IshType, pair.Key.IshID, dataLength, offset, (UInt16)pair.Value.ItemSize, data, WriteToDual));
                    offset += dataLength;
                } while (offset < pair.Value.ItemSize);
            }

            return ret;
        }

        /// <summary>
        /// Progress is split as 5% once the type set is read, 20% for the type and ID pairs, and
        /// the remaining 75% for the items. When progressIndicator is null, the 5% is not deducted,
        /// so the item stage is given 0.8.
        /// </summary>
        private void ReadIshPartion(CommonUtil.IshItemCollection ishItems, byte partition, IProgressIndicator progressIndicator, List<ushort> typesFilter, List<ushort> skippedIshTypes)
        {
            List<ushort> types = ReadIshTypeSet(partition);
            // Skipped types are removed before any ID or item request, so nothing of theirs is
            // read.
            if (skippedIshTypes?.Any()==true)
            {
                types.RemoveAll(t => skippedIshTypes.Contains(t));
            }
            double progress = 1;
            if (progressIndicator != null)
            {
                progressIndicator.IncreaseProcess(0.05);
                progress -= 0.05;
            }
            List<CommonUtil.IshHeader> ishHeaders = BundleReadIshTypeIdPairSet(partition, types, new IteratedProgressIndicator(progressIndicator, 0.2), typesFilter);
            progress -= 0.2;
            BundleReadIshItems(ishItems, ishHeaders, new IteratedProgressIndicator(progressIndicator, progress));
        }

        /// <summary>
        /// Asks for zero bytes at offset zero of each item; the replies carry each ItemSize, which
        /// the content pass uses to plan its chunks.
        /// </summary>
        private List<RcmpBaseMessage> BundleReadIshItemsSize(IEnumerable<CommonUtil.IshHeader> ishHeaders, IProgressIndicator progressIndicator)
        {
            List<RcmpBaseMessage> messages = new List<RcmpBaseMessage>();
            foreach (CommonUtil.IshHeader ishHeader in ishHeaders)
            {
                messages.Add(new RcmpReadIshItem(ishHeader.PartitionNumber, ishHeader.IshType, ishHeader.IshID, 0, 0));
            }
            BundleSendMessages(messages, progressIndicator);
            return messages;
        }
        /// <summary>
        /// Plans chunked reads from the sizes learned in the first pass. An ItemSize of 250 with a
        /// limit of 100 gives reads of 100, 100 and 50 bytes at offsets 0, 100 and 200, in
        /// ascending order per item. An item reporting size 0 still gets one read of 0 bytes,
        /// because the do-while runs once.
        /// </summary>
        private List<RcmpBaseMessage> BundleReadIshItemsContent(List<RcmpBaseMessage> readIshItemsSizeMessages, IProgressIndicator progressIndicator)
        {
            List<RcmpBaseMessage> messages = new List<RcmpBaseMessage>(readIshItemsSizeMessages.Count);
            int maxDataLengthInOneMessage = (UInt16)(m_MaxPacketSize - (2 + XcmpSuperBundle.HeaderSize) - (2 + RcmpReadIshItem.HeaderSize));
            foreach (RcmpReadIshItem message in readIshItemsSizeMessages)
            {
                int offset = 0;
                do
                {
                    int sizeToGet = message.ItemSize - offset;
                    if (sizeToGet >= maxDataLengthInOneMessage)
                    {
                        sizeToGet = maxDataLengthInOneMessage;
                    }
                    messages.Add(new RcmpReadIshItem(message.LogicalPartition, message.IshType, message.IshID, (UInt16)sizeToGet, (UInt16)offset));
                    offset += sizeToGet;  
                } while (offset < message.ItemSize);
            }
            BundleSendMessages(messages, progressIndicator);
            return messages;
        }
        /// <summary>
        /// Reads items in two bundled passes, with 5% of the progress for sizes and 95% for
        /// content, then assembles the chunks into ishItems. Pending replies are skipped, and any
        /// other non-Ok reply throws.
        /// </summary>
        private void BundleReadIshItems(CommonUtil.IshItemCollection ishItems, IEnumerable<CommonUtil.IshHeader> ishHeaders, IProgressIndicator progressIndicator)
        {
            double progress = 1;
            List<RcmpBaseMessage> readIshItemsSizeMessages = BundleReadIshItemsSize(ishHeaders, new IteratedProgressIndicator(progressIndicator, 0.05));
            progress -= 0.05;
            List<RcmpBaseMessage> readIshItemsContentMessages = BundleReadIshItemsContent(readIshItemsSizeMessages, new IteratedProgressIndicator(progressIndicator, progress));
            foreach (RcmpReadIshItem message in readIshItemsContentMessages)
            {
                if(message.ReplyResult==RcmpReplyResult.Pending)
                {
                    continue;
                }
                if(message.ReplyResult!=RcmpReplyResult.Ok)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RcmpReadIshItemFailed);
                }
                CommonUtil.IshHeader ishHeader = new CommonUtil.IshHeader(message.LogicalPartition, message.IshType, message.IshID);
                // Chunks of one item come in ascending offset order, so the first creates the
                // item. Later chunks, and chunks for an item already in the collection, are copied
                // in at their Offset.
                if (ishItems.ContainsHeader(ishHeader))
                {
                    CommonUtil.IshItem ishItem = ishItems[ishHeader];
                    Buffer.BlockCopy(message.Data, 0, ishItem.Data, message.Offset, message.Data.Length);
                }
                else
                {
                    byte[] data=null;
                    // A first chunk that already holds the whole item is stored as is. Otherwise a
                    // buffer of ItemSize is allocated and the chunk is copied to its start,
                    // leaving room for the later chunks.
                    if(message.Data.Length>=message.ItemSize)
                    {
                        data =message.Data;
                    }
                    else
                    {
                        data = new byte[message.ItemSize];
                        Buffer.BlockCopy(message.Data, 0, data, 0, message.Data.Length);
                    }
                    ishItems.AddItem(message.LogicalPartition, message.IshType, message.IshID, message.ItemSize, data);
                }
            }
        }

        /// <summary>
        /// Each request asks for one ID at offset 0 only to learn the type's total ID count from
        /// the reply.
        /// </summary>
        private List<RcmpBaseMessage> BundleReadIshTypeIdsCount(byte partition, List<ushort> types, IProgressIndicator progressIndicator)
        {
            List<RcmpBaseMessage> messages = new List<RcmpBaseMessage>(types.Count);
            foreach (ushort type in types)
            {
                messages.Add(new RcmpReadIshIDSet(partition, type, 1, 0));
            }
            BundleSendMessages(messages, progressIndicator);
            return messages;
        }
        /// <summary>
        /// Pages each type's IDs from the totals of the first pass, with a page size that leaves
        /// room for the super bundle header. A total of 100 with a page of 40 gives requests at
        /// offsets 0, 40 and 80 for 40, 40 and 20 IDs. Here any non-Ok reply throws, Pending
        /// included.
        /// </summary>
        private List<CommonUtil.IshHeader> BundleReadIshIds(List<RcmpBaseMessage> readIshTyesIdsCountMessages, IProgressIndicator progressIndicator)
        {
            List<RcmpBaseMessage> messages = new List<RcmpBaseMessage>(readIshTyesIdsCountMessages.Count);
            ushort idCount = (ushort)((m_MaxPacketSize - (2 + XcmpSuperBundle.HeaderSize) - (2 + RcmpReadIshIDSet.HeaderSize)) / 2);
            foreach (RcmpReadIshIDSet message in readIshTyesIdsCountMessages)
            {
                ushort offset = 0;
                do
                {
                    ushort sizeToGet = (ushort)(message.TotalIdCount - offset);
                    if (sizeToGet >= idCount)
                    {
                        sizeToGet = idCount;
                    }
                    messages.Add(new RcmpReadIshIDSet(message.LogicalPartition, message.IshType, sizeToGet, offset));
                    offset += sizeToGet;
                } while (offset < message.TotalIdCount);
            }
            BundleSendMessages(messages, progressIndicator);
            List<CommonUtil.IshHeader> pairs = new List<CommonUtil.IshHeader>();
            foreach (RcmpReadIshIDSet message in messages)
            {
                if (message.ReplyResult != RcmpReplyResult.Ok)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RcmpReadIshIdSetFailed);
                }
                foreach (ushort id in message.IDs)
                {
                    pairs.Add(new CommonUtil.IshHeader(message.LogicalPartition, message.IshType, id));
                }
            }
            return pairs;
        }
        /// <summary>
        /// Requests are sent one at a time, so only the request's own header is subtracted from the
        /// packet size. A type whose total ID count is zero throws, as does any non-Ok reply.
        /// </summary>
        private List<ushort> ReadIshIdSet(byte partition, ushort type)
        {
            ushort offset = 0;
            ushort maxCount = (ushort)((m_MaxPacketSize - (2 + RcmpReadIshIDSet.HeaderSize)) / 2);
            List<ushort> ret = new List<ushort>();
            RcmpReadIshIDSet message;
            do
            {
                message = new RcmpReadIshIDSet(partition, type, maxCount, offset);
                m_RcmpWrapper.SendAndReceiveMessage(message);
                if (message.ReplyResult != RcmpReplyResult.Ok || message.TotalIdCount == 0)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.RcmpReadIshIdSetFailed);
                }
                ret.AddRange(message.IDs);
                offset += (ushort)message.IDs.Length;
            } while (offset < message.TotalIdCount);
            return ret;
        }
        #endregion
        #endregion

        #region fields
        /// <summary>
        /// Every request goes through this executor. SendAndReceiveMessage leaves the reply in the
        /// request object, which is where the code above reads ReplyResult and the data.
        /// </summary>
        private readonly IMessageExecutor m_RcmpWrapper;
        private int m_MaxPacketSize;
        #endregion

        /// <summary>
        /// Sends one type-set request and returns it without checking ReplyResult; the paging
        /// overload does that check.
        /// </summary>
        public RcmpReadIshTypeSet ReadIshTypeSet(byte partition, ushort typeCount, ushort offset)
        {
            RcmpReadIshTypeSet message = new RcmpReadIshTypeSet(partition, typeCount, offset);
            m_RcmpWrapper.SendAndReceiveMessage(message);
            return message;
        }
    }
}
