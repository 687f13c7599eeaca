using System;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// This class subclasses a RadioProfileBase class and adds some Tetra radio specific information such as the Tetra RadioId.
    /// </summary>
    public class TetraRadioProfile : RadioProfileBase
    {
        private uint _cpAddress;
        private uint _cpSize;
        private uint _blockSize;
        private string _TEI = string.Empty;
        private uint _HomeMNC;
        private uint _HomeMCC;
        private uint _HwID;
        private byte[] _CpuID;
        private uint _FlashID;
        private uint _FlashVendorID;
        private uint _cpVersion;
        private string _radioVersion = string.Empty;
        private uint _modelType;
        /// <summary>
        /// -1 means no ISSI has been assigned yet.
        /// </summary>
        private int _Issi = -1;
        private FrodoDataBoxComponent _FrodoDataBoxPart = FrodoDataBoxComponent.unknown;
        private HwPlatform _HwPlatform = HwPlatform.Unknown;
        private FDIVersion _FDIVx = FDIVersion.Unknown;
        private ByteOrder _byteOrder = ByteOrder.Unknown;
        private NGCHDeviceComponent _NGCHDevicePart = NGCHDeviceComponent.unknown;

        /// <summary>
        /// Left at the enum default; unlike the other enums here it has no explicit Unknown start
        /// value.
        /// </summary>
        private TetraRadioType _tetraRadioType;

        private uint _CompositeDeviceNumber;
        private string _USBHubInstance = string.Empty;
        private uint _USBHubPortNumber;
        private uint _dataEPTransMaxSize;
        private string _defaultFwPaht = string.Empty;

        public TetraRadioProfile()
        {
            RadioType = RadioType.Tetra;
        }

        /// <summary>
        /// This link is set on both profiles at once by SetPairProfile, so it is not meant to point
        /// one way only.
        /// </summary>
        public TetraRadioProfile PairNGCHProfile { get; set; }
        public string DeviceName { get; set; }
        public string DeviceInstanceID { get; set; }
        public uint InstanceId { get; set; }
        public string ParentDeviceInstanceID { get; set; }
        public string Path { get; set; }
        public uint DevInstanceNum { get; set; }
        public uint ParentDevInstanceNum { get; set; }
        public ActiveTransRadioType PairedActiveRadioType { get; set; }

        /// <summary>
        /// Binary data of radio ID 
        /// </summary>
        public override byte[] RadioId
        {
            get { return _radioId; }
            set { _radioId = value; }
        }

        /// <summary>
        /// Same RadioId as a string
        /// </summary>
        public override string RadioIdString
        {
            // The bytes are decoded as ASCII, so bytes above 0x7F become '?'. A null RadioId gives
            // an empty string, not null.
            get
            {
                string ret = string.Empty;
                if (RadioId != null)
                {
                    ret = Encoding.ASCII.GetString(RadioId);
                }
                return ret;
            }
        }

        /// <summary>
        /// Tetra Checkpoint Address
        /// </summary>
        public uint cpAddress
        {
            get { return _cpAddress; }
            set { _cpAddress = value; }
        }

        /// <summary>
        /// Tetra Checkpoint Size
        /// </summary>
        public uint cpSize
        {
            get { return _cpSize; }
            set { _cpSize = value; }
        }

        /// <summary>
        /// Tetra Block Size
        /// </summary>
        public uint blockSize
        {
            get { return _blockSize; }
            set { _blockSize = value; }
        }

        /// <summary>
        /// Tetra Home MNC
        /// </summary>
        public uint HomeMNC
        {
            get { return _HomeMNC; }
            set { _HomeMNC = value; }
        }

        /// <summary>
        /// Tetra Home MCC
        /// </summary>
        public uint HomeMCC
        {
            get { return _HomeMCC; }
            set { _HomeMCC = value; }
        }

        /// <summary>
        /// Tetra HW ID
        /// </summary>
        public uint HwID
        {
            get { return _HwID; }
            set { _HwID = value; }
        }

        /// <summary>
        /// Tetra TEI
        /// </summary>
        public string TEI
        {
            get { return _TEI; }
            set { _TEI = value; }
        }

        /// <summary>
        /// Tetra CPU ID
        /// </summary>
        public byte[] CpuID
        {
            get { return _CpuID; }
            set { _CpuID = value; }
        }

        /// <summary>
        /// Tetra Flash ID
        /// </summary>
        public uint FlashID
        {
            get { return _FlashID; }
            set { _FlashID = value; }
        }

        /// <summary>
        /// Tetra Flash VendorID
        /// </summary>
        public uint FlashVendorID
        {
            get { return _FlashVendorID; }
            set { _FlashVendorID = value; }
        }

        /// <summary>
        /// Tetra cp Version
        /// </summary>
        public uint cpVersion
        {
            get { return _cpVersion; }
            set { _cpVersion = value; }
        }

        /// <summary>
        /// Tetra radio Version
        /// </summary>
        public string radioVersion
        {
            get { return _radioVersion; }
            set { _radioVersion = value; }
        }

        /// <summary>
        /// Tetra Model Type
        /// </summary>
        public uint modelType
        {
            get { return _modelType; }
            set { _modelType = value; }
        }

        /// <summary>
        /// Tetra ISSI
        /// </summary>
        public int Issi
        {
            get { return _Issi; }
            set { _Issi = value; }
        }

        /// <summary>
        /// Tetra radio CPU Type
        /// </summary>
        public string CpuType { get; set; }

        /// <summary>
        /// Tetra HW platfrom
        /// </summary>
        public HwPlatform HwPlatform
        {
            get { return _HwPlatform; }
            set { _HwPlatform = value; }
        }

        /// <summary>
        /// Tetra FDI Version
        /// </summary>
        public FDIVersion FDIVx
        {
            get { return _FDIVx; }
            set { _FDIVx = value; }
        }

        /// <summary>
        /// Tetra Byte Order
        /// </summary>
        public ByteOrder ByteOrder
        {
            get { return _byteOrder; }
            set { _byteOrder = value; }
        }

        /// <summary>
        /// Obsolete: used to distinguish NGCH or not; always OTAP now.
        /// </summary>
        public NGCHDeviceComponent NGCHDevicePart
        {
            get { return _NGCHDevicePart; }
            set { _NGCHDevicePart = value; }
        }

        /// <summary>
        /// The Tetra device type, NGCH, OTAP, BMS etc
        /// </summary>
        public TetraRadioType TetraRadioType
        {
            get { return _tetraRadioType; }
            set { _tetraRadioType = value; }
        }
        
        /// <summary>
        /// MT3500 UUSBID CompositeDeviceNumber, MSB of serial number
        /// </summary>
        public uint CompositeDeviceNumber { get { return _CompositeDeviceNumber; } set { _CompositeDeviceNumber = value; } }
        
        /// <summary>
        /// MT3500 radio model number
        /// </summary>
        public string ModelNumber { get; set; }
        
        /// <summary>
        /// MT3500 unique model number
        /// for company and brand (Like "ABC-CC"), differ with ModelNumber field("PMLN229xx")
        /// </summary>
        public string UniqueModelNumber { get; set; } 

        /// <summary>
        /// MT3500 radio serial number
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// FrodoDataBox solution related, can be lower than NGCH
        /// </summary>
        public FrodoDataBoxComponent FrodoDataBoxPart
        {
            get { return _FrodoDataBoxPart; }
            set { _FrodoDataBoxPart = value; }
        }

        /// <summary>
        /// MT3500 default firmware path, to store the calibration data into the correct firmware image package in upgrade procedure
        /// </summary>
        public string DefaultFwPath { get; set; }

        #region Private members
        private string _tetraUID = string.Empty;
        private bool _preAttached;
        private byte[] _radioId;
        private bool _hwIdIsValid;
        #endregion

        /// <summary>
        /// Functional set/get for TetraUID
        /// </summary>
        public string TetraUID
        {
            get { return _tetraUID; }
            set { _tetraUID = value; }
        }

        /// <summary>
        /// Used to populate the corresponding device detector report.
        /// </summary>
        public bool HardwareIdIsValid
        {
            get { return _hwIdIsValid; }
            set { _hwIdIsValid = value; }
        }

        /// <summary>
        /// Set the pair profile of the current profile
        /// </summary>
        /// <param name="profile"></param>
        public void SetPairProfile(TetraRadioProfile profile)
        {
            // Each profile is pointed at the other, so pairing A with B also sets B's pair to A. A
            // profile that was previously paired keeps its old link, and a null argument throws
            // after this profile has already been changed.
            this.PairNGCHProfile = profile;
            profile.PairNGCHProfile = this;
        }

        /// <summary>
        /// Connected USB Hub instance ID
        /// </summary>
        public string USBHubInstance
        {
            get { return _USBHubInstance; }
            set { _USBHubInstance = value; }
        }

        /// <summary>
        /// Connected USB Hub port number
        /// </summary>
        public uint USBHubPortNumber
        {
            get { return _USBHubPortNumber; }
            set { _USBHubPortNumber = value; }
        }

        /// <summary>
        /// Maximum data send size of data stream
        /// </summary>
        public uint USBDataEPMaxTransSize
        {
            get { return _dataEPTransMaxSize; }
            set { _dataEPTransMaxSize = value; }
        }

        /// <summary>
        /// For NGCH produce new solution: indicator for PreAttached state (i.e. MCU is running). If PreAttached==false, assume RM
        /// </summary>
        public bool PreAttached
        {
            get { return _preAttached; }
            set { _preAttached = value; }
        }

  

        #region private methods
        /// <summary>
        /// Each byte becomes two upper-case hex digits, so { 0x0A, 0xFF } gives "0AFF". A null
        /// array throws, and an empty array gives "".
        /// </summary>
        private string ConvertByteArray2HexString(byte[] byteArr)
        {
            var result = new StringBuilder();
            foreach (byte b in byteArr)
            {
                result.AppendFormat("{0:X2}", b);
            }
            return result.ToString();
        }

        #endregion
    }
}
