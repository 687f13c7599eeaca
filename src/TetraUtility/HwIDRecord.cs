/*
 * One entry of HwIDConfig.xml, loaded through XMLConfig by CommConfigManager, mapping a hardware
 * ID to a base hardware ID, a CPUType and a GemstoneRadioType. The enum attributes must hold
 * member names XmlSerializer can match; otherwise the whole file fails and LoadFile returns an
 * empty table.
 */
using System;
using System.Xml.Serialization;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class HwIDRecord
    {
        private uint _hwID = 0;
        private uint _baseHwID = 0;
        private CPUType _cpuType = 0;
        private GemstoneRadioType _productType = 0;

        #region Attributes
        [XmlAttribute("HwID")]
        public uint HwID { get { return _hwID; } set { _hwID = value; } }

        [XmlAttribute("BaseHwID")]
        public uint BaseHwID { get { return _baseHwID; } set { _baseHwID = value; } }

        [XmlAttribute("CPUType")]
        public CPUType CPUType { get { return _cpuType; } set { _cpuType = value; } }

        [XmlAttribute("ProductType")]
        public GemstoneRadioType ProductType { get { return _productType; } set { _productType = value; } }
        #endregion
    }
}
