using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// A Dictionary serialised as a sequence of Item elements, each holding a Key and a Value
    /// element, with every key and value written by its own XmlSerializer.
    /// </summary>
    [Serializable]
    [XmlRoot("Dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        ///<summary>
        /// Default constructor for the dictionary. Creates a new, empty, dictionary.
        ///</summary>
        public SerializableDictionary()
            : base()
        {
        }

        ///<summary>
        /// Class constructor.
        ///Implemented for completeness, it does not do any additional initialization.
        ///</summary>
        ///<param name="info">Serialization info.</param>
        ///<param name="context">Serialization context.</param>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
        }
       
        #endregion Constructors

        #region IXmlSerializable Members

        ///<summary>
        /// This one has to be implemented, but it is NOT used, so just return NULL
        ///</summary>
        public XmlSchema GetSchema()
        {
            return (null);
        }

        ///<summary>
        /// Reads a dictionary from an Xml document using an XmlReader.
        ///</summary>
        public void ReadXml(XmlReader reader)
        {
            // Create needed serializer classes.
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            // Check to see if we have an empty xml element
            bool wasEmpty = reader.IsEmptyElement;
            // Read the next element (hopefully down a step)
            reader.Read();
            // If we had an empty element, then we have nothing to do.
            if (wasEmpty)
                return;
            // Go through elements until we locate the end element for the dictionary we are reading..
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Each element will have a key, and an item that it is keyed to
                reader.ReadStartElement("Item");
                // Read the key, value and add them to the dictionary
                reader.ReadStartElement("Key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("Value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Add to the dictionary
                Add(key, value);
                reader.ReadEndElement();
                reader.MoveToContent();
            }

            // Consumes the dictionary's own closing tag so the outer reader continues from the
            // element that follows.
            reader.ReadEndElement();
        }

        ///<summary>
        /// Write this dictionary to an Xml doc using the xml writer
        ///</summary>
        public void WriteXml(XmlWriter writer)
        {
            // Make serailizers for key and value
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            // Write all the key,value pairs
            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("Item");
                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                writer.WriteStartElement("Value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
