/*
 * Declares a message that writes its command bytes and decodes its reply bytes.
 */
namespace Pritatro.Common.Communication
{
    public interface IMessage
    {
        int ReadTimeout { get; set; }

        bool hasReply { get; set; }

        int BuildCommandMessage(byte[] sendBuffer);

        void DecodeReplyMessage(byte[] replyBuffer, int offset, int length);
    }
}
