/*
 * One entry of FlashPackNamesConfig.xml pairing a pack ID with a pack name, both read from XML
 * attributes and left as empty strings when absent.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class FlashPackNamesRecord
    {
        private string _packID = string.Empty;
        private string _packName = string.Empty;

        #region Attributes
        [XmlAttribute("PackID")]
        public string PackID { get { return _packID; } set { _packID = value; } }

        [XmlAttribute("PackName")]
        public string PackName { get { return _packName; } set { _packName = value; } }
        #endregion
    }
}
