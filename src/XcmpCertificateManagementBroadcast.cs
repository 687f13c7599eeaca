namespace Pritatro.Common.Communication
{
    using System;

    /// <summary>
    /// Implementation of RCMP message that broadcasts Certificate Management status updates
    /// </summary>
    public class XcmpCertificateManagementBroadcast : XcmpCertificateManagement
    {
        /// <summary>
        /// CTor. Defines all parameters that could be used to query Certificate Management message.
        /// </summary>
        public XcmpCertificateManagementBroadcast()
            : base(CertificateManagementOperationType.NoFunction,
                   CertificateManagementCertificateType.NoCertificate,
                   CertificateManagementDataFieldStructure.CertificateStatus)
        {
        }

        /// <summary>
        /// Decode reply RCMP message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The expected reply opcode is the base opcode with 0xb000 set, which marks this as a
            // broadcast rather than the ordinary reply flag used by request messages.
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(base.Opcode | 0xb000));

            // The first four fields are decoded only to step past them; only the trailing byte
            // array is kept as the data field.
            object[] paramList = new object[5];
            paramList[0] = RcmpCommon.byteObj;
            paramList[1] = RcmpCommon.byteObj;
            paramList[2] = RcmpCommon.byteObj;
            paramList[3] = RcmpCommon.ushortObj;
            paramList[4] = RcmpCommon.byteArrayObj;

            // The 2 skips the opcode only, since a broadcast carries no result byte ahead of its
            // fields.
            RcmpCommon.DecodeBytes(replyBuffer, offset + 2, length - 2, paramList);

            DataField = (byte[])paramList[4];
        }
    }
}
