/*
 * Defines the payload sections carried after a packet header. Each is an ObjectSerializer that
 * lists its fields in wire order through GetObjectList and takes them back through SetObjectList.
 * The handshake section bundles a SYN section, a session-parameters section or both, chosen by
 * HSContent, which also sets its byte length. The data section wraps a raw byte array whose length
 * is recomputed on every read of PayloadLen. Lengths are held in a byte, so a payload reports at
 * most 255.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.RUDP.Helper;
using System;

namespace Pritatro.Common.Communication.RUDP
{
    internal abstract class RUDPPayload : ObjectSerializer
    {
        /// <summary>
        /// Derived classes set this length through the protected setter.
        /// </summary>
        private byte payloadLen = 0;

        public virtual byte PayloadLen
        {
            get
            {
                return payloadLen;
            }

            protected set
            {
                payloadLen = value;
            }
        }
    }

    internal class RUDP_PL_HANDSHAKE_DATA_SECTION : RUDPPayload
    {
        HandshakeContent Content;

        #region Overload

        /// <summary>
        /// If all member has been initialized, then use this function to serialize member
        /// 
        /// No reference is allowed here. In this way we can't ensure legal data in buffer    
        /// </summary>
        /// <returns></returns>
        public override Object[] GetObjectList()
        {
            Object[] objList;
            // The content kind decides which sections are serialized and in what order.
            // SESSION_PARAMS gives the session section alone, SYN_WITH_SESSION_PARAMS gives SYN
            // then session, and any other kind gives the SYN section alone.
            if (Content == HandshakeContent.SESSION_PARAMS)
            {
                objList = new Object[]{
                    SESSION_PARAMS_SECTION
                };
            }
            else if (Content == HandshakeContent.SYN_WITH_SESSION_PARAMS)
            {
                objList = new Object[]{
                    SYN_SECTION,
                    SESSION_PARAMS_SECTION
                };
            }
            else
            {
                objList = new Object[]{
                    SYN_SECTION
                };
            }
            return objList;
        }

        /// <summary>
        /// Set member with deserialized list
        /// </summary>
        /// <param name="list"></param>
        public override void SetObjectList(Object[] list)
        {
            // list[0] is a SYN section, unless SESSION_PARAMS content serialized only the
            // session section.
            if (list[0] is RUDP_PL_SESSION_PARAMS_SECTION)
            {
                SESSION_PARAMS_SECTION = (RUDP_PL_SESSION_PARAMS_SECTION)list[0];
                return;
            }
            SYN_SECTION = (RUDP_PL_SYN_SECTION)list[0];
            // A second element is cast to the session section, so an element of any other type
            // throws InvalidCastException.
            if (list.Length == 2)
            {
                SESSION_PARAMS_SECTION = (RUDP_PL_SESSION_PARAMS_SECTION)list[1];
            }
        }

        #endregion

        public HandshakeContent HSContent
        {
            private get
            {
                return Content;
            }
            set
            {
                Content = value;
                // Each branch builds fresh sections, so reassigning HSContent discards earlier
                // section values and drops the section the new kind does not use. Lengths: 6 for
                // session only, 6 + 6 = 12 for both, and 6 for SYN only.
                if (Content == HandshakeContent.SESSION_PARAMS)
                {
                    PayloadLen = RUDPConstants.RUDP_PL_SESSION_PARAMS_SECTION_LEN;
                    SESSION_PARAMS_SECTION = new RUDP_PL_SESSION_PARAMS_SECTION();
                    SESSION_PARAMS_SECTION.initialize_RUDP_PL_SESSION_PARAMS_SECTION();
                    SYN_SECTION = null;
                }
                else if (Content == HandshakeContent.SYN_WITH_SESSION_PARAMS)
                {
                    PayloadLen = (byte)(RUDPConstants.RUDP_PL_SYN_SECTION_LEN + RUDPConstants.RUDP_PL_SESSION_PARAMS_SECTION_LEN);
                    SYN_SECTION = new RUDP_PL_SYN_SECTION();
                    SYN_SECTION.initialize_RUDP_PL_SYN_SECTION();
                    SESSION_PARAMS_SECTION = new RUDP_PL_SESSION_PARAMS_SECTION();
                    SESSION_PARAMS_SECTION.initialize_RUDP_PL_SESSION_PARAMS_SECTION();
                }
                else
                {
                    PayloadLen = RUDPConstants.RUDP_PL_SYN_SECTION_LEN;
                    SYN_SECTION = new RUDP_PL_SYN_SECTION();
                    SYN_SECTION.initialize_RUDP_PL_SYN_SECTION();
                    SESSION_PARAMS_SECTION = null;
                }
            }
        }

        public RUDP_PL_HANDSHAKE_DATA_SECTION() { }

        public void initialize_RUDP_PL_HANDSHAKE_DATA_SECTION(HandshakeContent content)
        {
            // RUDPPacket's constructor calls this to pick the handshake layout.
            HSContent = content;
        }

        public RUDP_PL_SYN_SECTION SYN_SECTION
        {
            get;
            private set;
        }
        public RUDP_PL_SESSION_PARAMS_SECTION SESSION_PARAMS_SECTION
        {
            get;
            private set;
        }
    }

    internal class RUDP_PL_SYN_SECTION : RUDPPayload
    {
        private byte _Reserve1;

        // SYN sequence delivery mode
        public bool SDM
        {
            private get
            {
                // Any value with the 0x80 bit set in Reserve1 reads as true.
                return ((Reserve1 & RUDPConstants.RUDP_PL_SYN_SDM_MASK) > 0);
            }
            set
            {
                // Reserve1 is copied to a local because a property cannot be passed by ref, then
                // written back after CombindFlag updates the bit.
                byte val = Reserve1;
                Helper.RUDPUtility.CombindFlag(ref val, value, RUDPConstants.RUDP_PL_SYN_SDM_MASK);
                Reserve1 = val;
            }
        }

        #region Overload
        /// <summary>
        /// If all member has been initialized, then use this function to serialize member
        /// </summary>
        /// <returns></returns>
        public override Object[] GetObjectList()
        {
            // MUACK, MSS, Reserve1, Reserve2 is the wire order; 2 + 2 + 1 + 1 bytes match the 6 of
            // RUDP_PL_SYN_SECTION_LEN.
            return new Object[] { MUACK, MSS, Reserve1, Reserve2};
        }

        /// <summary>
        /// Set member with deserialized list
        /// </summary>
        /// <param name="list"></param>
        public override void SetObjectList(Object[] list)
        {
            // Unboxing needs the exact types, so the deserializer must hand back ushort for the
            // first two entries and byte for the last two, or the casts throw.
            MUACK = (ushort)list[0];
            MSS = (ushort)list[1];
            Reserve1 = (byte)list[2];
            Reserve2 = (byte)list[3];
        }
        #endregion

        public RUDP_PL_SYN_SECTION() { }

        public void initialize_RUDP_PL_SYN_SECTION()
        {
            // A fixed length of 6 lets PacketLength count this section before any field is filled.
            PayloadLen = RUDPConstants.RUDP_PL_SYN_SECTION_LEN;
        }

        // What I will accept
        public UInt16 MUACK { private get; set; }
        // What should you send me
        public UInt16 MSS { get; set; }

        private byte Reserve1
        {
            get
            {
                return _Reserve1;
            }
            set
            {
                _Reserve1 = value;
            }
        }
        private byte Reserve2 { get; set; }
    }

    internal class RUDP_PL_SESSION_PARAMS_SECTION : RUDPPayload
    {
        #region Overload
        /// <summary>
        /// If all member has been initialized, then use this function to serialize member
        /// </summary>
        /// <returns></returns>
        public override Object[] GetObjectList()
        {
            // Six one-byte values make a 6-byte section, and the order here is the wire order.
            Object[] objList = new Object[] {
                Max_Number_of_Retries, Time_Between_Retries, Retry_Curve_Shape, 
                Max_Time_Between_Retries, Inactivity_Timeout, Close_Wait_Timeout
            };
            return objList;
        }

        /// <summary>
        /// Set member with deserialized list
        /// </summary>
        /// <param name="list"></param>
        public override void SetObjectList(Object[] list)
        {
            // Each entry must be a boxed byte, since unboxing to byte fails for other types. A
            // retry count above 255 cannot be carried in this section.
            Max_Number_of_Retries = (byte)list[0];
            Time_Between_Retries = (byte)list[1];
            Retry_Curve_Shape = (byte)list[2];
            Max_Time_Between_Retries = (byte)list[3];
            Inactivity_Timeout = (byte)list[4];
            Close_Wait_Timeout = (byte)list[5];
        }
        #endregion

        public RUDP_PL_SESSION_PARAMS_SECTION() { }

        public void initialize_RUDP_PL_SESSION_PARAMS_SECTION()
        {
            // Both section-length constants are 6, which is the byte count the six fields occupy.
            PayloadLen = RUDPConstants.RUDP_PL_SYN_SECTION_LEN;
        }

        public byte Max_Number_of_Retries { get; set; }
        public byte Time_Between_Retries { get; set; }
        public byte Retry_Curve_Shape { get; set; }
        public byte Max_Time_Between_Retries { get; set; }
        public byte Inactivity_Timeout { get; set; }
        public byte Close_Wait_Timeout { get; set; }
    }

    internal class RUDP_PL_DATA_SECTION : RUDPPayload
    {
        // Declared as byte[] here for the convenience of multi-messages
        private Byte[] data = new Byte[0];
        /// <summary>
        /// Private alias for the backing array, used by the serializer methods.
        /// </summary>
        private Byte[] _data { get { return data; } set { data = value; } }

        #region Overload
        /// <summary>
        /// Serialize member separatly
        /// </summary>
        /// <returns></returns>
        public override Object[] GetObjectList()
        {
            // The whole array is one list entry, so its full length is serialized.
            return new Object[] { _data };
        }

        /// <summary>
        /// Set member with deserialized list
        /// </summary>
        /// <param name="list"></param>
        public override void SetObjectList(Object[] list)
        {
            _data = (byte[])list[0];
        }
        #endregion

        // Constructor for initializing an empty buffer
        public RUDP_PL_DATA_SECTION()
        {
            // The field initializer supplies an empty array, so PayloadLen starts at 0.
            if (_data != null)
            {
                PayloadLen = (byte)_data.Length;
            }
        }
        /// <summary>
        /// Keeps the given array without copying it and sets the length from it.
        /// </summary>
        private RUDP_PL_DATA_SECTION(byte[] data)
        {
            _data = data;
            PayloadLen = (byte)_data.Length;
        }

        /// <summary>
        /// This property is ugly and dangerous, you should know this if you want using it
        /// </summary>
        public Byte[] Data
        {
            // The array is returned and stored by reference with no copy, so writes into it by
            // either side change this payload directly.
            get { return _data; }
            set { _data = value; }
        }

        public override byte PayloadLen
        {
            get
            {
                // The length is refreshed from the current array on each read, so assigning Data
                // updates PayloadLen without a setter call. The cast keeps only the low eight
                // bits, so a 300-byte array reports 44. A null array leaves the last stored length
                // in place.
                if (_data != null)
                {
                    base.PayloadLen = (byte)_data.Length;
                }

                return base.PayloadLen;
            }
        }
    }
}
