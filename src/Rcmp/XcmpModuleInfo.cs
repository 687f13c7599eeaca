namespace Pritatro.Common.Communication.Rcmp
{
    using System;
    using Pritatro.Common.Communication.Utility;

    /// <summary>
    /// Implementation of RCMP message that reads or writes Module Information
    /// </summary>
    public class XcmpModuleInfo : RcmpBaseMessage
    {
        /// <summary>
        /// Flags that indicate the type of module
        /// Note: These enum values are different than the device file. 
        ///       We publish here what Board wants in the message. 
        /// </summary>
        public enum ModuleID : byte
        {
            /// <summary>
            /// Represents the device module type
            /// </summary>
            Device = 0x00,

            /// <summary>
            /// Represents the modem module type
            /// </summary>
            Modem = 0x01,

            /// <summary>
            /// Represents the power supply module type
            /// </summary>
            PowerSupply = 0x02,

            /// <summary>
            /// Represents the power amplifier module type
            /// </summary>
            PowerAmplifier = 0x03,

            /// <summary>
            /// Represents the front panel module type
            /// </summary>
            FrontPanel = 0x04,

            /// <summary>
            /// Represents the wireline module type
            /// </summary>
            WirelineBoard = 0x05,

            /// <summary>
            /// Represents the expansion board module (WIFI, Bluetooth)
            /// </summary>
            ExpansionBoard = 0x06,

            // Other spellings used by the callers
            Ethernet = Modem,
            Bluetooth = ExpansionBoard,
        }

        /// <summary>
        /// Flags that indicate the function type
        /// Note: These enum values are different than the device file. 
        ///       We publish here what Board wants in the message. 
        /// </summary>
        public enum FunctionType : byte
        {
            /// <summary>
            /// Read module information
            /// </summary>
            Read = 0x00,

            /// <summary>
            /// Write module information
            /// </summary>
            Write = 0x01,

            /// <summary>
            /// Lock module information
            /// </summary>
            Lock = 0x02,

            /// <summary>
            /// Unlock module information
            /// </summary>
            UnLock = 0x03,

            // Other spellings used by the callers
            ExecuteOperationTypeWrite = Read,
        }

        /// <summary>
        /// Flags that indicate the data type
        /// Note: These enum values are different than the device file. 
        ///       We publish here what Board wants in the message. 
        /// </summary>
        public enum DataType : byte
        {
            /// <summary>
            /// Serial number
            /// </summary>
            SerialNumber = 0x00,

            /// <summary>
            /// Vendor identifier
            /// </summary>
            VendorIdentifier = 0x01,

            /// <summary>
            /// Kit number
            /// </summary>
            KitNumber = 0x02,

            /// <summary>
            /// Repeater identifier
            /// </summary>
            RepeaterIdentifier = 0x03,

            /// <summary>
            /// Build date
            /// </summary>
            BuildDate = 0x04,

            /// <summary>
            /// Last modified date
            /// </summary>
            LastModifiedDate = 0x05,

            /// <summary>
            /// In use date
            /// </summary>
            InUseDate = 0x06,

            /// <summary>
            /// Hardware version
            /// </summary>
            HardwareVersion = 0x07,

            /// <summary>
            /// Software version
            /// </summary>
            SoftwareVersion = 0x08,

            /// <summary>
            /// MAC address
            /// </summary>
            MACAddress = 0x09,

            /// <summary>
            /// Device type
            /// </summary>
            DeviceType = 0x0A,

            /// <summary>
            /// Vendor build location
            /// </summary>
            VendorBuildLocation = 0x0B,

            // Other spellings used by the callers
            MacAddressForEth = MACAddress,
        }

        private readonly byte m_function;
        private readonly byte m_moduleID;
        private readonly byte m_dataType;
        private readonly byte m_dataSize;
        private readonly byte[] m_dataValue;

        /// <summary>
        /// Mac Address Port 1
        /// </summary>
        public string MacAddressPort1 { get; private set; }

        /// <summary>
        /// Mac Address Port 2
        /// </summary>
        public string MacAddressPort2 { get; private set; }
        private const int MACLENGTH = 6;
        private const string MAC1 = "01";
        private const string MAC2 = "02";

        /// <summary>
        /// WIFIMacAddressPort1
        /// </summary>
        public string WIFIMacAddressPort1 { get; private set; }
        /// <summary>
        /// WIFIMacAddressPort2
        /// </summary>
        public string WIFIMacAddressPort2 { get; private set; }

        /// <summary>
        /// CTor
        /// </summary>
        /// <param name="function"></param>
        /// <param name="modeleID"></param>
        /// <param name="dataType"></param>
        /// <param name="datasize"></param>
        /// <param name="dataValue"></param>
        public XcmpModuleInfo(FunctionType function, ModuleID modeleID, DataType dataType,
            byte datasize, byte[] dataValue)
        {
            Opcode = 0x0461;
            m_function = (byte)function;
            m_moduleID = (byte)modeleID;
            m_dataType = (byte)dataType;
            m_dataSize = datasize;
            m_dataValue = dataValue;
        }


        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Power amplifier requests omit the size and value fields.
            if (m_moduleID == (byte)ModuleID.PowerAmplifier)
            {
                return ConstructBytes(buffer, offset, Opcode, m_function, m_moduleID, m_dataType);
            }
            else
            {
                return ConstructBytes(buffer, offset,
                    Opcode, m_function, m_moduleID,
                    m_dataType, m_dataSize, m_dataValue);
            }
        }


        /// <summary>
        /// Decode reply RCMP message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // MAC addresses are parsed only for modules 0x01 and 0x06.
            if (((m_moduleID == 0x01) || (m_moduleID == 0x06))) // Local or extra(WiFi/BlueTooth) module
            {
                if (((byte)ReplyResult == 0x00) && (length > RcmpBasicReplyHeaderSize))
                {
                    Object[] paramList = new Object[5];
                    paramList[0] = byteObj;
                    paramList[1] = byteObj;
                    paramList[2] = byteObj;
                    paramList[3] = byteObj;
                    paramList[4] = byteArrayObj;

                    DecodeBytes(
                        replyBuffer, offset + RcmpBasicReplyHeaderSize,
                        length - RcmpBasicReplyHeaderSize, paramList);

                    // Only a read with a one-byte value of 0 yields MACs; this dereferences the
                    // request value, so it must not be null.
                    if ((m_function == 0x00) && (m_dataSize == 0x01) && (m_dataValue[0] == 0))  // Read function
                    {
                        int mdsize = 0;
                        int.TryParse(paramList[3].ToString(), out mdsize);

                        // each entry in paramList[4] holds
                        //           1(port) + 6(mac address length) = 7 bytes
                        int num_macs = (mdsize / MACLENGTH);

                        if (num_macs >= 1)
                        {
                            for (int i = 0; i < num_macs; i++)
                            {
                                // The stride is seven bytes: a hex string such as
                                // "01-AA-BB-CC-DD-EE-FF", where the first two characters are the
                                // port and Substring(3) is the address.
                                string macAddress = System.BitConverter.ToString(paramList[4] as byte[], ((i * MACLENGTH) + (i)), 7);

                                if (m_moduleID == 0x01)
                                {
                                    // Eg: 01:AA:BB:CC:DD:EE:FF
                                    if (macAddress.Substring(0,2) == MAC1)
                                    {
                                        MacAddressPort1 = macAddress.Substring(3);
                                    }
                                    else if (macAddress.Substring(0,2) == MAC2)
                                    {
                                        MacAddressPort2 = macAddress.Substring(3);
                                    }
                                }
                                if (m_moduleID == 0x06)
                                {
                                    if (macAddress.Substring(0,2) == MAC1)
                                    {
                                        WIFIMacAddressPort1 = macAddress.Substring(3);
                                    }
                                    else if (macAddress.Substring(0,2) == MAC2)
                                    {
                                        WIFIMacAddressPort2 = macAddress.Substring(3);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
