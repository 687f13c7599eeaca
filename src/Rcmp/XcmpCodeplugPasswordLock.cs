/*
 * Builds and decodes the codeplug password lock request, one sub-function per instance. The
 * constructor stores the sub-function and an optional string payload, which BuildCommandMessage
 * sends after the opcode and function byte. DecodeReplyMessage checks the reply header, then
 * overwrites the stored function with the function byte echoed in the reply and parses that
 * function's fields into the private fields. Each accessor method returns its field only while the
 * stored function is one that fills it, and throws GeneralException otherwise. Callers should
 * therefore decode a reply before reading, and which accessors work depends on the function the
 * radio echoed.
 */
using GeneralError;
using Pritatro.Common.Communication.Utility;
using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Implementation of RCMP Codeplug Password Lock message.
    /// </summary>
    public class XcmpCodeplugPasswordLock : RcmpBaseMessage
    {
        /// <summary>
        /// Set by the constructor, then replaced by the reply's function byte in
        /// DecodeReplyMessage; every accessor below checks it.
        /// </summary>
        private CodeplugPasswordLockFunction function;

        private readonly string functionData;

        private byte policy;
        private UInt32 alogorithmID;
        private byte[] salt;
        private byte configurationLocked;
        private byte[] ouid = null;
        /// <summary>
        /// Hash policy
        /// <returns>1 = BASIC</returns>
        /// <returns>2 = ADVANCED</returns>
        /// </summary>
        public byte Policy()
        {
            // Both the RequestStatus and VerifyPair replies carry a policy byte, so either
            // function unlocks this accessor.
            if (((function == CodeplugPasswordLockFunction.RequestStatus) || (function == CodeplugPasswordLockFunction.VerifyPair)))
            {
                return policy;
            }
            else
            {
                throw new GeneralException(GeneralErrorCode.ERROR_FUNCTION_NOT_IMPLEMENTED);
            }
        }

        /// <summary>
        /// ID of hash or encrypt algorithm
        /// </summary>
        public UInt32 AlgorithmID()
        {
            if (function == CodeplugPasswordLockFunction.RequestStatus)
            {
                return alogorithmID;
            }
            else
            {
                throw new GeneralException(GeneralErrorCode.ERROR_FUNCTION_NOT_IMPLEMENTED);
            }
        }

        /// <summary>
        /// Gets salt array
        /// </summary>
        public byte[] Salt()
        {
            if (function == CodeplugPasswordLockFunction.RequestStatus)
            {
                return salt;
            }
            else
            {
                throw new GeneralException(GeneralErrorCode.ERROR_FUNCTION_NOT_IMPLEMENTED);
            }
        }
        /// <summary>
        /// Lock status of Codeplug Access/ Codeplug Config
        /// <returns>0x00 = Codeplug Security not unlocked</returns>
        /// <returns>0x01 = Codeplug Security unlocked</returns>
        /// </summary>
        public byte ConfigurationLocked()
        {
            if (function == CodeplugPasswordLockFunction.RequestStatus)
            {
                return configurationLocked;
            }
            else
            {
                throw new GeneralException(GeneralErrorCode.ERROR_FUNCTION_NOT_IMPLEMENTED);
            }
        }

        /// <summary>
        /// Decoding resets this to 0xFF whenever the reply has no attempts byte, so 255 means the
        /// radio reported no count.
        /// </summary>
        private byte remainingAttempts = 255;

        /// <summary>
        /// Gets the number of remaining password attempts
        /// </summary>
        public byte RemainingAttempts()
        {
            if ((function == CodeplugPasswordLockFunction.RequestStatus)
                || (function == CodeplugPasswordLockFunction.VerifyPassword))
            {
                return remainingAttempts;
            }
            else
            {
                throw new GeneralException(GeneralErrorCode.ERROR_FUNCTION_NOT_IMPLEMENTED);
            }
        }

        /// <summary>
        /// Gets the value for OUID
        /// </summary>
        public byte[] OUID()
        {
            // Only a PairDevice reply fills the OUID; after any other function this throws even if
            // an earlier decode stored one.
            if (function == CodeplugPasswordLockFunction.PairDevice)
            {
                return ouid;
            }
            else
            {
                throw new GeneralException(GeneralErrorCode.ERROR_FUNCTION_NOT_IMPLEMENTED);
            }
        }

        /// <summary>
        /// Create XcmpCodeplugPasswordLock message for correspond sub service function.
        /// </summary>
        /// <param name="function">sub service function.</param>
        /// <param name="functionData">sub service function payload</param>
        public XcmpCodeplugPasswordLock(CodeplugPasswordLockFunction function, string functionData = null)
        {
            Opcode = 0x0467;

            this.function = function;
            this.functionData = functionData;
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Without a payload the request is just the opcode and the function byte.
            if (string.IsNullOrEmpty(functionData))
            {
                return ConstructBytes(buffer, offset, Opcode, (byte)function);
            }
            else
            {
                byte[] data = null;
                // The string is converted to bytes first, and the converted length, not the string
                // length, goes in the single length byte that precedes the data.
                RcmpCommon.ConstructBCHStringToBytes(functionData, ref data);
                return ConstructBytes(buffer, offset, Opcode, (byte)function, (byte)data.Length, data);
            }
        }

        /// <summary>
        /// Decode reply RCMP message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The reply opcode is the request opcode with the reply flag set; the result is stored
            // before any payload is read.
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // A refused request may carry nothing past the header; then there is nothing to read.
            if (ReplyResult != RcmpReplyResult.Success && length <= RcmpBasicReplyHeaderSize)
            {
                return;
            }

            // A successful reply is parsed even when it is short; the first payload byte is the
            // echoed function.
            offset += RcmpBasicReplyHeaderSize;

            // From here on the accessors follow the function in the reply, not the one requested.
            function = (CodeplugPasswordLockFunction)replyBuffer[offset];
            offset += 1;

            switch (function)
            {
                case CodeplugPasswordLockFunction.RequestStatus:
                    {
                        Object[] paramList = new Object[4];
                        paramList[0] = byteObj;
                        paramList[1] = uintObj;
                        paramList[2] = byteObj;
                        paramList[3] = byteArrayObj;

                        // The payload left for DecodeBytes is the reply length minus the header
                        // and the function byte, read as policy byte, 32-bit algorithm ID, salt
                        // length byte, then all remaining bytes as one array.
                        DecodeBytes(replyBuffer, offset, length - RcmpBasicReplyHeaderSize - 1, paramList);

                        policy = (byte)paramList[0];
                        alogorithmID = (UInt32)paramList[1];

                        var saltLength = (byte)paramList[2];
                        // The salt is copied out of the trailing array, which may also hold the
                        // lock and attempts bytes after the salt.
                        salt = new byte[saltLength];
                        var saltValue = ((byte[])paramList[3]);
                        if (saltLength > 0)
                        {
                            if (saltValue.Length < saltLength)
                            {
                                // A trailing array shorter than the declared salt length cannot
                                // hold the salt, so decoding stops with an exception.
                                throw new ArgumentOutOfRangeException("saltLength", "salt size is not equal to saltLength");
                            }
                            System.Buffer.BlockCopy(saltValue, 0, salt, 0, saltLength);
                        }

                        configurationLocked = 0x00;

                        // The bytes after the salt are optional. With a salt length of 16 and 18
                        // trailing bytes, configurationLocked is byte 16 and remainingAttempts
                        // byte 17; with only 16 trailing bytes they stay 0x00 and 0xFF.
                        if (saltLength + 1 <= saltValue.Length)
                        {
                            configurationLocked = saltValue[saltLength];
                        }
                        remainingAttempts = 0xFF;
                        if (saltLength + 2 <= saltValue.Length)
                        {
                            remainingAttempts = saltValue[saltLength + 1];
                        }
                    }
                    break;
                case CodeplugPasswordLockFunction.VerifyPassword:
                    {
                        remainingAttempts = 0xFF;
                        // The attempts byte is read only when the reply carries anything after the
                        // function byte.
                        if (length - RcmpBasicReplyHeaderSize - 1 > 0)
                        {
                            Object[] paramList = new Object[1];
                            paramList[0] = byteObj;
                            DecodeBytes(replyBuffer, offset, length - RcmpBasicReplyHeaderSize - 1, paramList);
                            remainingAttempts = (byte)paramList[0];
                        }
                    }
                    break;
                case CodeplugPasswordLockFunction.PairDevice:
                    {
                        Object[] paramList = new Object[2];
                        paramList[0] = byteObj;
                        paramList[1] = byteArrayObj;
                        // The PairDevice reply is a length byte followed by the OUID bytes.
                        DecodeBytes(replyBuffer, offset, length - RcmpBasicReplyHeaderSize - 1, paramList);
                        var ouidLength = (byte)paramList[0];
                        ouid = ((byte[])paramList[1]);
                        // The OUID array must match the declared length exactly; it is already
                        // stored in the field when this throws.
                        if (ouid.Length != ouidLength)
                        {
                            throw new ArgumentOutOfRangeException("ouidLength", "ouid size is not equal to ouidLength");
                        }
                    }
                    break;
                case CodeplugPasswordLockFunction.VerifyPair:
                    {
                        // A VerifyPair reply carries just the policy byte.
                        Object[] paramList = new Object[1];
                        paramList[0] = byteObj;
                        DecodeBytes(replyBuffer, offset, length - RcmpBasicReplyHeaderSize - 1, paramList);
                        policy = (byte)paramList[0];
                    }
                    break;
                // UnpairDevice and unknown function values carry nothing to parse, and every
                // accessor then throws because none of them accepts these functions.
                case CodeplugPasswordLockFunction.UnpairDevice:
                default:
                    return;
            }
        }
    }
}
