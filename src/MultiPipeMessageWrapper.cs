/*
 * Tags a message with the ID of the executor that should run it and passes each message member
 * straight through, so setting ReadTimeout or hasReply on the wrapper changes the wrapped message
 * itself.
 */
namespace Pritatro.Common.Communication
{
    /// <summary>
    /// A message for the executor registered under ExecutorID in a MultiPipeMessageExecutor; the
    /// message members are the wrapped message's.
    /// </summary>
    public class MultiPipeMessageWrapper : IMessage
    {
        public MultiPipeMessageWrapper(int executorID, IMessage message)
        {
            ExecutorID = executorID;
            Message = message;
        }

        public int ExecutorID { get; private set; }

        public IMessage Message { get; private set; }

        public int ReadTimeout
        {
            get { return Message.ReadTimeout; }
            set { Message.ReadTimeout = value; }
        }

        public bool hasReply
        {
            get { return Message.hasReply; }
            set { Message.hasReply = value; }
        }

        /// <summary>
        /// Returns the count the wrapped message builds into sendBuffer; the wrapper adds no bytes,
        /// so the executor ID is not part of the command.
        /// </summary>
        public int BuildCommandMessage(byte[] sendBuffer)
        {
            return Message.BuildCommandMessage(sendBuffer);
        }

        public void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            Message.DecodeReplyMessage(replyBuffer, offset, length);
        }
    }
}
