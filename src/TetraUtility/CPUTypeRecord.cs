/*
 * Holds one CPU type entry that XmlSerializer reads from or writes to XML attributes;
 * CommConfigManager loads a list of these from CPUTypeConfig.xml through XMLConfig. Each public
 * property wraps a private field, so an attribute missing from the file leaves the field default
 * set below.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class CPUTypeRecord
    {
        private CPUType _cpuType = 0;
        private uint _startAddress = 0x0;
        private uint _releaseIDPtr = 0;
        /// <summary>
        /// Big-endian is used whenever the ByteOrder attribute is absent.
        /// </summary>
        private ByteOrder _byteOrder = ByteOrder.BigEndian;
        private string _platformList = string.Empty;


        #region Attributes
        [XmlAttribute("CPUType")]
        public CPUType CPUType { get { return _cpuType; } set { _cpuType = value; } }

        [XmlAttribute("ByteOrder")]
        public ByteOrder ByteOrder { get { return _byteOrder; } set { _byteOrder = value; } }

        [XmlAttribute("StartAddress")]
        public uint StartAddress { get { return _startAddress; } set { _startAddress = value; } }

        [XmlAttribute("PlatformList")]
        public string PlatformList { get { return _platformList; } set { _platformList = value; } }

        [XmlAttribute("ReleaseIDPtr")]
        public uint ReleaseIDPtr { get { return _releaseIDPtr; } set { _releaseIDPtr = value; } }
        #endregion
    }
}
