/*
 * One entry of ModelHwIDMapConfig.xml holding a common model number and a hardware ID list as raw
 * attribute strings, which stay null when absent.
 */
using System;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class ModelHwIDMapRecord
    {

        #region Attributes
        [XmlAttribute("CommonModelNumber")]
        public string CommonModelNumber { get; set; }

        [XmlAttribute("HwIDList")]
        public string HwIDList { get; set; }
        #endregion
    }
}
