using System;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// One RP (radio programming protocol) exchange with a Tetra radio over the pipe it is given:
    /// ExecuteMessage sends the request, reads the reply and hands its data to the message. The
    /// code names no frame layout, so a plain one is used:
    /// <code>
    /// request: 52 | message ID | length (2) | data | check
    /// reply:   52 | message ID + 0x80 | length (2) | result | data | check
    /// </code>
    /// The check byte is 0xFF less the low byte of the sum of all other bytes; numbers are
    /// big-endian. Result 0 is success; the other results are listed with ResultCodes.
    /// </summary>
    public abstract class RpMessage : IDisposable
    {
        public const byte SyncByte = 0x52;
        public const byte ReplyFlag = 0x80;

        /// <summary>
        /// The reply results after 0 (success), in order from 1: rejected, bad battery,
        /// emergency, invalid ID, invalid ID format, invalid mode, unsupported protocol, a request
        /// the radio could not read.
        /// </summary>
        private static readonly TetraMsgOpResult[] ResultCodes =
        {
            TetraMsgOpResult.RP_MSG_REJECTED,
            TetraMsgOpResult.RP_REJCT_BAD_BATTERY,
            TetraMsgOpResult.RP_REJCT_RP_EMERGENCY,
            TetraMsgOpResult.RP_INVALID_ID,
            TetraMsgOpResult.RP_INVALID_ID_FORMAT,
            TetraMsgOpResult.RP_INVALID_MODE,
            TetraMsgOpResult.RP_UNSUPPORTED_PROTOCOL,
            TetraMsgOpResult.RP_WRONG_PARAMETER
        };

        protected RpMessage(ICommunicationPipe pipe)
        {
            Pipe = pipe;
            OperationResult = TetraMsgOpResult.Undefined;
        }

        public TetraMsgOpResult OperationResult { get; protected set; }

        /// <summary>
        /// The data of the last reply, after its result byte.
        /// </summary>
        public byte[] RawData { get; private set; }

        protected ICommunicationPipe Pipe { get; private set; }

        protected abstract byte MessageId { get; }

        protected virtual int ReplyTimeout
        {
            get { return TetraCommConstants.DEFAULT_TIMEOUT; }
        }

        protected virtual byte[] BuildData()
        {
            return new byte[0];
        }

        /// <summary>
        /// Takes the reply's data; false when it is not what the request expects.
        /// </summary>
        protected virtual bool ParseReply(byte[] data)
        {
            return true;
        }

        public void ExecuteMessage()
        {
            if (Pipe == null)
            {
                OperationResult = TetraMsgOpResult.RP_NONE_COMM_PIPE;
                return;
            }

            byte[] data = BuildData();
            byte[] frame = new byte[data.Length + 5];
            frame[0] = SyncByte;
            frame[1] = MessageId;
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Array.Copy(data, 0, frame, 4, data.Length);
            frame[frame.Length - 1] = Check(frame, frame.Length - 1);
            try
            {
                Pipe.SendData(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                OperationResult = TetraMsgOpResult.RP_WRITE_COMM_ERROR;
                return;
            }

            OperationResult = ReadReply();
        }

        private TetraMsgOpResult ReadReply()
        {
            byte[] header = new byte[4];
            int read = Receive(header);
            if (read <= 0)
            {
                return read == 0 ? TetraMsgOpResult.RP_READ_TIMEOUT : TetraMsgOpResult.RP_READ_COMM_ERROR;
            }
            if (header[0] != SyncByte || header[1] != (byte)(MessageId | ReplyFlag))
            {
                return TetraMsgOpResult.RP_RECEIVED_UNEXPECTED_INDICATION;
            }

            int length = header[2] << 8 | header[3];
            byte[] rest = new byte[length + 1];
            read = Receive(rest);
            if (read <= 0)
            {
                return read == 0 ? TetraMsgOpResult.RP_READ_TIMEOUT : TetraMsgOpResult.RP_READ_COMM_ERROR;
            }

            byte[] frame = new byte[header.Length + rest.Length];
            Array.Copy(header, frame, header.Length);
            Array.Copy(rest, 0, frame, header.Length, rest.Length);
            if (length == 0 || frame[frame.Length - 1] != Check(frame, frame.Length - 1))
            {
                return TetraMsgOpResult.RP_MSG_WRONG_FORMAT;
            }

            byte result = rest[0];
            if (result != 0)
            {
                return result <= ResultCodes.Length ? ResultCodes[result - 1] : TetraMsgOpResult.RP_RECEIVE_MESSAGE_ERROR;
            }

            RawData = new byte[length - 1];
            Array.Copy(rest, 1, RawData, 0, RawData.Length);
            return ParseReply(RawData) ? TetraMsgOpResult.RP_SUCCESS : TetraMsgOpResult.RP_MSG_WRONG_FORMAT;
        }

        private int Receive(byte[] buffer)
        {
            try
            {
                return Pipe.ReceiveData(buffer, 0, ReplyTimeout, buffer.Length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static byte Check(byte[] frame, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += frame[i];
            }
            return (byte)(0xFF - (sum & 0xFF));
        }

        public void Dispose()
        {
            Pipe = null;
        }
    }
}
