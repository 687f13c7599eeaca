/*
 * One entry of MemMapVersionMapConfig.xml linking a model number and a CP range string to a memory
 * map ID string. All three are attribute strings that default to empty and are loaded as a list
 * through XMLConfig.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class MemMapVersionMapRecord
    {
        private string _modelNumber = string.Empty;
        private string _cpRange = string.Empty;
        private string _memMapID = string.Empty;

        #region Attributes
        [XmlAttribute("ModelNumber")]
        public string ModelNumber { get { return _modelNumber; } set { _modelNumber = value; } }

        [XmlAttribute("CPRange")]
        public string CPRange { get { return _cpRange; } set { _cpRange = value; } }

        [XmlAttribute("MemMapID")]
        public string MemMapID { get { return _memMapID; } set { _memMapID = value; } }
        #endregion
    }
}
