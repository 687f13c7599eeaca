/*
 * One address and size pair within a MemMapRecord map definition, both read as unsigned integer
 * attributes that default to zero.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class MemMapUnit
    {
        private uint _address = 0;
        private uint _size = 0;
       
        [XmlAttribute("Address")]
        public uint Address { get { return _address; } set { _address = value; } }
       
        [XmlAttribute("Size")]
        public uint Size { get { return _size; } set { _size = value; } }        
    }
}
