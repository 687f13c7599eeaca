/*
 * Holds one product group read from a model table element by reflection. SetPropertyFromXmlAttri,
 * shared with TetraRadioModelInfo, copies each attribute named like a public property into it,
 * converted to that property's type.
 */
using System;
using System.Reflection;
using System.Xml;

namespace Pritatro.Common.Communication.TetraUtility
{
    public class TetraProductGroupInfo:ICloneable
    {
        public TetraProductGroupInfo(XmlElement xmlEle)
        {
            SetPropertyFromXmlAttri(this, xmlEle);
        }

        //properties
        public string GroupName { get; set; }
        public string ModelList { get; set; }
        public string ProductLine { get; set; }
        
        public Object Clone()
        {
            return MemberwiseClone();
        }

        internal static void SetPropertyFromXmlAttri(object obj, XmlElement xmlEle)
        {
            if (xmlEle == null)
                return;

           PropertyInfo[] arrPropInfos= obj.GetType().GetProperties();
           foreach (PropertyInfo propertyInfo in arrPropInfos)
           {
               XmlAttribute attribute = xmlEle.Attributes[propertyInfo.Name];
               if (attribute != null)
               {
                   // Throws when the text doesn't convert, such as a non-numeric value for an int
                   // property; attribute names must match property names exactly.
                   var val = Convert.ChangeType(attribute.Value, propertyInfo.PropertyType);
                   propertyInfo.SetValue(obj, val, null);
               }
           }
        }
    }
}
