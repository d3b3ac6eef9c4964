/*
 * Defines the object model that XmlSerializer reads and writes for a data source's persistence
 * cache: a datasource root holding named properties and named tags, each tag holding named
 * elements that carry a TagValue. The three collections are dictionaries keyed by name that
 * implement IXmlSerializable themselves, so each entry is written as its own child element and
 * read back one subtree at a time by a static serializer built once per item type. All element and
 * attribute names sit in one fixed namespace, which has to match across the attributes and
 * serializers for documents to round-trip.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Torleren.Platform.PSI;

namespace Torleren.Platform.PSI.Server.Serialization.V1
{
    [XmlRoot(ElementName = "datasource", Namespace="http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/", IsNullable=false)]
    public class XmlDataSource
    {
        private XmlPropertyCollection _properties;
        private XmlTagCollection _tags;
        private bool _dirtyFlag;

        [XmlElement(ElementName = "properties", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public XmlPropertyCollection Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        [XmlElement(ElementName = "tags", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public XmlTagCollection Tags 
        {
            get { return _tags; }
            set { _tags = value; }
        }

        /// <summary>
        /// Kept in memory only; XmlIgnore leaves it out of the document, so a freshly deserialized
        /// instance has it false.
        /// </summary>
        [XmlIgnore]
        public bool DirtyFlag
        {
            get { return _dirtyFlag; }
            set { _dirtyFlag = value; }
        }
    }

    // A collection of properties, keyed by the property name
    public class XmlPropertyCollection : Dictionary<string, XmlProperty>, IXmlSerializable
    {
        private static XmlSerializer _ser;

        /// <summary>
        /// Builds the item serializer once for the type and reuses it for every entry on read and
        /// write.
        /// </summary>
        static XmlPropertyCollection()
        {
            _ser = new XmlSerializer(typeof(XmlProperty), "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/");
        }

        /// <summary>
        /// Indexer assignment means a second property with the same name replaces the first instead
        /// of throwing.
        /// </summary>
        public void Add(XmlProperty prop)
        {
            this[prop.Name] = prop;
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects the reader on the collection's start element and clears existing entries first;
        /// an empty element leaves the dictionary empty. Otherwise the first Read steps onto the
        /// first child, and each child goes to the serializer through ReadSubtree, which confines
        /// it to that child and leaves the outer reader on the child's end, so the following Read
        /// moves on to the next sibling.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Clear();

            if (!reader.IsEmptyElement)
            {
                reader.Read();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    using (XmlReader r = reader.ReadSubtree())
                    {
                        XmlProperty prop = _ser.Deserialize(r) as XmlProperty;
                        // Unlike Add(XmlProperty), Dictionary.Add throws ArgumentException on a
                        // duplicate key, so a document repeating a property name fails to load.
                        base.Add(prop.Name, prop);
                    }
                    reader.Read();
                }
                // Consumes the collection's closing tag so the caller's reader continues after it.
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes each entry as its own property element inside the wrapper element that
        /// XmlSerializer has already opened; entry order follows dictionary enumeration.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (XmlProperty property in this.Values)
            {
                _ser.Serialize(writer, property);
            }
        }

        #endregion
    }

    // A collection of tags keyed by the tag name
    public class XmlTagCollection : Dictionary<string, XmlTag>, IXmlSerializable
    {
        private static XmlSerializer _ser;

        static XmlTagCollection()
        {
            _ser = new XmlSerializer(typeof(XmlTag), "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/");
        }

        /// <summary>
        /// Same replace-on-duplicate rule as XmlPropertyCollection.Add.
        /// </summary>
        public void Add(XmlTag tag)
        {
            this[tag.Name] = tag;
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads child tags subtree by subtree as in XmlPropertyCollection.ReadXml; base.Add again
        /// throws on a repeated tag name.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Clear();

            if (!reader.IsEmptyElement)
            {
                reader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    using (XmlReader r = reader.ReadSubtree())
                    {
                        XmlTag tag = _ser.Deserialize(r) as XmlTag;
                        base.Add(tag.Name, tag);
                    }
                    reader.Read();
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (XmlTag tag in this.Values)
            {
                _ser.Serialize(writer, tag);
            }
        }
        #endregion
    }

    // A collection of tag elements keyed by their name
    public class XmlTagElementCollection : Dictionary<string, XmlTagElement>, IXmlSerializable
    {
        private static XmlSerializer _ser;

        static XmlTagElementCollection()
        {
            _ser = new XmlSerializer(typeof(XmlTagElement), "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/");
        }

        public void Add(XmlTagElement tagElement)
        {
            this[tagElement.Name] = tagElement;
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads elements the same way; a repeated element name within one tag throws from
        /// base.Add.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Clear();

            if (!reader.IsEmptyElement)
            {
                reader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    using (XmlReader r = reader.ReadSubtree())
                    {
                        XmlTagElement tagElement = _ser.Deserialize(r) as XmlTagElement;
                        base.Add(tagElement.Name, tagElement);
                    }
                    reader.Read();  
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (XmlTagElement tagElement in this.Values)
            {
                // Elements whose TagValue holds no value payload are skipped, so an element that
                // never got a value is absent from the cache and is not recreated when it is read
                // back.
                if (tagElement.Value.Value != null)
                {
                    _ser.Serialize(writer, tagElement); 
                }
            }
        }
        #endregion
    }  

    [XmlType(TypeName = "property", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
    public class XmlProperty
    {
        private string _name;
        private string _value;

        [XmlAttribute(AttributeName = "name", DataType = "ID", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlElement(ElementName = "value", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    [XmlType(TypeName = "tag", Namespace="http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
    public class XmlTag
    {
        /// <summary>
        /// Starts with an empty collection so a tag built in code can take elements before any
        /// read.
        /// </summary>
        private XmlTagElementCollection _tagElements = new XmlTagElementCollection();
        private string _name;

        [XmlAttribute(AttributeName = "name", DataType="ID", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlElement(ElementName = "elements", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public XmlTagElementCollection TagElements
        {
            get { return _tagElements; }
            set { _tagElements = value; }
        }
    }

    [XmlType(TypeName = "element", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
    public class XmlTagElement
    {
        private string _name;
        private TagValue _value;

        [XmlAttribute(AttributeName = "name", DataType="ID", Namespace = "http://www.zallanex-electric.com/Platform/PSI/DataSource/PersistenceCache/V1/")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAnyElement]
        public TagValue Value
        {
            get { return _value; }
            set { _value = value; }
        }
    } 
}
