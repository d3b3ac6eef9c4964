using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// List rather than dictionary, so duplicate schedules and their order survive a round trip
    /// exactly.
    /// </summary>
    public class XmlScheduleCollection : List<XmlSchedule>, IXmlSerializable
    {
        // Holds the serialiser instance apprpriate to this object
        private static XmlSerializer _ser = new XmlSerializer(typeof(XmlSchedule), Constants.BaseNamespace);

        /// <summary>
        /// Unused.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Construct a collection of XmlSchedule instances from the provided XML's child nodes
        /// </summary>
        /// <param name="reader">XmlReader containing XML from which to construct this set of XmlSchedules</param>
        public void ReadXml(XmlReader reader)
        {
            Clear();
            if (!reader.IsEmptyElement)
            {
                // Read all the elements in this node into Schedule instances
                while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement))
                {
                    XmlSchedule schedule = _ser.Deserialize(reader.ReadSubtree()) as XmlSchedule;
                    this.Add(schedule);
                }
                // serialiser fails if we move the reader off node here.
            }
        }

        /// <summary>
        /// Serialise the collection of schedules out the the XML
        /// </summary>
        /// <param name="writer">XmlWriter to populate with XML each XmlSchedule instance</param>
        public void WriteXml(XmlWriter writer)
        {
            // Schedules are written in list order.
            foreach (XmlSchedule clockEntry in this)
            {
                _ser.Serialize(writer, clockEntry);
            }
        }
    }
}
