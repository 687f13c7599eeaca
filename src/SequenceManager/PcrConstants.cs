using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Shared values for PCR sequences. Timeouts are in milliseconds unless stated otherwise.
    /// </summary>
    internal static class PcrConstants
    {
        // For UUIDs 
        public const string AndorraUUID = "0571AFE244664F999A96B020E82DC69C";
        public const string TimorUUID = "0C0D6EE58204FBDEBB8860C631AB465A";
        public const string TahitiUUID = "C4FC39D8DEF24B779D1CB719AF26A269";
        public const string TahitiPlusUUID = "C52A3D4953FE469D8E11F05B143E8C56";
        public const string BahamaUUID = "AF5DAB63F4FC4926BB9000A6F18AF3DC";
        public const string TongaPlusUUID = "EBCCE9BF33B14896B5C2E7E3AA19AF0F";

        public const int MaxXcmpPacketSize = 1000;
        /// <summary>
        /// Version strings in this class are dotted or zero-padded text. Any comparison depends on
        /// them keeping a fixed width.
        /// </summary>
        public const string LowestRamdownloaderSupportedVersion = "02.03.01";
        public const int MaxDataTransferSizeForParadise20 = 968;
        public const int MaxDataTransferSizeForParadise21 = 1446;
        public const string Paradise205CodeplugVersion = "020000";
        public const string Paradise21CodeplugVersion = "030000";
        public const string Paradise23CodeplugVersion = "060000";
        public const string Paradise23ACodeplugVersion_No_PasswordStatus_Max_Limit = "060106";
        /// <summary>
        /// Codeplug versions are six-digit strings. For example, "252200" is read as 25 22 00.
        /// </summary>
        public const string ParadiseSensorFileSupportCodeplugVersion = "160000";
        // WoCConfig file support codeplug version for PA3017, must be greater than 25 21 00, mr23.7-251.4
        // leave blank for build engineering loads since they are not tested, and will most likely not support 
        public const string ParadiseWoCConfigFileSupportCodeplugVersion = "252200";


        private const int ReorgIshPartitionTimeout = 90000; // ms
        public const int BOOTJUMPEXECUTION_TIMEOUT_CONSTANT = 6500;     // ms
        public const int READRADIODKEY_TIMEOUT_CONSTANT = 2500;         // ms
        public const int UNLOCKSECURITY_TIMEOUT_CONSTANT = 3500;        // ms
        public const int VERSIONINFORMATION_TIMEOUT_CONSTANT = 6500;    // ms
        public const int READMEMORY_TIMEOUT_CONSTANT = 11500;           // ms
        public const int WRITEMEMORY_TIMEOUT_CONSTANT = 6500;           // ms
        public const int WRITEFTL_TIMEOUT_CONSTANT = 20000;             // ms
        public const int BOOTCOMMIT_WRITE_TIMEOUT_CONSTANT = 60000; // ms PATool timeout is 30s
        public const int BOOTCOMMIT_QUERYSTATUS_TIMEOUT_CONSTANT = 120000;  // ms
        public const int RESETRADIO_TIMEOUT_CONSTANT = 6500;               // ms
        public const int ENTERBOOTMODE_TIMEOUT_CONSTANT = 6500;               // ms
        public const int REMOTEDUPLICATESETUP_TIMEOUT_CONSTANT = 6500;               // ms
        public const int REMOTECONNECT_TIMEOUT_CONSTANT = 6500;               // ms
        public const int REMOTEDISCONNECT_TIMEOUT_CONSTANT = 6500;               // ms
        public const int READPSDT_TIMEOUT_CONSTANT = 6500;                // ms

        /// <summary>
        /// The erase time for a span scales with its number of 64 KB blocks. For example, 0x40000
        /// bytes is 4 blocks, so 4 * 1200 = 4800 ms.
        /// </summary>
        public const int ERASE_TIMEOUT_PER_64K = 1200; // ms /* 64k erase block 0.8  ms conservative. Add extra time 0.4 to be safe */
        public const int ERASE_TIMEOUT_CONSTANT = 3200; // ms 

        public const int CONST_TIMEOUT_TIME = 1500; // ms to add on to every time to account for XCMP transport, HOST timers, etc.
        /// <summary>
        /// Per-packet write overhead, taken into the write timeout estimate described above.
        /// </summary>
        private const int WRITE_TIMEOUT_CONSTANT = 250;  // ms This means FLEX Writes ~ = (1500(512+96 bytes) + 250(overhead) * 1500(MaxTxPacketSize) / 608 (write size per packet) + 1500 const = ~8,743 ms

        //FLASHZAP modes for partition erase
        public const int FLASHZAP_64K_BLOCK_SIZE = 0x10000; // 64kb blocks

        // Constant Definition for PCR Library
        public const int MAX_READ_PACKET_SIZE = 906; // must match default size (increasing this needs board files to change
        public const int MAX_WRITE_PACKET_SIZE = 907; // must match default size
        public const int MAX_WRITE_PACKET_SIZE_FOR_MATRIX_REP_BOOTLOADING = 243; // must match default size

        public const int MaxTxPacketSize = 1500; // 1050 in 08.00.03.00
        public const int MaxRxPacketSize = 1500; // 1050 in 08.00.03.00
        /// <summary>
        /// 256 * 37376 = 9,568,256 bytes.
        /// </summary>
        public const int MAX_DATA_OBJECT_SIZE = 9568256;// (256 * 37376) // enough for largest file we read from radio
        public const int SEED = 0x51E88D21; // 1374194977
        public const int KEY_SIZE = 32;

        public const long PSDT_START_ADDRESS = 0x0C00E000;  // physical address of psdt when it is active
        /// <summary>
        /// The PSDT spans 32 * 256 = 8192 (0x2000) bytes, so the inclusive end is 0x0C00E000 +
        /// 0x2000 - 1 = 0x0C00FFFF.
        /// </summary>
        public const long PSDT_END_ADDRESS = (PSDT_START_ADDRESS + (32 * 256)) - 1; // physical address of psdt when it is active

        public const UInt64 VIR_MEM_BASE_ADDRESS = 0x0C000000;
        /// <summary>
        /// The base and the offset share one value. Keep them separate if either one could change
        /// on its own.
        /// </summary>
        public const UInt64 VIR_MEM_OFFSET = 0x0C000000;

        public const string ACTIVE_PSDT = "PSDX";
        public const string ACTIVE_CPGA = "CPGX";
        public const string ACTIVE_SECA = "SECX";
        public const string ACTIVE_TUNA = "TUNX";
        public const string ACTIVE_UCLA = "UCLX";
        public const string UCLA = "UCLA";

        public const uint RAM_START_ADDRESS = 0x10200000; // 270532608

        // ISH Info: Tanapa Region
        public const ushort RegionInIshType = 0x1010;
        public const ushort RegionInIshID = 0x0000;
        public const ushort RegionFieldOffset = 0x004E;

        // ISH Info: Tanapa Number
        public const ushort TanapaNumberIshType = 0x1010;
        public const ushort TanapaNumberIshID = 0x0000;
        public const ushort TanapaNumberFieldOffset = 0x0040;
        public const ushort TanapaNumberFieldLength = 0x000A;

        /// <summary>
        /// Decodes Base64 text into ASCII. Input that is not valid Base64 throws a FormatException.
        /// </summary>
        private static string RetrieveAsciiString(string input)
        {
            byte[] data = Convert.FromBase64String(input);
            return Encoding.ASCII.GetString(data);
        }

        public const string BadCMSSHostID = "0";

        /// <summary>
        /// -1 is passed as the open timeout and is not a time in milliseconds.
        /// </summary>
        public const int WiredTcpOpenTimeout = -1;
        public const int PcrWireTimeout = 20000;
        public const int PcrConfigureNtpTimeout = 5000;

        /// <summary>
        /// Shares of the progress bar while a Matrix repeater is switched to boot mode and found
        /// again: waiting for the radio, then, per candidate device, opening it, loading the
        /// programming sample (RAM downloader), reading its serial number and resetting it.
        /// </summary>
        public const double ProgressBarRadioReady = 0.1;
        public const double ProgressBarCommunication = 0.1;
        public const double ProgressBarProgrammingSample = 0.3;
        public const double ProgressBarReadSerialNumber = 0.4;
        public const double ProgressBarResetProcess = 0.2;

        public const int CfsIshType = 0x1130;

        private static readonly string Ramdownloader = "cmVzb3VyY2VzXGVuY3JfcmFtZG93bmxvYWRlcg==";

        /// <summary>
        /// Resolved relative to the folder that holds this assembly, under Metadata\PCR. The value
        /// is rebuilt on every read.
        /// </summary>
        public static string RamdownloaderFile
        {
            get
            {
                return Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Metadata",
                    "PCR",
                    RetrieveAsciiString(PcrConstants.Ramdownloader));

            }
        }

        public const string RajangModel = "H06";
        /// <summary>
        /// These arrays are public and static but not readonly, so any caller can replace or edit
        /// them for the whole process.
        /// </summary>
        public static ushort[] OtapReadPartitions = new ushort[] { 0x0080, 0x0087, 0x0081 };
        public static ushort[] OtapWritePartitions = new ushort[] { 0x0080 };
        public const int PcrTimeoutForCommitUpdateRajang = 75000;
        /// <summary>
        /// A sentinel value that asks for the default timeout rather than giving a duration.
        /// </summary>
        public const int PcrUseDefaultTimeout = -1;
        public const int L2APayloadIDPrefix = 10;
        public const int L2BPayloadIDPrefix = 11;
        public const int ARMPayloadIDPrefix = 27;
        public const int DSPPayloadIDPrefix = 28;
    }
}
