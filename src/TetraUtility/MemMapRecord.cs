/*
 * One entry of MemMapConfig.xml: a memory map ID attribute plus a MapDefinition element whose
 * string keys each lead to a list of MemMapUnit address ranges, read in SerializableDictionary's
 * Item/Key/Value layout.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class MemMapRecord
    {
        private string _memMapID = string.Empty;
        /// <summary>
        /// Left null when the MapDefinition element is absent.
        /// </summary>
        private SerializableDictionary<string, List<MemMapUnit>> _mapDefinition;

        #region Attributes
        [XmlAttribute("MemMapID")]
        public string MemMapID { get { return _memMapID; } set { _memMapID = value; } }

        public SerializableDictionary<string, List<MemMapUnit>> MapDefinition { get { return _mapDefinition; } set { _mapDefinition = value; } }
        #endregion
    }
}
