/*
 * One entry of FlashstrapVersionMapConfig.xml, loaded through XMLConfig by CommConfigManager. It
 * links a model number and a CP range string to a flashstrap name and a hardware ID. All four are
 * plain attribute strings, so nothing is parsed or validated here, and absent attributes stay
 * empty.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class FlashstrapVersionMapRecord
    {
        private string _modelNumber = string.Empty;
        private string _cpRange = string.Empty;
        private string _flashstrapName = string.Empty;
        private string _hardwareId = string.Empty;

        #region Attributes
        [XmlAttribute("ModelNumber")]
        public string ModelNumber { get { return _modelNumber; } set { _modelNumber = value; } }

        [XmlAttribute("CPRange")]
        public string CPRange { get { return _cpRange; } set { _cpRange = value; } }

        [XmlAttribute("FlashstrapName")]
        public string FlashstrapName { get { return _flashstrapName; } set { _flashstrapName = value; } }

        [XmlAttribute("HardwareId")]
        public string HardwareId { get { return _hardwareId; } set { _hardwareId = value; } }
        #endregion
    }
}
