using System.Runtime.Serialization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Extended device info of a PBB unit, as its sequence manager reads it.
    /// </summary>
    [DataContract]
    public class PBBDeviceInfo : ExtendedDeviceInfo
    {
        [DataMember]
        public string ManufacturerName { get; set; }

        /// <summary>
        /// Tells the unit's product apart (IsFusionByProductIdentifier reads it).
        /// </summary>
        [DataMember]
        public string ProductIdentifier { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Idle time after which the unit is detached.
        /// </summary>
        [DataMember]
        public int InactivityTimer { get; set; }

        /// <summary>
        /// True when a staged configuration waits to be deployed.
        /// </summary>
        [DataMember]
        public bool Staged { get; set; }

        [DataMember]
        public int ResultCode { get; set; }

        [DataMember]
        public string MCIFProfileName { get; set; }

        [DataMember]
        public string MCIFVersion { get; set; }
    }
}
