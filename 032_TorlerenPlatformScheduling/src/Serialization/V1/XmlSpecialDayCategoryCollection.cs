using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Dictionary of special day categories keyed by category Name, written and read as a flat run
    /// of SpecialDayCategory elements. Two categories with the same Name cannot be held at once,
    /// because Add throws on a duplicate key.
    /// </summary>
    public class XmlSpecialDayCategoryCollection : Dictionary<string, XmlSpecialDayCategory>, IXmlSerializable
    {
        /// <summary>
        /// Collection of SpecialDay objects associated with this category collection.
        /// This collection is populated while the categories are read from the XML.
        /// </summary>
        public Dictionary<int, XmlSpecialDay> SpecialDays
        {
            get { return _specialDays; }
        }
        private Dictionary<int, XmlSpecialDay> _specialDays = new Dictionary<int, XmlSpecialDay>();

        /// <summary>
        /// Unused.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Construct each XmlSpecialDayCategory in ths collection from the XML.
        /// Preserve a reference to each contained XmlSpecialDay object for easy future access by the deserialise method.
        /// Note this method does not construct an XmlSpecialDayCategoryCollection instance, because this classes constructor is the default one.
        /// </summary>
        /// <param name="reader">XmlReader containing the XML to be ingested</param>
        public void ReadXml(XmlReader reader)
        {
            // This clears only the category map. The flat SpecialDays map keeps entries from an
            // earlier read, so a second ReadXml on the same instance can hit duplicate keys.
            Clear();
            if (!reader.IsEmptyElement)
            {
                // Read all the elements in this node into specialDayCategory instances
                while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement))
                {
                    XmlSpecialDayCategory loadedCategory = _ser.Deserialize(reader.ReadSubtree()) as XmlSpecialDayCategory;
                    // The reader must land on a category element; a child that deserialises to
                    // something else gives null here, and reading Name from it throws.
                    this.Add(loadedCategory.Name, loadedCategory);
                    // Also add the special days collection built for this category to the collection of all special days.
                    // this greatly simplifies retrieval if a list of all special days (not just those in give categories) is required.
                    foreach (KeyValuePair<int, XmlSpecialDay> entry in loadedCategory.SpecialDays)
                    {
                        // Special days from every category go into one flat map keyed by the same
                        // sequence number as the per-category map. The same key in two categories
                        // makes Add throw and stops the whole read.
                        _specialDays.Add(entry.Key, entry.Value);
                    }
                }
                // This steps past the collection's end element so the outer serialiser continues
                // at the next sibling. An empty element skips this, because the outer serialiser
                // already treats it as consumed.
                reader.Read(); //move the reader off the node so the first write won't fail
            }
        }

        /// <summary>
        /// Serialise this collection of categories out the the XML
        /// </summary>
        /// <param name="writer">XmlWriter to write to.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Categories are written in dictionary enumeration order, with no sorting. The flat
            // SpecialDays map is not written; it is rebuilt from the categories on every read.
            foreach (XmlSpecialDayCategory category in this.Values)
            {
                _ser.Serialize(writer, category);
            }
        }

        // Holds the serialiser instance apprpriate to this object
        private static XmlSerializer _ser = new XmlSerializer(typeof(XmlSpecialDayCategory), Constants.BaseNamespace);
    }
}
