namespace Pritatro.Common.Communication {
    /// <summary>
    /// Definitions of image ids and transport constants.
    /// </summary>
    public static class Definitions {

        #region Constants
        /// <summary>
        /// Image ids are four ASCII characters: a type prefix (PDT data, HFW host firmware, DFW DSP
        /// firmware) and a slot suffix. These are compile-time constants, so changing a value
        /// requires rebuilding every assembly that references it.
        /// </summary>
        public const string PSDT_PSDT_A_ID = "PDTA";
        public const string PSDT_PSDT_B_ID = "PDTB";
        public const string PSDT_HOST_FIRMWARE_A_ID = "HFWA";
        public const string PSDT_HOST_FIRMWARE_B_ID = "HFWB";
        public const string PSDT_HOST_FIRMWARE_S_ID = "HFWS";
        public const string PSDT_DSP_FIRMWARE_A_ID = "DFWA";
        /// <summary>
        /// Host firmware has an extra S id that the other image types lack, so code that iterates
        /// slots cannot assume every image type has the same set.
        /// </summary>
        public const string PSDT_DSP_FIRMWARE_B_ID = "DFWB";

        /// <summary>
        /// Communication data packet size.
        /// </summary>
        public const int MaxTransportPacketSize = 1400;
        #endregion

	}


    /// <summary>
    /// Definition of SREC type.
    /// </summary>
    public enum SrecType {
        /// <summary>
        /// Header record
        /// </summary>
        S0 = 0,

        /// <summary>
        /// Data record with two-byte address.
        /// </summary>
        S1 = 1,

        /// <summary>
        /// Data record with three-byte address.
        /// </summary>
        S2,

        /// <summary>
        /// Data record with four-byte address.
        /// </summary>
        S3,

        /// <summary>
        /// Termination record with four-byte address.
        /// </summary>
        S7 = 7,

        /// <summary>
        /// Termination record with three-byte address.
        /// </summary>
        S8,

        /// <summary>
        /// Termination record with two-byte address.
        /// </summary>
        S9,

        /// <summary>
        /// The names the PCR S-record code uses: a data record (written with the address width
        /// its address needs) and the start-address (termination) records.
        /// </summary>
        DataRecord16 = S1,
        StartAddress32 = S7,
        StartAddress24 = S8,
        StartAddress16 = S9
    }
}
