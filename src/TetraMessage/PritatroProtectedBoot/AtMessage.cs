using System;
using System.Collections.Generic;
using System.Text;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// One AT command to a Tetra radio over the pipe it is given: ExecuteMessage sends the command
    /// line (ended by a carriage return), collects the reply lines up to the final result and
    /// hands them to the message. A final "OK" is success, "ERROR" a general error, and
    /// "+CME ERROR: n" the error n: 3 operation not allowed, 11 password required, 16 wrong
    /// password, 50 wrong parameter, 515 busy, 601 low battery, 602 in emergency (the radio's own
    /// commands and their replies are named with each message).
    /// </summary>
    public abstract class AtMessage : IDisposable
    {
        private static readonly Dictionary<int, TetraMsgOpResult> CmeErrors = new Dictionary<int, TetraMsgOpResult>
        {
            { 3, TetraMsgOpResult.AT_OPERATION_NOT_ALLOWED },
            { 11, TetraMsgOpResult.AT_PASSWORD_REQUIRED },
            { 16, TetraMsgOpResult.AT_WRONG_PASSWORD },
            { 50, TetraMsgOpResult.AT_WRONG_PARAMETER },
            { 515, TetraMsgOpResult.AT_DEVICE_BUSY },
            { 601, TetraMsgOpResult.AT_LOW_BATTERY },
            { 602, TetraMsgOpResult.AT_MS_IN_EMERGENCY }
        };

        private const int MaxLineLength = 4096;

        protected AtMessage(ICommunicationPipe pipe)
        {
            Pipe = pipe;
            OperationResult = TetraMsgOpResult.Undefined;
        }

        public TetraMsgOpResult OperationResult { get; protected set; }

        protected ICommunicationPipe Pipe { get; private set; }

        /// <summary>
        /// The command line, without its carriage return.
        /// </summary>
        protected abstract string Command { get; }

        protected virtual int ReplyTimeout
        {
            get { return TetraCommConstants.DEFAULT_TIMEOUT; }
        }

        /// <summary>
        /// Takes the reply lines before the final OK; false when they are not what the command
        /// expects.
        /// </summary>
        protected virtual bool ParseReply(List<string> lines)
        {
            return true;
        }

        /// <summary>
        /// The value of the first reply line "prefix: value", or null.
        /// </summary>
        protected static string ValueOf(List<string> lines, string prefix)
        {
            foreach (string line in lines)
            {
                if (line.StartsWith(prefix + ":", StringComparison.Ordinal))
                {
                    return line.Substring(prefix.Length + 1).Trim();
                }
            }
            return null;
        }

        public void ExecuteMessage()
        {
            if (Pipe == null)
            {
                OperationResult = TetraMsgOpResult.AT_NONE_COMM_PIPE;
                return;
            }

            string command = Command;
            byte[] request = Encoding.ASCII.GetBytes(command + "\r");
            try
            {
                Pipe.SendData(request, 0, request.Length);
            }
            catch (Exception)
            {
                OperationResult = TetraMsgOpResult.AT_WRITE_COMM_ERROR;
                return;
            }

            List<string> lines = new List<string>();
            while (true)
            {
                string line;
                TetraMsgOpResult readResult = ReadLine(out line);
                if (readResult != TetraMsgOpResult.AT_SUCCESS)
                {
                    OperationResult = readResult;
                    return;
                }
                if (line.Length == 0 || line == command)
                {
                    continue;
                }
                if (line == "OK")
                {
                    OperationResult = ParseReply(lines) ? TetraMsgOpResult.AT_SUCCESS : TetraMsgOpResult.AT_PARSE_REPLY_ERROR;
                    return;
                }
                if (line == "ERROR")
                {
                    OperationResult = TetraMsgOpResult.AT_GENERAL_ERROR;
                    return;
                }
                if (line.StartsWith("+CME ERROR:", StringComparison.Ordinal))
                {
                    int code;
                    TetraMsgOpResult error;
                    OperationResult = int.TryParse(line.Substring(11).Trim(), out code) && CmeErrors.TryGetValue(code, out error)
                        ? error : TetraMsgOpResult.AT_GENERAL_ERROR;
                    return;
                }
                lines.Add(line);
            }
        }

        private TetraMsgOpResult ReadLine(out string line)
        {
            StringBuilder text = new StringBuilder();
            byte[] one = new byte[1];
            line = string.Empty;
            while (text.Length < MaxLineLength)
            {
                int read;
                try
                {
                    read = Pipe.ReceiveData(one, 0, ReplyTimeout, 1);
                }
                catch (Exception)
                {
                    return TetraMsgOpResult.AT_RECEIVE_MESSAGE_ERROR;
                }
                if (read == 0)
                {
                    return TetraMsgOpResult.AT_READ_TIMEOUT;
                }
                if (read < 0)
                {
                    return TetraMsgOpResult.AT_RECEIVE_MESSAGE_ERROR;
                }
                if (one[0] == '\n')
                {
                    line = text.ToString().Trim();
                    return TetraMsgOpResult.AT_SUCCESS;
                }
                if (one[0] != '\r')
                {
                    text.Append((char)one[0]);
                }
            }
            return TetraMsgOpResult.AT_PARSE_REPLY_ERROR;
        }

        public void Dispose()
        {
            Pipe = null;
        }
    }
}
