using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Resource schedules keyed by resource Name. A second resource with the same Name throws on
    /// Add and stops the read.
    /// </summary>
    public class XmlResourceScheduleCollection : Dictionary<string, XmlResourceSchedule>, IXmlSerializable
    {
        /// <summary>
        /// Collection of Schedule objects associated with this resource schedule collection.
        /// This collection is populated while the resource schedules are read from the XML.
        /// </summary>
        public Dictionary<int, XmlSchedule> Schedules
        {
            get { return _schedules; }
        }
        private Dictionary<int, XmlSchedule> _schedules = new Dictionary<int, XmlSchedule>();

        /// <summary>
        /// Unused.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Construct a collection of XmlResourceSchedule instances from the provided XML's child nodes
        /// </summary>
        /// <param name="reader">XmlReader containing XML from which to construct this set of XmlResourceSchedules</param>
        public void ReadXml(XmlReader reader)
        {
            // Only the resource map is cleared; the flat Schedules map keeps entries from an
            // earlier read.
            Clear();
            if (!reader.IsEmptyElement)
            {
                // Read all the elements in this node into resourceSchedule instances
                while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement))
                {
                    // Each ResourceSchedule is read with XmlSerializer through a subtree reader,
                    // so this subtree bounds its nested hand-written readers.
                    XmlResourceSchedule loadedSchedule = _ser.Deserialize(reader.ReadSubtree()) as XmlResourceSchedule;
                    this.Add(loadedSchedule.Name, loadedSchedule);
                    // Also add the schedule collection built for this resource to the collection of all schedules.
                    // this greatly simplifies retrieval if a list of all schedules (not just those in give resources) is required.
                    foreach (XmlSchedule schedule in loadedSchedule.Schedules)
                    {
                        // The flat Schedules map uses the same ServerId and Id sequence number as
                        // special days. Two resources carrying a schedule with the same pair make
                        // Add throw.
                        int sequenceId = UniqueSequenceNumberGenerator.BuildSequentialNumber(schedule.ServerId, schedule.Id);
                        _schedules.Add(sequenceId, schedule);
                    }
                }
                // This steps off the collection's end element; it is skipped for an empty element,
                // which the outer serialiser has already consumed.
                reader.Read(); //move the reader off the node so the first write won't fail
            }
        }

        /// <summary>
        /// Serialise this collection of schedules out the the XML
        /// </summary>
        /// <param name="writer">XmlWriter to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Only the per-resource data is written; the flat Schedules map is rebuilt when the
            // document is read.
            foreach (XmlResourceSchedule schedule in this.Values)
            {
                _ser.Serialize(writer, schedule);
            }
        }

        // Holds the serialiser instance apprpriate to this object
        private static XmlSerializer _ser = new XmlSerializer(typeof(XmlResourceSchedule), Constants.BaseNamespace);
    }
}
