using System;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// One SBEP exchange with a Tetra radio over the pipe it is given: ExecuteMessage sends the
    /// request frame, reads the reply frame and hands its payload to the message, and
    /// OperationResult tells how it went. The code names no frame layout, so a plain one is used:
    /// <code>
    /// request: A5 | opcode | length (2) | payload | check
    /// reply:   A5 | opcode | status | length (2) | payload | check
    /// </code>
    /// The check byte is 0xFF less the low byte of the sum of all other bytes of the frame. Reply
    /// status 0 is success, 1 the radio refused the request (NACK), 2 it does not know the opcode,
    /// 3 it could not read the request. Numbers are big-endian. Each message names its opcode.
    /// </summary>
    public abstract class SbepMessage
    {
        public const byte SyncByte = 0xA5;

        public const byte StatusSuccess = 0;
        public const byte StatusRefused = 1;
        public const byte StatusUnknownOpcode = 2;
        public const byte StatusBadRequest = 3;

        private const int ReplyHeaderSize = 5;

        protected SbepMessage(ICommunicationPipe pipe)
        {
            Pipe = pipe;
            OperationResult = TetraMsgOpResult.Undefined;
        }

        /// <summary>
        /// The outcome of the last ExecuteMessage; Undefined before the first.
        /// </summary>
        public TetraMsgOpResult OperationResult { get; protected set; }

        protected ICommunicationPipe Pipe { get; private set; }

        protected abstract byte Opcode { get; }

        /// <summary>
        /// How long the radio may take to answer, in milliseconds.
        /// </summary>
        protected virtual int ReplyTimeout
        {
            get { return TetraCommConstants.DEFAULT_TIMEOUT; }
        }

        /// <summary>
        /// The request's payload; none by default.
        /// </summary>
        protected virtual byte[] BuildPayload()
        {
            return new byte[0];
        }

        /// <summary>
        /// Takes the reply's payload; false when it is not what the request expects.
        /// </summary>
        protected virtual bool ParseReply(byte[] payload)
        {
            return true;
        }

        public void ExecuteMessage()
        {
            if (Pipe == null)
            {
                OperationResult = TetraMsgOpResult.SBEP_NONE_COMM_PIPE;
                return;
            }

            byte[] frame = BuildFrame(Opcode, BuildPayload());
            try
            {
                Pipe.SendData(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                OperationResult = TetraMsgOpResult.SBEP_SEND_MESSAGE_ERROR;
                return;
            }

            OperationResult = ReadReply();
        }

        private TetraMsgOpResult ReadReply()
        {
            byte[] header = new byte[ReplyHeaderSize];
            int read = Receive(header, ReplyHeaderSize);
            if (read == 0)
            {
                return TetraMsgOpResult.SBEP_TIMEOUT;
            }
            if (read < 0)
            {
                return TetraMsgOpResult.SBEP_READ_COMM_ERROR;
            }
            if (header[0] != SyncByte || header[1] != Opcode)
            {
                return TetraMsgOpResult.SBEP_UNKNOWN_REPLY;
            }

            int length = ReadUInt16(header, 3);
            byte[] rest = new byte[length + 1];
            read = Receive(rest, rest.Length);
            if (read == 0)
            {
                return TetraMsgOpResult.SBEP_READ_TIMEOUT;
            }
            if (read < 0)
            {
                return TetraMsgOpResult.SBEP_READ_COMM_ERROR;
            }

            int sum = Sum(header, 0, header.Length) + Sum(rest, 0, length);
            if (rest[length] != (byte)(0xFF - (sum & 0xFF)))
            {
                return TetraMsgOpResult.SBEP_MSG_CHECKSUM_ERROR;
            }

            switch (header[2])
            {
                case StatusSuccess:
                    break;
                case StatusRefused:
                    return TetraMsgOpResult.SBEP_NACK;
                case StatusUnknownOpcode:
                    return TetraMsgOpResult.SBEP_UNSUPPORTED_TYPE;
                case StatusBadRequest:
                    return TetraMsgOpResult.SBEP_MSG_WRONG_FORMAT;
                default:
                    return TetraMsgOpResult.SBEP_UNKNOWN_REPLY;
            }

            byte[] payload = new byte[length];
            Array.Copy(rest, payload, length);
            return ParseReply(payload) ? TetraMsgOpResult.SBEP_SUCCESS : TetraMsgOpResult.SBEP_MSG_WRONG_FORMAT;
        }

        private int Receive(byte[] buffer, int length)
        {
            if (length == 0)
            {
                return 0;
            }
            try
            {
                return Pipe.ReceiveData(buffer, 0, ReplyTimeout, length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// A whole request frame: sync, opcode, payload length, payload and check byte.
        /// </summary>
        public static byte[] BuildFrame(byte opcode, byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 5];
            frame[0] = SyncByte;
            frame[1] = opcode;
            WriteUInt16(frame, 2, (ushort)payload.Length);
            Array.Copy(payload, 0, frame, 4, payload.Length);
            frame[frame.Length - 1] = (byte)(0xFF - (Sum(frame, 0, frame.Length - 1) & 0xFF));
            return frame;
        }

        protected static int Sum(byte[] data, int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++)
            {
                sum += data[i];
            }
            return sum;
        }

        protected static void WriteUInt16(byte[] data, int offset, ushort value)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        protected static void WriteUInt32(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        protected static ushort ReadUInt16(byte[] data, int offset)
        {
            return (ushort)(data[offset] << 8 | data[offset + 1]);
        }

        protected static uint ReadUInt32(byte[] data, int offset)
        {
            return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }
    }
}
