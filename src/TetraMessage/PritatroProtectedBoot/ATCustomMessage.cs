using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Sends a caller's own AT command as it is; ReplyStr holds the reply lines before the final
    /// result, one per line.
    /// </summary>
    public class ATCustomMessage : AtMessage
    {
        private readonly string _command;

        public ATCustomMessage(ICommunicationPipe pipe, string command)
            : base(pipe)
        {
            _command = (command ?? string.Empty).TrimEnd('\r', '\n');
        }

        public string ReplyStr { get; private set; } = string.Empty;

        protected override string Command
        {
            get { return _command; }
        }

        protected override bool ParseReply(List<string> lines)
        {
            ReplyStr = string.Join("\r\n", lines);
            return true;
        }
    }
}
