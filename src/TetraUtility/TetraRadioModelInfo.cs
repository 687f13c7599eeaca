/*
 * Holds one radio model read from a model table element. The shared SetPropertyFromXmlAttri fills
 * properties from same-named attributes and leaves null or zero where an attribute is missing;
 * Codepage and ModelType are parsed as integers.
 */
using System;
using System.Xml;

namespace Pritatro.Common.Communication.TetraUtility
{
    public class TetraRadioModelInfo:ICloneable
    {
        public TetraRadioModelInfo(XmlElement xmlEle)
        {
            TetraProductGroupInfo.SetPropertyFromXmlAttri(this, xmlEle);
        }

        //properties
        public string BandType { get; set; }
        public int Codepage { get; set; }
        public string Description { get; set; }
        public string FlashPackSupport { get; set; }
        public string MarketingName { get; set; }      
        public string ModelNumber { get; set; }       
        
        public int ModelType { get; set; }
        public string PlatformIDList { get; set; }
        public string ProductLine { get; set; }
        public string RegionType { get; set; }
        public string UniqueModelNumber { get; set; }                 

        /// <summary>
        /// A shallow copy is enough because every property is a string or int.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }
    }
}
