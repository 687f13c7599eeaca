/*
 * One entry of FlashConfig.xml describing a flash part by flash ID, vendor ID, size and block
 * size, each read from an XML attribute as an unsigned integer. XmlSerializer parses these as
 * decimal, and an absent attribute leaves zero.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class FlashTypeRecord
    {
        private uint _flashID = 0;
        private uint _venderID = 0;
        private uint _blockSize = 0;
        private uint _size = 0;

        #region Attributes

        [XmlAttribute("FlashID")]
        public uint FlashID { get { return _flashID; } set { _flashID = value; } }

        [XmlAttribute("VenderID")]
        public uint VenderID { get { return _venderID; } set { _venderID = value; } }

        [XmlAttribute("Size")]
        public uint Size { get { return _size; } set { _size = value; } }

        [XmlAttribute("BlockSize")]
        public uint BlockSize { get { return _blockSize; } set { _blockSize = value; } }
        #endregion
    }
}
