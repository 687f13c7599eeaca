using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.PCR.Models
{
    /// <summary>
    /// The inventory a PCR unit reports over HTTP (JSON, camel-case names).
    /// </summary>
    public class PCRDeviceInventory
    {
        public string Model { get; set; }

        public string Fanapa { get; set; }

        public string ApFwVersion { get; set; }

        public string BpFwVersion { get; set; }

        public string CodeplugVersion { get; set; }

        public ProductFamily ProductFamily { get; set; }

        /// <summary>
        /// Logical serial number.
        /// </summary>
        public string Lsn { get; set; }

        /// <summary>
        /// Physical serial number.
        /// </summary>
        public string Psn { get; set; }

        public string BpEsn { get; set; }

        /// <summary>
        /// The codeplug region as decimal text.
        /// </summary>
        public string Region { get; set; }

        public string Imei { get; set; }

        public string Imei2 { get; set; }

        public string BtMacAddress { get; set; }

        public string WifiMacAddress { get; set; }

        public string RadioOobState { get; set; }

        public Guid LastSetJobUuid { get; set; }
    }
}
