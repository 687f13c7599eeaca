/*
 * Overrides resource-record parsing with an empty method, leaving the offset and all record lists
 * unchanged.
 */
namespace Pritatro.Common.Communication.Message
{
    public class PCRDnsResponseMessage : DnsResponseMessage
    {
        protected override void ResolveResourceRecord(byte[] bytes, ref int ind, int recordType)
        {
            
        }
    }
}
