/*
 * Holds a packet header as a flag byte, header length, sequence number and acknowledgement number,
 * serialised through ObjectSerializer in exactly that order. Each boolean flag reads and writes
 * one masked bit of the flag byte, while VER occupies the bits under the version mask.
 */
using Pritatro.Common.Communication.RUDP.Helper;

namespace Pritatro.Common.Communication.RUDP {
    internal class RUDPPacketHeader : ObjectSerializer {

        private byte _PacketFlags;

        // RUDP packet header flags.

        public bool SYN {
            get => (PacketFlags & RUDPConstants.RUDP_HD_SYN_MASK) > 0;
            set => SetFlagBit(value, RUDPConstants.RUDP_HD_SYN_MASK);
        }

        public bool ACK {
            get => (PacketFlags & RUDPConstants.RUDP_HD_ACK_MASK) > 0;
            set => SetFlagBit(value, RUDPConstants.RUDP_HD_ACK_MASK);
        }

        public bool EAK {
            private get => (PacketFlags & RUDPConstants.RUDP_HD_EAK_MASK) > 0;
            set => SetFlagBit(value, RUDPConstants.RUDP_HD_EAK_MASK);
        }

        public bool RST {
            get => (PacketFlags & RUDPConstants.RUDP_HD_RST_MASK) > 0;
            set => SetFlagBit(value, RUDPConstants.RUDP_HD_RST_MASK);
        }

        public bool NUL {
            get => (PacketFlags & RUDPConstants.RUDP_HD_NUL_MASK) > 0;
            set => SetFlagBit(value, RUDPConstants.RUDP_HD_NUL_MASK);
        }

        public bool FRG {
            get => (PacketFlags & RUDPConstants.RUDP_HD_FRG_MASK) > 0;
            set => SetFlagBit(value, RUDPConstants.RUDP_HD_FRG_MASK);
        }

        public byte VER {
            private get => (byte)(PacketFlags & RUDPConstants.RUDP_HD_VER_MASK);
            set {
                // Clears the version bits, then adds the value; a value with bits outside the mask
                // would carry into the flag bits.
                byte other_mask = unchecked((byte)~RUDPConstants.RUDP_HD_VER_MASK);

                PacketFlags &= other_mask;
                PacketFlags += value;
            }
        }

        private byte PacketFlags {
            get => _PacketFlags;
            set => _PacketFlags = value;
        }

        /// <summary>
        /// Set by RUDPPacketHelper to the packet length divided by two.
        /// </summary>
        public byte HeaderLength { private get; set; }

        public ushort SequenceNumber { get; set; }
        public ushort AcknowledgementNumber { get; set; }

        public override object[] GetObjectList() => new object[] { PacketFlags, HeaderLength, SequenceNumber, AcknowledgementNumber };

        public override void SetObjectList(object[] list) {
            // The casts must match the types and order produced by GetObjectList.
            PacketFlags = (byte)list[0];
            HeaderLength = (byte)list[1];
            SequenceNumber = (ushort)list[2];
            AcknowledgementNumber = (ushort)list[3];
        }

        private void SetFlagBit(bool value, byte mask) {
            // Copies to a local because a property cannot be passed by ref.
            byte flag = PacketFlags;
            Helper.RUDPUtility.CombindFlag(ref flag, value, mask);
            PacketFlags = flag;
        }
    }
}
