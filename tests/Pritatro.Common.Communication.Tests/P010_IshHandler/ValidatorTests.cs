/*
 * Checks Validator against an item written to the radio through RadioLink. GetValidateItemsToRead
 * turns validation fields into headers to read, and TryReadIshItems fetches those items.
 * ValidateFields then compares the chosen bits and throws the field's ErrorCodeToThrow on a
 * mismatch.
 */
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P010_IshHandler
{
    public class ValidatorTests
    {
        [Fact]
        public void FieldsAreComparedBitByBitWithTheItemsReadFromTheRadio()
        {
            using (var link = new RadioLink(256))
            {
                var radioItems = new IshItemCollection();
                radioItems.AddItem(1, 0x30, 2, 3, new byte[] { 0xA5, 0x3C, 0xFF });
                link.Ish.WriteIshItems(radioItems, null);

                // Bits 4..11 (0x5 then 0x3): only those bits count, the others differ.
                var field = new ValidationField { PartitionID = 1, BlockType = 0x30, BlockID = 2, OffsetInBits = 4, LengthInBits = 8, Content = new byte[] { 0x05, 0x30 } };
                // Bits 12..15 of the item are 0xC, the low half of 0x3C. This field expects 0xD,
                // so it fails with 4711.
                var wrong = new ValidationField { PartitionID = 1, BlockType = 0x30, BlockID = 2, OffsetInBits = 12, LengthInBits = 4, Content = new byte[] { 0x0D }, ErrorCodeToThrow = 4711 };
                // Type 0x31 is never written; BypassMissing lets this field pass when its item is
                // absent.
                var absent = new ValidationField { PartitionID = 1, BlockType = 0x31, BlockID = 0, OffsetInBits = 0, LengthInBits = 8, Content = new byte[] { 1 }, BypassMissing = true };

                var headers = Validator.GetValidateItemsToRead(new[] { field, wrong, absent });
                // field and wrong name the same item, so its header is read only once: three
                // fields give two headers.
                Assert.Equal(2, headers.Count());
                IshItemCollection read = new IshItemCollection();
                link.Ish.TryReadIshItems(read, headers.ToList(), null);

                Validator.ValidateFields(new[] { field, absent }, read);
                var failure = Assert.Throws<CommonCommunicationException>(() => Validator.ValidateFields(new[] { wrong }, read));
                Assert.Equal(4711, failure.ErrorCode);
            }
        }
    }
}
