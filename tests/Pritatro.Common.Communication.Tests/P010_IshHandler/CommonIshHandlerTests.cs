/*
 * Exercises CommonIshHandler over a RadioLink whose maximum packet size is 128 bytes, so items,
 * type lists and ID lists larger than a packet must be split. Each test writes an
 * IshItemCollection, then reads, queries or deletes items by IshHeader and compares the results
 * with what was written. Content makes each item's bytes differ by its seed.
 */
using System.Collections.Generic;
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P010_IshHandler
{
    public class CommonIshHandlerTests
    {
        private static byte[] Content(int length, int seed)
        {
            // The byte cast wraps: for example, i = 40 with seed 3 gives 283, which is stored as
            // 27.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();
        }

        [Fact]
        public void IshItemsAreWrittenReadBackAndDeleted()
        {
            using (var link = new RadioLink(128))
            {
                var written = new IshItemCollection();
                written.AddItem(1, 0x20, 1, 4, Content(4, 1));
                written.AddItem(1, 0x20, 2, 4, Content(4, 2));
                // Larger than a packet: written and read in chunks.
                written.AddItem(1, 0x21, 7, 300, Content(300, 3));
                link.Ish.WriteIshItems(written, null);

                IshItemCollection read = link.Ish.ReadIshItems(written.Headers.ToList(), null);
                Assert.Equal(3, read.Count);
                foreach (var pair in written)
                {
                    Assert.Equal(pair.Value.Data, read[pair.Key].Data);
                }

                link.Ish.DeleteIshItem(new List<IshHeader> { new IshHeader(1, 0x20, 1), new IshHeader(1, 0x20, 2) }, null);

                // After the delete, the codeplug read for 1 lists only the (1, 0x21, 7) item.
                // Reading a deleted header must fail with RcmpReadSelectCodeplugFailed instead of
                // returning nothing.
                IshItemCollection left = link.Ish.ReadCodeplug(new byte[] { 1 }, null);
                Assert.Equal(new[] { new IshHeader(1, 0x21, 7) }, left.Headers);
                var missing = Assert.Throws<CommonCommunicationException>(() => link.Ish.ReadIshItems(new[] { new IshHeader(1, 0x20, 1) }, null));
                Assert.Equal((int)CommonCommunicationErrorCode.RcmpReadSelectCodeplugFailed, missing.ErrorCode);
            }
        }

        [Fact]
        public void OneTypeInTwoPartitionsIsQueriedAndDeletedPerPartition()
        {
            using (var link = new RadioLink(128))
            {
                var written = new IshItemCollection();
                written.AddItem(1, 0x20, 1, 4, Content(4, 1));
                written.AddItem(2, 0x20, 1, 4, Content(4, 2));
                written.AddItem(2, 0x20, 2, 4, Content(4, 3));
                written.AddItem(2, 0x20, 5, 4, Content(4, 4));
                link.Ish.WriteIshItems(written, null);

                var found = new IshItemCollection();
                // Both headers are found, although they share type 0x20 in different partitions.
                link.Ish.TryReadIshItems(found, new List<IshHeader> { new IshHeader(1, 0x20, 1), new IshHeader(2, 0x20, 5) }, null);
                Assert.Equal(2, found.Count);

                link.Ish.DeleteIshItem(new List<IshHeader> { new IshHeader(1, 0x20, 1), new IshHeader(2, 0x20, 2) }, null);
                // (2, 0x20, 1) survives the delete of (1, 0x20, 1): a delete in one partition
                // leaves the same type and ID in another partition untouched.
                Assert.Equal(new[] { new IshHeader(2, 0x20, 1), new IshHeader(2, 0x20, 5) }, link.Ish.ReadIshPartion(2, null).Headers);
            }
        }

        [Fact]
        public void APartitionIsReadInPagesLargerThanOnePacket()
        {
            using (var link = new RadioLink(128))
            {
                // 70 types and 130 IDs of one type: more than one page of types and of IDs.
                var written = new IshItemCollection();
                // Type 1 gets ID 0 from this loop and IDs 1 to 130 from the next loop, 131 items
                // in all; the whole set is 200 items over 70 types.
                for (ushort type = 1; type <= 70; type++)
                {
                    written.AddItem(2, type, 0, 3, Content(3, type));
                }
                for (ushort id = 1; id <= 130; id++)
                {
                    written.AddItem(2, 1, id, 2, Content(2, id));
                }
                link.Ish.WriteIshItems(written, null);

                Assert.Equal(70, link.Ish.ReadIshTypeSet(2).Count);
                IshItemCollection read = link.Ish.ReadIshPartion(2, null);
                Assert.Equal(written.Count, read.Count);
                foreach (var pair in written)
                {
                    Assert.Equal(pair.Value.Data, read[pair.Key].Data);
                }
            }
        }
    }
}
