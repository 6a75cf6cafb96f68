/*
 * A Dictionary that XmlSerializer can write and read, because it implements IXmlSerializable
 * itself. Each entry becomes an Item element holding a Key and a Value element, each wrapping the
 * XmlSerializer output for TKey or TValue. The enclosing element is written and opened by the
 * caller, and ReadXml must consume it fully so that the reader ends after it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace System.Collections.Generic
{
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// Entries are copied through Add, so the new dictionary uses the default key comparer
        /// rather than the source's.
        /// </summary>
        public SerializableDictionary(IDictionary<TKey, TValue> dict)
        {
            foreach (var kvp in dict)
            {
                this.Add(kvp.Key, kvp.Value);
            }
        }

        #region IXmlSerializable 
        //must return null: http://msdn.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.getschema.aspx 
        public XmlSchema GetSchema()
        { return null; }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty wrapper element has no end tag, so once the reader has moved past it there
            // is nothing more to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Item");

                reader.ReadStartElement("Key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws if the same key appears twice in the XML.
                this.Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, which leaves the reader after the element as the
            // interface requires.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (TKey key in this.Keys)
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
