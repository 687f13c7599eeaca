/*
 * Carries what the RNDIS detector learns about one adapter: names, network identity, firmware
 * details and SetupAPI instance IDs. Both ID properties are derived: RadioId from DeviceInstanceID
 * and RadioIdString from PID and UniqueLocation. LDTRadioProfile replaces RadioIdString with its
 * IMEI.
 */
using System.Text;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    public class RNDISRadioProfile : RadioProfileBase
    {
        string SerialNumber;
        string ModelNumber;
        private uint _instanceId;

        internal string DeviceName { get; set; }

        public string PortName { get; set; }
        
        internal string DeviceDescription { get; set; }
        
        public string IPAddress { get; set; }
        
        internal string MacAddress { get; set; }
        
        public string NetCfgInstanceId { get; set; }
        
        public override byte[] RadioId
        {
            get
            {
                // Encoding.GetBytes throws ArgumentNullException while DeviceInstanceID is null.
                // Only the getter is overridden, so setting RadioId still throws from the base
                // class.
                return Encoding.ASCII.GetBytes(DeviceInstanceID);
            }
        }

        public override string RadioIdString
        {
            get
            {
                // For example, PID ABCD and UniqueLocation L1 give ABCD_L1; a null part becomes
                // empty text.
                return PID + @"_" + UniqueLocation;
            }
        }

        public uint InstanceId
        {
           get
           {
               return _instanceId;
           }
            // Set only inside the assembly, from the SetupAPI devnode handle.
            internal set
            {
                _instanceId = value;
            }
        }

        public string RadioModelNumber
        {
            get
            {
                return ModelNumber;
            }
            set
            {
                ModelNumber = value;
            }
        }

        public string RadioSerialNumber
        {
            get
            {
                return SerialNumber;
            }
            set
            {
                SerialNumber = value;
            }
        }

        public ProductFamily? ProductFamily { get; set; }

        public string BpFirmwareVersion { get; set; }

        public string BpFirmwareType { get; set; }

        public bool? TlsPsk { get; set; }

        internal string ParentDeviceInstanceID { get; set; }

        public string DeviceInstanceID { get; set; } 
    }
}
