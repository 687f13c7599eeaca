namespace Pritatro.Common.Communication.Rcmp
{
    using System.Collections.Generic;
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Class that represents the super bundle message and implements the ISuperBundleMessage interface
    /// </summary>
    public class XcmpSuperBundle : RcmpBaseMessage, ISuperBundlerMessage
    {
        /// <summary>
        /// Constructor of SuperBundle class
        /// </summary>
        /// <param name="continueIfFail">true, enable SuperBundle to carry on even if a bundled message fails</param> 
        public XcmpSuperBundle(bool continueIfFail)
        {
            m_ContinueIfFail  = continueIfFail;
            // 0x002E is the super bundle opcode. DecodeReplyMessage expects the same value back
            // with RcmpReplyOpcodeFlag set.
            this.Opcode = 0x002E;
        }

        /// <summary>
        /// Method to add an RCMP child element message to the list of child messages
        /// This function is used to create a super bundle message,which is basically a 
        /// collection of child messages
        /// </summary>
        /// <param name="rcmpMessage">Instance of the RCMP child message</param>
        public bool AddRcmpMessage(RcmpBaseMessage rcmpMessage)
        {
            // A null child is refused with false rather than an exception, so the count written at
            // build time matches the children that were actually added.
            if (null == rcmpMessage)
            {
                return false;
            }

            m_RcmpMessages.Add(rcmpMessage);
            return true;
        }

        /// <summary>
        /// Order matters. Children are written in list order, and the i-th reply is decoded into
        /// the i-th child, so replies are matched to requests by position only.
        /// </summary>
        private readonly List<RcmpBaseMessage> m_RcmpMessages = new List<RcmpBaseMessage>();
        

        /// <summary>
        /// Stays 0 until a reply is decoded. It then holds the radio's reply count, which can
        /// differ from ChildCount.
        /// </summary>
        private int m_NumberOfReplies = 0;
        /// <summary>
        /// Represents the NumberOfReplies property
        /// </summary>
        private int NumberOfReplies
        {
            get { return m_NumberOfReplies; }
        }
        
        private readonly bool m_ContinueIfFail; // in RCM document, this field is an enumeration though both defined values are just two different boolean values
        /// <summary>
        /// Represents the ContinueIfFail property
        /// </summary>
        private bool ContinueIfFail
        {
            get { return m_ContinueIfFail; }
        }

        /// <summary>
        /// An indexer of the RCMP messages, simply return an RCMP message
        /// specified in the index value
        /// </summary>
        /// <param name="index">Index of the RCMP message</param>
        /// <returns>RCMP message requested by the index</returns>
        public RcmpBaseMessage this[int index]
        {
            get
            {
                return this.m_RcmpMessages[index];
            }
        }

        /// <summary>
        /// Get the RCMP message count
        /// </summary>
        public int ChildCount
        {
            get
            {
                return this.m_RcmpMessages.Count;
            }
        }

        /// <summary>
        /// SuperBundle message related ReplyResult
        /// The ReplyResult for child messages must be obtained by going through the child messages
        /// related to ProductionMsg_cs.doc/3.3.9
        /// </summary>
        private RcmpReplyResult mReplyResult
        {
            get
            {
                // Private alias for the base ReplyResult. It holds only the bundle's own result;
                // each child keeps its own result after decoding.
                return ReplyResult;
            }
            
            set
            {
                ReplyResult = value;
            }
        }

        /// <summary>
        /// Build the super bundle message request
        /// related ProductionMsg_cs.doc/3.3.7
        /// </summary>
        /// <param name="buffer">contents of command </param>
        /// <param name="offset">offset into buffer to start building message</param>
        /// <returns>size of the built message</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
         // Create compound packet
            int packetSize = XcmpSuperBundle.HeaderSize;

            // Only the 4-byte header is checked here. Size the buffer from MaxMessageSize so the
            // children fit too.
            if (buffer.Length < ( offset + packetSize ))
            {
                throw new System.ArgumentException("buffer.Length should be at least larger than offset + 4");
            }
         
            // Construct header: Opcode(2),NumberOfMessages(1),ContinueIfFail(1)
            buffer[offset ]     = (byte) ( Opcode >> 8);
            // Opcode is written big-endian, so 0x002E becomes 0x00 then 0x2E.
            buffer[offset + 1] = (byte) (Opcode & 0xff);
            // The count field is one byte wide, so it holds 0 to 255 children.
            buffer[offset + 2]  = (byte) m_RcmpMessages.Count;
            // 1 when a failing child should not stop the rest, otherwise 0.
            buffer[offset + 3]  = m_ContinueIfFail ? (byte) 1 : (byte) 0;

            int index = offset + 4;
            for( int i = 0; i < m_RcmpMessages.Count; i++ )
            {
                RcmpBaseMessage oneMessage = m_RcmpMessages[i];
            
                // Each child is built two bytes further on, because its length is only known after
                // building. The two skipped bytes then receive that length.
                int oneMsgSize = oneMessage.BuildCommandMessage(buffer, index+2);
            
                // Construct bundled message header: MessageLength(2), Message(X)
                buffer[ index     ] = (byte) ( oneMsgSize / 256 & 0xff );
                // The length prefix is two bytes, big-endian, so a child may be at most 65535
                // bytes. For example, a 300-byte child gets 0x01 0x2C.
                buffer[ index + 1 ] = (byte) ( oneMsgSize & 0xff );
            
                // Both counters grow by the prefix plus the body. Two children of 5 and 7 bytes
                // give 4 + (2+5) + (2+7) = 20.
                index      += 2 + oneMsgSize;
                packetSize += 2 + oneMsgSize;
            }

            // keep the created command message
            this._myCommandBuffer = buffer;

            // The size counts from offset and covers the header and every prefixed child.
            return packetSize;
        }

        /// <summary>
        /// Decode the the super bundle message response
        /// Related to ProductionMsg_cs.doc/3.3.8
        /// </summary>
        /// <param name="replyBuffer">container to store the response</param>
        /// <param name="offset">offset into buffer where the actual response begins</param>
        /// <param name="length">length of the response</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        { 
            if ( replyBuffer.Length < ( offset + length ) )
            {
                throw new System.ArgumentOutOfRangeException( "buffer", "buffer size is smaller than (offset + length)" );
            }
            
            // The reply opcode is read big-endian and must equal the request opcode with the reply
            // flag set.
            int opcode = replyBuffer[ offset ]* 256 + replyBuffer[ offset + 1 ];
            ushort expectedOpcode = (ushort)(this.Opcode | RcmpCommon.RcmpReplyOpcodeFlag);
            if (opcode != expectedOpcode)
            {
                throw new CommonCommunicationError.CommonCommunicationException(
                    CommonCommunicationError.CommonCommunicationErrorCode.OpcodeMismatch);
            }

            // deal with reply result
            byte replyresult = replyBuffer[ offset + 2 ];
            try
            {
                this.mReplyResult = (RcmpReplyResult) replyresult;
            }
            catch ( System.ArgumentException )
            {
                this.mReplyResult = RcmpReplyResult.Undefined;
            }

            // A 3-byte reply is only opcode plus result, with no bundle body. When that result is
            // OpcodeNotSupported it is raised as InvalidOpcode instead of being parsed. Other
            // results go on to child parsing.
            if ( this.mReplyResult == RcmpReplyResult.OpcodeNotSupported && length == RcmpBasicReplyHeaderSize )
            {
                // opcode not supported
                throw new CommonCommunicationError.CommonCommunicationException(
                    CommonCommunicationError.CommonCommunicationErrorCode.InvalidOpcode );
            }

            // The loop runs on the radio's reply count, not on ChildCount.
            this.m_NumberOfReplies = replyBuffer[offset + 3];

            int index = offset + 4;
            for( int i = 0; i < this.m_NumberOfReplies; i++)
            {
                // Each reply has a two-byte big-endian length. The child gets the slice after it
                // and decodes its own reply header.
                int replylength = replyBuffer[ index     ] * 256 + replyBuffer[ index + 1 ];

                this.m_RcmpMessages[i].DecodeReplyMessage(replyBuffer, index + 2, replylength);
                
                // Move past this reply's prefix and body to reach the next one.
                index += 2 + replylength;
            }
        }

        /// <summary>
        /// Accessor to get the max size defined in the message 
        /// The SuperBundle is basically a collection of child messages
        /// and it calculates the max size of it based on the ISuperbundler
        /// interface of the child element
        /// </summary>
        public int MaxMessageSize
        {
            get
            {
                int maxSize = XcmpSuperBundle.HeaderSize;
                
                foreach( RcmpBaseMessage oneMessage in this.m_RcmpMessages )
                {
                    // Every child must implement ISuperBundlerMessage, or this cast throws
                    // InvalidCastException. Children with maxima 10 and 20 give 4 + 12 + 22 = 38.
                    // A nested bundle adds its own sum.
                    maxSize = maxSize + 2 + ( (ISuperBundlerMessage)oneMessage ).MaxMessageSize;
                }

                return maxSize;
            }
        }

        /// <summary>
        /// Get the header size
        /// </summary>
        public static int HeaderSize
        {
            get
            {
                // Opcode (2) + message count (1) + continue-if-fail flag (1).
                return 4;
            }
        }

        /// <summary>
        /// Accessor to get the string describing the
        /// the super bundle data
        /// </summary>
        /// <returns>description of the super bundle and its child messages</returns>
        public override string ToString() 
        {
            StringBuilder temp = new StringBuilder();
            // Invariant culture keeps the text the same on every locale. NumberOfReplies shows 0
            // before any reply is decoded.
            temp.AppendFormat( CultureInfo.InvariantCulture,
                               "{0}(ContinueIfFail={1},ChildCount={2},NumberOfReplies={3},ReplyResult={4})\n",
                               this.GetType().Name,
                               this.ContinueIfFail,
                               this.ChildCount,
                               this.NumberOfReplies,
                               this.mReplyResult );
            
            foreach( RcmpBaseMessage oneMessage in this.m_RcmpMessages )
            {
                // One tab-indented line per child, in bundle order.
                temp.Append('\t');
                temp.AppendLine(oneMessage.ToString());
            }

            return temp.ToString();
        }

        /// <summary>
        /// Override method to refine the CRC16 calculation. Individual child messages
        /// can have arbitrary length and CRC16 is calculated traversing through the child 
        /// messages. CRC calculation cannot be delegated to base class due to the fact that
        /// superbundle can have child which again may be a superbundle.
        /// </summary>
        /// <param name="checksum">running checksum</param>
        /// <param name="inputData">buffer holding the super bundle message</param>
        /// <param name="start">offset of the super bundle message in the buffer</param>
        /// <param name="length">length of the super bundle message</param>
        /// <returns>the calculated checksum</returns>
        public override ushort CalculateMessageCRC16( ref uint checksum, byte[] inputData, int start, int length )
        {
            // The child count comes from the built bytes, not from the list, so the checksum
            // follows what was actually written.
            int totalMessages = inputData[ start + 2 ];
            
            // skip opcode & active bundle count and continue_if_failure
            int index = start + 4;
            for( int i = 0; i < totalMessages; i++ )
            {
                
                int oneMsgsize = (0xff & inputData[ index ]) * 256 + ( 0xff & inputData[ index + 1 ] );
                
                // Only each child's body goes into the checksum. The bundle header and the
                // two-byte length prefixes are skipped.
                base.CalculateMessageCRC16( ref checksum, inputData, index + 2, oneMsgsize );
                
                index       = index + 2 + oneMsgsize;

                // A length prefix that runs past start + length ends the walk with InvalidCRC.
                if (index > start + length)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.InvalidCRC);
                }
            }

            // The running value stays a uint in checksum for the caller. Only its low 16 bits are
            // returned.
            return (ushort) checksum;
        }
    }
}
