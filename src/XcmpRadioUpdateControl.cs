namespace Pritatro.Common.Communication
{
    using Pritatro.Common.Communication.Utility;
    using System;

    /// <summary>
    /// Implementation of RCMP message that selects the current active second partition TX downloader.
    /// </summary>
    public class XcmpRadioUpdateControl : RcmpBaseMessage
    {
        private UpdateControlAction m_Action;
        private byte m_Value;
        private readonly byte m_Type;
        private readonly ushort m_talkGroup;

        private readonly int m_sizeOfVersion = 9;

        private readonly string m_firmwareVersion = "";

        private readonly byte[] m_Data;

        /// <summary>
        /// Ctor (Used only for QUERY operation)
        /// </summary>
        /// <param name="action"></param>
        public XcmpRadioUpdateControl(UpdateControlAction action)
        {
            // Without a type the sentinel byte.MaxValue makes the command carry the action byte
            // only.
            Opcode = 0x010C;
            m_Action = action;
            m_Value = byte.MaxValue;

            m_Type = byte.MaxValue;
        }

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="action"></param>
        /// <param name="type"></param>
        public XcmpRadioUpdateControl(UpdateControlAction action, byte type)
        {
            Opcode = 0x010C;
            m_Action = action;

            m_Type = type;
            m_Value = byte.MaxValue;
        }

        /// <summary>
        /// CTor. for setting Download TG Targeted Version (SetDownloadTGVersion)
        /// </summary>
        /// <param name="action"></param>
        /// <param name="tg"></param>
        /// <param name="version"></param>
        public XcmpRadioUpdateControl(UpdateControlAction action, ushort tg, string version)
        {
            // The version string must be exactly nine characters or construction fails before any
            // field is set.
            if (m_sizeOfVersion != version.Length)
            {
                throw new System.ArgumentException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Update Control version value. The data size is not equal to {0}", m_sizeOfVersion));
            }

            Opcode = 0x010C;
            m_Action = action;

            m_talkGroup = tg;
            m_firmwareVersion = version;
            m_Value = byte.MaxValue;
        }

        /// <summary>
        /// CTor. for an action that carries data, such as the reset bytes of ResetDspPassword
        /// </summary>
        /// <param name="action"></param>
        /// <param name="data"></param>
        public XcmpRadioUpdateControl(UpdateControlAction action, byte[] data)
        {
            Opcode = 0x010C;
            m_Action = action;
            m_Data = data;

            m_Type = byte.MaxValue;
            m_Value = byte.MaxValue;
        }

        /// <summary>
        /// Gets control value
        /// </summary>
        public byte Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // SetDownloadTGVersion always sends the talk group and version, whatever the type
            // value.
            if (m_Action == UpdateControlAction.SetDownloadTGVersion)
            {
                return ConstructBytes(buffer, offset, Opcode, (byte)m_Action, m_talkGroup, m_firmwareVersion);
            }
            else if (m_Data != null)
            {
                return ConstructBytes(buffer, offset, Opcode, (byte)m_Action, m_Data);
            }
            else if (m_Type != byte.MaxValue)
            {
                return ConstructBytes(buffer, offset, Opcode, (byte)m_Action, m_Type);
            }
            else
            {
                return ConstructBytes(buffer, offset, Opcode, (byte)m_Action);
            }
        }


        /// <summary>
        /// Decode Reply Message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // The action and value are read only from a zero-result reply exactly two bytes longer
            // than the header; otherwise Value stays at 255.
            if (((byte)ReplyResult == (byte)0) && (length == (RcmpBasicReplyHeaderSize + 2)))
            {
                Object[] paramList = new Object[2];
                paramList[0] = byteObj;
                paramList[1] = byteObj;

                DecodeBytes(replyBuffer, offset + RcmpBasicReplyHeaderSize, length - RcmpBasicReplyHeaderSize, paramList);

                m_Action = (UpdateControlAction)(byte)paramList[0];
                m_Value = (byte)paramList[1];
            }
        }
    }
}
