using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Special days keyed by a sequence number built from ServerId and Id, so equal Ids on
    /// different servers stay distinct while a repeated pair throws on Add.
    /// </summary>
    public class XmlSpecialDayCollection : Dictionary<int, XmlSpecialDay>, IXmlSerializable
    {
        // Holds the serialiser instance appropriate to this object
        private static XmlSerializer _ser = new XmlSerializer(typeof(XmlSpecialDay), Constants.BaseNamespace);

        /// <summary>
        /// Unused.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Construct a collection of XmlSpecialDay instances from the provided XML's child nodes
        /// </summary>
        /// <param name="reader">XmlReader containing XML from which to construct this set of XmlSpecialDays</param>
        public void ReadXml(XmlReader reader)
        {
            Clear();
            if (!reader.IsEmptyElement)
            {
                // Read all the elements in this node into specialDay instances
                while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement))
                {
                    XmlSpecialDay specialDay = _ser.Deserialize(reader.ReadSubtree()) as XmlSpecialDay;
                    int sequenceId = UniqueSequenceNumberGenerator.BuildSequentialNumber(specialDay.ServerId, specialDay.Id);
                    // The key is rebuilt from the day's own fields, so it always matches the day
                    // after a read. Changing Id or ServerId in memory later leaves the key
                    // unchanged.
                    this.Add(sequenceId, specialDay);
                }

                // This moves past the end tag so the enclosing XmlSerializer resumes on the next
                // sibling. Empty elements skip it.
                reader.Read(); //move the reader off the node so the first write won't fail
            }
        }

        /// <summary>
        /// Serialise the collection of special days out the the XML
        /// </summary>
        /// <param name="writer">XmlWriter to populate with XML each XmlSpecialDay instance</param>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<int, XmlSpecialDay> keyValuePair in this)
            {
                XmlSpecialDay day = keyValuePair.Value;
                _ser.Serialize(writer, day);
            }
        }
    }
}
