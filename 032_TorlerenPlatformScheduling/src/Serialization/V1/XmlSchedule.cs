/*
 * XmlSchedule reads and writes one schedule entry's XML by hand through IXmlSerializable. ReadXml
 * walks the child elements, matches them by name and fills the properties. WriteXml writes them in
 * a fixed order. Timestamps pass through the inherited XmlTimestampUtility string helpers, and a
 * nested Recurrence element goes through a shared static XmlSerializer in both directions.
 * Equality compares every property by value, so two separately deserialised copies with the same
 * content are equal.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torleren.Platform.PSI;


namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Custom serialisation implementation for the Schedule object.
    /// Adds a requried DateTime->PSI.Timestamp conversion, and a custom Recurring Pattern serialiser.
    /// </summary>
    [XmlRoot(ElementName = "Schedule", Namespace = Constants.BaseNamespace)]
    public class XmlSchedule : XmlTimestampUtility, IXmlSerializable
    {
        // Element name hardcoded into serialiser. So please change in all region of the code
        const string IdElem = "Id";
        const string ServerIdElem = "ServerId";
        const string ModifiedTimeElem = "ModifiedTime";
        const string DeletedElem = "Deleted";
        const string StateElem = "State";
        const string StartElem = "Start";
        const string EndElem = "End";
        const string DescElem = "Description";
        const string RecurrenceElem = "Recurrence";

        /// <summary>
        /// XmlResourceScheduleCollection builds its dictionary key from ServerId and Id with
        /// BuildSequentialNumber and adds it with Dictionary.Add, so a repeated pair across loaded
        /// resources throws during loading.
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        public int ServerId
        {
            get;
            set;
        }

        public bool Deleted
        {
            get;
            set;
        }

        public Timestamp ModifiedTime
        {
            get;
            set;
        }

        public string State
        {
            get;
            set;
        }

        public Timestamp Start
        {
            get;
            set;
        }

        public Timestamp End
        {
            get;
            set;
        }
        
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Recurrence class for data persistence to XML
        /// </summary>
        public XmlScheduleRecurrence Recurrence
        {
            get;
            set;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialise an XML instance into a Schedule instance
        /// </summary>
        /// <param name="reader">XmlReader containing the values to read from deserialising the current Resource schedule</param>
        public void ReadXml(XmlReader reader)
        {
            // An empty Schedule element leaves every property at its default: 0, false, null, or
            // the default Timestamp.
            if (!reader.IsEmptyElement)
            {
                reader.Read();
                // ReadElementContentAs* calls consume the whole element and leave the reader on
                // the following node. Checking for Element first stops the loop from skipping that
                // node with an extra Read. Text and end-tag nodes fall through and are passed over
                // by the Read in the condition.
                while (reader.NodeType == XmlNodeType.Element || reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == IdElem)
                        {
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
                            // Read moves onto the text node whose Value holds the date. If the
                            // element is empty, Read lands on the next element instead, its Value
                            // is an empty string, the parse fails, and the timestamp becomes -1.
                            reader.Read();
                            ModifiedTime = base.CreateTimestampFromString(reader.Value);
                        }
                        else if (reader.Name == StateElem)
                        {
                            reader.Read();
                            // The same position rule applies here. A State written as null comes
                            // out as an empty element, so on reading State gets the next element's
                            // empty Value, and the loop then handles that element.
                            State = reader.Value;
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
                        else if (reader.Name == DescElem)
                        {
                            reader.Read();
                            Description = reader.Value;
                        }
                        else if (reader.Name == RecurrenceElem)
                        {
                         // WriteXml writes Recurrence only when it is non-null, so a schedule
                         // without this element keeps Recurrence null.
                         Recurrence = _ser.Deserialize(reader.ReadSubtree()) as XmlScheduleRecurrence;
                        }
                        else if (!reader.Read())
                        {
                            // An unrecognised element is stepped into rather than parsed. Reading
                            // stops once no nodes remain.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serialise a Schedule instance into XML
        /// </summary>
        /// <param name="writer">XmlWriter to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            string elementValue;

            // ReadXml matches children by name, so this write order matters only to other readers
            // of the file.
            elementValue = Id.ToString();
            writer.WriteElementString(IdElem, elementValue);

            elementValue = ServerId.ToString();
            writer.WriteElementString(ServerIdElem, elementValue);

            // Boolean.ToString gives "True", which xs:boolean and ReadElementContentAsBoolean
            // reject. Lowercasing produces "true" or "false".
            elementValue = Deleted.ToString().ToLowerInvariant();
            writer.WriteElementString(DeletedElem, elementValue);

            // A timestamp of 0 or below is written as the file-time epoch. That date is not
            // greater than DateTime.FromFileTime(0), so on reading it comes back as -1, not 0.
            elementValue = CreateTimestampAsString(ModifiedTime);
            writer.WriteElementString(ModifiedTimeElem, elementValue);

            writer.WriteElementString(StateElem, State);

            elementValue = CreateTimestampAsString(Start);
            writer.WriteElementString(StartElem, elementValue);

            elementValue = CreateTimestampAsString(End);
            writer.WriteElementString(EndElem, elementValue);

            writer.WriteElementString(DescElem, Description);

            // The Recurrence element is emitted only here, through the static _ser serialiser
            // shared with ReadXml.
            if (Recurrence != null)
            {
                _ser.Serialize(writer, Recurrence);
            }
        }

        /// <summary>
        /// Compares two schedules.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            XmlSchedule p = obj as XmlSchedule;

            // Casting to object makes this a reference null check rather than a call to the
            // overloaded == operator.
            if ((object)p == null)
            {
                return false;
            }

            // Recurrence uses the overloaded XmlScheduleRecurrence == operator, so two null
            // recurrences are equal and non-null ones are compared field by field. State and
            // Description use string value equality.
            return ((Id == p.Id) &&
                    (ServerId == p.ServerId) &&
                    (Deleted == p.Deleted) &&
                    (ModifiedTime == p.ModifiedTime) &&
                    (State == p.State) &&
                    (Start == p.Start) &&
                    (End == p.End) &&
                    (Description == p.Description) &&
                    (Recurrence == p.Recurrence));
        }

        /// <summary>
        /// Compares two schedules.
        /// </summary>
        public bool Equals(XmlSchedule p)
        {

            if ((object)p == null)
            {
                return false;
            }

            return ((Id == p.Id) &&
                    (ServerId == p.ServerId) &&
                    (Deleted == p.Deleted) &&
                    (ModifiedTime == p.ModifiedTime) &&
                    (State == p.State) &&
                    (Start == p.Start) &&
                    (End == p.End) &&
                    (Description == p.Description) &&
                    (Recurrence == p.Recurrence));
        }

        /// <summary>
        /// Returns the hash code of the schedule.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;

            // Each field is combined with XOR, so fields that are equal under Equals give equal
            // hashes. Id and ServerId are XORed directly, so Id 3 with ServerId 3 contributes 0,
            // the same as Id 7 with ServerId 7.
            result ^= Id ^ ServerId ^ Deleted.GetHashCode() ^ ModifiedTime.GetHashCode() ^ Start.GetHashCode() ^ End.GetHashCode();

            // A null string adds nothing, which keeps the hash defined for schedules read from
            // sparse XML.
            if (State != null)
            {
                result ^= State.GetHashCode();
            }

            if (Description != null)
            {
                result ^= Description.GetHashCode();
            }

            if (Recurrence != null)
            {
                result ^= Recurrence.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Compares two schedules.
        /// </summary>
        public static bool operator == (XmlSchedule a, XmlSchedule b)
        {

            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                // ReferenceEquals covers the case where both are null before any member is
                // touched.
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                // The object casts keep these null tests from calling this operator again.
                return false;
            }

            return ((a.Id == b.Id) &&
                    (a.ServerId == b.ServerId) &&
                    (a.Deleted == b.Deleted) &&
                    (a.ModifiedTime == b.ModifiedTime) &&
                    (a.State == b.State) &&
                    (a.Start == b.Start) &&
                    (a.End == b.End) &&
                    (a.Description == b.Description) &&
                    (a.Recurrence == b.Recurrence));
        }

        /// <summary>
        /// This is defined as the negation of == so that the two operators can never disagree.
        /// </summary>
        public static bool operator != (XmlSchedule a, XmlSchedule b)
        {
            return !(a == b);
        }

        #region private members

        // Holds the serialiser instance appropriate to this object
        private static XmlSerializer _ser = new XmlSerializer(typeof(XmlScheduleRecurrence), Constants.BaseNamespace);

        #endregion private members

    }
}
