/*
 * Fixed sizes, header flag masks and buffer limits used to build and parse packets of the reliable
 * UDP layer, all static readonly and shared process-wide.
 */
using System;

namespace Pritatro.Common.Communication.RUDP
{
    internal static class RUDPConstants
    {
        public static readonly ushort DEFAULT_SEQ_ACK_NUM = 0;
        public static readonly byte RUDP_HEADER_LEN = 6;

        // Packet Header
        private static readonly byte IP_OPTIONS_LEN = 0;
        /// <summary>
        /// An IPv4 header without options is 20 bytes and the UDP header is 8, so ALL_HEADERS_LEN
        /// totals 34.
        /// </summary>
        private static readonly byte IP_HEADER_LEN = (byte)(20 + IP_OPTIONS_LEN);
        private static readonly byte UDP_HEADER_LEN = 8;
        public static readonly byte ALL_HEADERS_LEN = (byte)(IP_HEADER_LEN + UDP_HEADER_LEN + RUDP_HEADER_LEN); // 20+0+8+6

        // Send/Recv Buffer
        private static readonly ushort RUDP_MIN_FRG_SIZE = (ushort)(IP_HEADER_LEN + UDP_HEADER_LEN + RUDP_HEADER_LEN);

        public static readonly ushort RUDP_MAX_FRG_SIZE = 1024;
        public static readonly ushort RUDP_SEND_BUFF_SIZE = 20 * 1024;
        /// <summary>
        /// 65535 is the largest value a ushort can hold.
        /// </summary>
        public static readonly ushort RUDP_RECV_BUFF_SIZE = 65535;

        /// <summary>
        /// One flag per bit of the header's flag byte, from SYN at the top bit down to FRG at bit
        /// 2; the two low bits hold the version.
        /// </summary>
        public static readonly byte RUDP_HD_SYN_MASK = 0x80;
        public static readonly byte RUDP_HD_ACK_MASK = 0x40;
        public static readonly byte RUDP_HD_EAK_MASK = 0x20;
        public static readonly byte RUDP_HD_RST_MASK = 0x10;
        public static readonly byte RUDP_HD_NUL_MASK = 0x08;
        public static readonly byte RUDP_HD_FRG_MASK = 0x04;
        public static readonly byte RUDP_HD_VER_MASK = 0x03;

        /// <summary>
        /// SDM is the top bit of the SYN section's first reserved byte.
        /// </summary>
        public static readonly byte RUDP_PL_SYN_SDM_MASK = 0x80;

        public static readonly byte RUDP_HEADER_VER = 0x00; // 00b
        public static readonly byte RUDP_PL_SYN_SECTION_LEN = 6;
        public static readonly byte RUDP_PL_SESSION_PARAMS_SECTION_LEN = 6;

        public static readonly int RUDP_DEFAULT_SLIDING_WIN_SIZE = 1;

        public static readonly int RUDP_TIMER_UNIT = 1000; // 1000 microsecond=1 millisecond
    }
}
