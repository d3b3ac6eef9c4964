using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Custom serialisation implementation for the Special Day object.
    /// Adds a required DateTime->PSI.Timestamp conversion
    /// </summary>
    [XmlRoot(ElementName = "SpecialDay", Namespace = Constants.BaseNamespace)]
    public class XmlSpecialDay : XmlTimestampUtility, IXmlSerializable
    {
        // Element name hardcoded into serialiser. So please change in all region of the code
        const string IdElem = "Id";
        /// <summary>
        /// These names must match between ReadXml and WriteXml. ReadXml compares reader.Name, so a
        /// prefixed element name would not match and would be skipped.
        /// </summary>
        const string ServerIdElem = "ServerId";
        const string ModifiedTimeElem = "ModifiedTime";
        const string DeletedElem = "Deleted";
        const string NameElem = "Name";
        const string StartElem = "Start";
        const string EndElem = "End";

        /// <summary>
        /// The ID of the special day
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// The ID of the server the special day is located on
        /// </summary>
        public int ServerId
        {
            get;
            set;
        }

        /// <summary>
        /// Flag to determine if this special day is deleted
        /// </summary>
        public bool Deleted
        {
            get;
            set;
        }

        /// <summary>
        /// The last time the specialday was modified
        /// </summary>
        public Timestamp ModifiedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Special day name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        // start date
        public Timestamp Start
        {
            get;
            set;
        }

        // end date
        public Timestamp End
        {
            get;
            set;
        }

        // Flag to hold which special day category Id this instance was discovered within
        public int CategoryId
        {
            get;
            set;
        }

        /// <summary>
        /// Unused
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialise an XML instance into a Special Day instance
        /// </summary>
        /// <param name="reader">XmlReader containing the values to read from deserialising the current special day</param>
        public void ReadXml(XmlReader reader)
        {
            // An empty SpecialDay element leaves every property at its default, which for the
            // timestamps is whatever Timestamp defaults to, not the -1 sentinel.
            if (!reader.IsEmptyElement)
            {
                reader.Read();
                // The Read in the condition runs only when the reader is not already on an
                // element, because ReadElementContentAs calls leave it on the next node. That
                // prevents skipping a sibling.
                while (reader.NodeType == XmlNodeType.Element || reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == IdElem)
                        {
                            // ReadElementContentAsInt throws on non-numeric text, which aborts the
                            // whole enclosing collection read.
                            Id = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == ServerIdElem)
                        {
                            ServerId = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == DeletedElem)
                        {
                            Deleted = reader.ReadElementContentAsBoolean();
                        }
                        else if (reader.Name == ModifiedTimeElem)
                        {
                            // Read moves into the text node. An empty element has no text node, so
                            // Value is then taken from whatever node follows.
                            reader.Read();
                            ModifiedTime = base.CreateTimestampFromString(reader.Value);
                        }
                        else if (reader.Name == NameElem)
                        {
                            // Name comes from the raw text node. An empty Name element therefore
                            // does not leave Name as an empty string reliably.
                            reader.Read();
                            Name = reader.Value;
                        }
                        else if (reader.Name == StartElem)
                        {
                            reader.Read();
                            Start = base.CreateTimestampFromString(reader.Value);
                        }
                        else if (reader.Name == EndElem)
                        {
                            reader.Read();
                            End = base.CreateTimestampFromString(reader.Value);
                        }
                        else if (!reader.Read())
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serialise a SpecialDay instance into XML
        /// </summary>
        /// <param name="writer">XmlWriter to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            string elementValue;

            elementValue = Id.ToString();
            writer.WriteElementString(IdElem, elementValue);

            elementValue = ServerId.ToString();
            writer.WriteElementString(ServerIdElem, elementValue);

            // This is written in lower case because ReadElementContentAsBoolean accepts XML
            // booleans only in that form; "True" would fail on read.
            elementValue = Deleted.ToString().ToLowerInvariant();
            writer.WriteElementString(DeletedElem, elementValue);

            // Timestamps outside the valid range are written as the epoch, so they read back as -1
            // rather than as their original value.
            elementValue = CreateTimestampAsString(ModifiedTime);
            writer.WriteElementString(ModifiedTimeElem, elementValue);

            // A null Name is written as an empty element, and reading that back does not restore
            // null.
            writer.WriteElementString(NameElem, Name);

            elementValue = CreateTimestampAsString(Start);
            writer.WriteElementString(StartElem, elementValue);

            elementValue = CreateTimestampAsString(End);
            writer.WriteElementString(EndElem, elementValue);
        }
    }
}
