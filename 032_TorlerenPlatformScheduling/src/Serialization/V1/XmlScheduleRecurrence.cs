using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torleren.Platform.PSI;


namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Custom serialisation implementation for the Schedule Recurrence object.
    /// Adds a required DateTime->PSI.Timestamp conversion
    /// </summary>
    [XmlRoot(ElementName = "Recurrence", Namespace = Constants.BaseNamespace)]
    public class XmlScheduleRecurrence : XmlTimestampUtility, IXmlSerializable
    {
        // Element name hardcoded into serialiser. So please change in all region of the code
        const string FrequencyElem = "Frequency";
        /// <summary>
        /// These element names are matched exactly on read and must stay identical to those written
        /// below.
        /// </summary>
        const string IntervalElem = "Interval";
        const string DayOfWeekElem = "DayOfWeek";
        const string DayOfWeekMaskElem = "DayOfWeekMask";
        const string MaxRecurrencesElem = "MaxRecurrences";
        const string RecursUntilElem = "RecursUntil";
        const string DayOrdinalElem = "DayOrdinal";
        const string DayOfMonthElem = "DayOfMonth";
        const string MonthOfYearElem = "MonthOfYear";
        const string SpecialDaysIncludedElem = "SpecialDaysIncluded";
        const string SpecialDaysCategoriesElem = "SpecialDaysCategories";

        /// <summary>
        /// Represents the Recurrence Frequency
        /// </summary>
        public int Frequency
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the interval between events.
        /// </summary>
        public int Interval
        {
            get;
            set;
        }

        /// <summary>
        /// An integer representation of the enumeration of the days of the week as used by this scheduling provider and InTouch 10.x.
        /// </summary>
        public int DayOfWeek
        {
            get;
            set;
        }

        /// <summary>
        /// Bitmask of days of THIS MONTH that should recur.
        /// </summary>
        public int DayOfWeekMask
        {
            get;
            set;
        }

        /// <summary>
        /// The maximum number of event occurrences that will occur.
        /// Valid only when RecursionUntil is negative (no end date).
        /// </summary>
        public int MaxRecurrences
        {
            // Per the property's own note this is meaningful only when RecursUntil is negative.
            // Both are always written regardless.
            get;
            set;
        }

        /// <summary>
        /// Recurrence finishes on this date.  If less the zero then there is no end date.
        /// </summary>
        public Timestamp RecursUntil
        {
            // A negative value means no end date. It is written as the epoch string and read back
            // as -1, so any negative value round-trips as -1.
            get;
            set;
        }

        /// <summary>
        /// Nth month (Human counted from 1, following .Net Compact, not .Net Desktop indexes).
        /// </summary>
        public int DayOrdinal
        {
            get;
            set;
        }

        /// <summary>
        /// The System Day of the (.Net based) Month.
        /// </summary>
        public int DayOfMonth
        {
            get;
            set;
        }

        /// <summary>
        /// The month of the year (or quarter, etc)
        /// </summary>
        public int MonthOfYear
        {
            get;
            set;
        }

        /// <summary>
        /// Flag to determine how special days are included within the recurrence
        /// </summary>
        public Recurrence.RecurrenceSpecialDaysIncluded SpecialDaysIncluded
        {
            get;
            set;
        }

        /// <summary>
        /// DelimitedList of string names of Special Day Categories to include in the recurrence
        /// </summary>
        public string SpecialDaysCategories
        {
            get;
            set;
        }

        /// <summary>
        /// Unused.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialise an XML instance into a Schedule Recurrence instance
        /// </summary>
        /// <param name="reader">XmlReader containing the values to read from deserialising the current Resource schedule</param>
        public void ReadXml(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                // This follows the same pattern as XmlSchedule: advance only when not already on
                // an element, so values read with ReadElementContentAs are not skipped.
                reader.Read();
                while (reader.NodeType == XmlNodeType.Element || reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == FrequencyElem)
                        {
                            Frequency = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == IntervalElem)
                        {
                            Interval = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == DayOfWeekElem)
                        {
                            DayOfWeek = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == DayOfWeekMaskElem)
                        {
                            DayOfWeekMask = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == MaxRecurrencesElem)
                        {
                            MaxRecurrences = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == RecursUntilElem)
                        {
                            // Read moves into the text node; an empty RecursUntil gives the -1
                            // sentinel.
                            reader.Read();
                            RecursUntil = base.CreateTimestampFromString(reader.Value);
                        }
                        else if (reader.Name == DayOrdinalElem)
                        {
                            DayOrdinal = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == DayOfMonthElem)
                        {
                            DayOfMonth = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == MonthOfYearElem)
                        {
                            MonthOfYear = reader.ReadElementContentAsInt();
                        }
                        else if (reader.Name == SpecialDaysIncludedElem)
                        {
                            reader.Read();
                            String specialDaysIncludedAsString = reader.Value;
                            // Enum.Parse throws on an empty or unknown name and aborts the
                            // enclosing schedule read.
                            SpecialDaysIncluded = (Recurrence.RecurrenceSpecialDaysIncluded)Enum.Parse(typeof(Recurrence.RecurrenceSpecialDaysIncluded), specialDaysIncludedAsString);
                        }
                        else if (reader.Name == SpecialDaysCategoriesElem)
                        {
                            // ReadElementContentAsString gives an empty string for an empty
                            // element. That means a null list written as an empty element reads
                            // back as "" and not null.
                            SpecialDaysCategories = reader.ReadElementContentAsString();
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
        /// Serialise a Schedule Recurrence instance into XML
        /// </summary>
        /// <param name="writer">XmlWriter to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            string elementValue;

            elementValue = Frequency.ToString();
            writer.WriteElementString(FrequencyElem, elementValue);

            elementValue = Interval.ToString();
            writer.WriteElementString(IntervalElem, elementValue);

            elementValue = DayOfWeek.ToString();
            writer.WriteElementString(DayOfWeekElem, elementValue);

            elementValue = DayOfWeekMask.ToString();
            writer.WriteElementString(DayOfWeekMaskElem, elementValue);

            elementValue = MaxRecurrences.ToString();
            writer.WriteElementString(MaxRecurrencesElem, elementValue);

            elementValue = CreateTimestampAsString(RecursUntil);
            writer.WriteElementString(RecursUntilElem, elementValue);

            elementValue = DayOrdinal.ToString();
            writer.WriteElementString(DayOrdinalElem, elementValue);

            elementValue = DayOfMonth.ToString();
            writer.WriteElementString(DayOfMonthElem, elementValue);

            elementValue = MonthOfYear.ToString();
            writer.WriteElementString(MonthOfYearElem, elementValue);

            // Written by enum name so it matches the Enum.Parse on read.
            elementValue = SpecialDaysIncluded.ToString();
            writer.WriteElementString(SpecialDaysIncludedElem, elementValue);

            // WriteElementString writes an empty element for null, so null and "" are
            // indistinguishable after a round trip, although == treats them as different.
            elementValue = SpecialDaysCategories;
            writer.WriteElementString(SpecialDaysCategoriesElem, elementValue);
        }

        /// <summary>
        /// Compares two recurrences.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            XmlScheduleRecurrence p = obj as XmlScheduleRecurrence;

            if ((object)p == null)
            {
                return false;
            }

            // Compares every persisted field. A null SpecialDaysCategories equals only another
            // null.
            return ((Frequency == p.Frequency) &&
                    (Interval == p.Interval) &&
                    (DayOfWeek == p.DayOfWeek) &&
                    (DayOfWeekMask == p.DayOfWeekMask) &&
                    (MaxRecurrences == p.MaxRecurrences) &&
                    (RecursUntil == p.RecursUntil) &&
                    (DayOrdinal == p.DayOrdinal) &&
                    (DayOfMonth == p.DayOfMonth) &&
                    (MonthOfYear == p.MonthOfYear) &&
                    (SpecialDaysIncluded == p.SpecialDaysIncluded) &&
                    (SpecialDaysCategories == p.SpecialDaysCategories));
        }

        /// <summary>
        /// Compares two recurrences.
        /// </summary>
        public bool Equals(XmlScheduleRecurrence p)
        {
            if ((object)p == null)
            {
                return false;
            }

            return ((Frequency == p.Frequency) &&
                    (Interval == p.Interval) &&
                    (DayOfWeek == p.DayOfWeek) &&
                    (DayOfWeekMask == p.DayOfWeekMask) &&
                    (MaxRecurrences == p.MaxRecurrences) &&
                    (RecursUntil == p.RecursUntil) &&
                    (DayOrdinal == p.DayOrdinal) &&
                    (DayOfMonth == p.DayOfMonth) &&
                    (MonthOfYear == p.MonthOfYear) &&
                    (SpecialDaysIncluded == p.SpecialDaysIncluded) &&
                    (SpecialDaysCategories == p.SpecialDaysCategories));
        }

        /// <summary>
        /// Returns the hash code of the recurrence.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;

            // The XOR of the raw field values means different field combinations can collide. For
            // example, Frequency 1 with Interval 2 hashes the same as Frequency 2 with Interval 1.
            result ^= Frequency ^ Interval ^ DayOfWeek ^ DayOfWeekMask ^ MaxRecurrences ^ RecursUntil.GetHashCode() ^ DayOrdinal ^ DayOfMonth ^ MonthOfYear ^ ((int)SpecialDaysIncluded) ^ (SpecialDaysCategories != null ? SpecialDaysCategories.GetHashCode() : 0);

            return result;
        }

        /// <summary>
        /// Compares two recurrences.
        /// </summary>
        public static bool operator == (XmlScheduleRecurrence a, XmlScheduleRecurrence b)
        {

            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return ((a.Frequency == b.Frequency) &&
                    (a.Interval == b.Interval) &&
                    (a.DayOfWeek == b.DayOfWeek) &&
                    (a.DayOfWeekMask == b.DayOfWeekMask) &&
                    (a.MaxRecurrences == b.MaxRecurrences) &&
                    (a.RecursUntil == b.RecursUntil) &&
                    (a.DayOrdinal == b.DayOrdinal) &&
                    (a.DayOfMonth == b.DayOfMonth) &&
                    (a.MonthOfYear == b.MonthOfYear) &&
                    (a.SpecialDaysIncluded == b.SpecialDaysIncluded) &&
                    (a.SpecialDaysCategories == b.SpecialDaysCategories));
        }

        /// <summary>
        /// Defined through == so the two operators always agree.
        /// </summary>
        public static bool operator != (XmlScheduleRecurrence a, XmlScheduleRecurrence b)
        {
            return !(a == b);
        }
    }
}
