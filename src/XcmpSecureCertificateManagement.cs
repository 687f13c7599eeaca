using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// This class is used to handle secure certificate management requests
    /// </summary>
    public class XcmpSecureCertificateManagement : XcmpCertificateManagement
    {
        #region PUBLIC_METHODS

        /// <summary>
        /// Create an instance of XcmpSecureCertificateManagement class.
        /// </summary>
        /// <param name="operationType">Type of operation</param>
        /// <param name="certificateType">Type of the certificate</param>
        /// <param name="dataFieldStructure">Structure of the certificate</param>
        public XcmpSecureCertificateManagement(CertificateManagementOperationType operationType, CertificateManagementCertificateType certificateType, CertificateManagementDataFieldStructure dataFieldStructure)
            : base(operationType, certificateType, dataFieldStructure)
        {
            // Replaces the 0x0480 opcode set by the base constructor, so command and reply checks
            // use 0x048A while the payload layout stays the same.
            this.Opcode = 0x048A;
        }

        #endregion
    }
}
