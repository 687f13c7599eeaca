/*
 * One entry of ReleaseIDTypeConfig.xml tying a model and a CP range string to a ReleaseIDType,
 * which defaults to None when the attribute is absent. CommConfigManager loads these as a list
 * through XMLConfig.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class ReleaseIDTypeRecord
    {
        private string _modelNumber = string.Empty;
        private string _cpRange = string.Empty;
        private ReleaseIDType _resType = ReleaseIDType.None;

        #region Attributes
        [XmlAttribute("Model")]
        public string Model { get { return _modelNumber; } set { _modelNumber = value; } }

        [XmlAttribute("CPRange")]
        public string CPRange { get { return _cpRange; } set { _cpRange = value; } }

        [XmlAttribute("ReleaseIDType")]
        public ReleaseIDType ReleaseIDType { get { return _resType; } set { _resType = value; } }
        #endregion
    }
}
