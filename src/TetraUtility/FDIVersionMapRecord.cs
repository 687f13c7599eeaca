/*
 * One entry of FDIVersionMapConfig.xml, loaded by CommConfigManager through XMLConfig, tying a
 * model number and a CP range string to an FDIVersion. All three come from XML attributes; a
 * missing FdiVersion leaves V5x.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class FDIVersionMapRecord
    {
        private string _modelNumber = string.Empty;
        private string _cpRange = string.Empty;
        private FDIVersion _fdiVersion = FDIVersion.V5x;

        #region Attributes
        [XmlAttribute("ModelNumber")]
        public string ModelNumber { get { return _modelNumber; } set { _modelNumber = value; } }

        [XmlAttribute("CPRange")]
        public string CPRange { get { return _cpRange; } set { _cpRange = value; } }

        [XmlAttribute("FdiVersion")]
        public FDIVersion FDIVersion { get { return _fdiVersion; } set { _fdiVersion = value; } }
        #endregion
    }
}
