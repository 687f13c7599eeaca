/*
 * Wraps a list of records of type T so that XmlSerializer can read a whole configuration file in
 * one call. LoadFile gets the file's XML text through CryptAndZipUtilty and deserializes it; any
 * failure is logged and replaced by an empty configuration.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.TetraUtility
{
    [Serializable]
    public class XMLConfig<T>
    {
        /// <summary>
        /// Starts empty, so the fallback configuration from LoadFile has a list with no records
        /// rather than null.
        /// </summary>
        private List<T> _recordsList = new List<T>();

        public XMLConfig()
        { }

        ///<summary>
        /// The RecordsList getter and setter methods
        ///</summary>
        public List<T> RecordsList
        {
            get { return _recordsList; }
            set { _recordsList = value; }
        }
       
        ///<summary>
        /// Loads the configuration records from the given file, or returns an empty configuration on failure
        ///</summary>
        public static XMLConfig<T> LoadFile(string filePath)
        {
             try
             {
                 XMLConfig<T> conf = null;
                 using (StringReader idTableReader = new StringReader(CryptAndZipUtilty.GetXmlTextWhenDebugOrUnmixDecompressXml(filePath)))
                 {
                     XmlSerializer xmlSerializer = new XmlSerializer(typeof(XMLConfig<T>));
                     conf = xmlSerializer.Deserialize(idTableReader) as XMLConfig<T>;
                 }

                 return conf;
             }
             catch (Exception exp)
             {
                 // Every exception, from a missing file to malformed XML or an unparsable
                 // attribute, lands here, so callers can't tell a failed load from an empty file.
                 TraceLogger.Instance.WriteError("Exception: {0}; Message: {1}", exp,"XMLConfig.LoadFile: Can't load the XMLConfig file");
                 return new XMLConfig<T>();
             }
        }
    }


}
