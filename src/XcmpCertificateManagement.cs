using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// This class is used to encode and decode data of certificate management requests
    /// </summary>
    public class XcmpCertificateManagement : RcmpBaseMessage
    {
        #region PROTECTED_FIELDS

        /// <summary>
        /// Operation type
        /// </summary>
        protected CertificateManagementOperationType _operationType;

        /// <summary>
        /// Certificate type
        /// </summary>
        protected CertificateManagementCertificateType _certificateType;

        /// <summary>
        /// Certificate format
        /// </summary>
        protected CertificateManagementDataFieldStructure _dataFieldStructure;

        #endregion

        #region PUBLIC_METHODS

        /// <summary>
        /// Create an instance of XcmpCertificateManagement class.
        /// </summary>
        /// <param name="operationType">Type of operation to be performed</param>
        /// <param name="certificateType">Type of certificate</param>
        /// <param name="dataFieldStructure">Format of the certificate</param>
        public XcmpCertificateManagement(CertificateManagementOperationType operationType, CertificateManagementCertificateType certificateType, CertificateManagementDataFieldStructure dataFieldStructure)
        {
            // Derived classes overwrite this opcode after the base constructor has run.
            this.Opcode = 0x0480;
            _operationType = operationType;
            _certificateType = certificateType;
            _dataFieldStructure = dataFieldStructure;
        }

        #endregion

        #region PUBLIC_PROPERTIES

        /// <summary>
        /// Binary representation of certificate
        /// </summary>
        public byte[] DataField { get; protected set; }

        #endregion

        #region PUBLIC_METHODS

        /// <summary>
        /// Decode data of the certificate management reply message
        /// </summary>
        /// <param name="replyBuffer">Response buffer</param>
        /// <param name="offset">Starting position</param>
        /// <param name="length">Length of the data</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The reply opcode is the command opcode with the high bit set, for example 0x0480
            // becomes 0x8480. A mismatch throws instead of returning a result.
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The reply layout is three single bytes, a big-endian ushort, then the
                // certificate bytes. Only the last field is kept. The empty byte array marker
                // makes DecodeBytes take every remaining byte.
                object[] replyArgs = new object[] { RcmpCommon.byteObj,
                                                    RcmpCommon.byteObj,
                                                    RcmpCommon.byteObj,
                                                    RcmpCommon.ushortObj,
                                                    RcmpCommon.byteArrayObj
                    };

                // Decoding starts after the 3-byte opcode and result header, so the length is
                // reduced by the same 3 bytes.
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, replyArgs);

                DataField = (byte[])replyArgs[4];
            }
        }

        /// <summary>
        /// Build a command to be sent out
        /// </summary>
        /// <param name="buffer">Buffer to save the encoded data</param>
        /// <param name="offset">Starting position</param>
        /// <returns>Length of the encoded data</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The command is the opcode as two big-endian bytes, three enum bytes and two zero
            // bytes, which is 7 bytes in all.
            return RcmpCommon.ConstructBytes(buffer, offset,
                        this.Opcode,
                        (byte)_operationType,
                        (byte)_certificateType,
                        (byte)_dataFieldStructure,
                        (byte)0,
                        (byte)0);
        }

        #endregion
    }
}
