using System;
using System.Text;
using System.IO;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
	// This class holds recurrence information for serialization, we can't
	// use the recurrence object because it will be to big and it won't
	// give well defined serialization
	internal class RecurrenceInfo : ISelfSerializable
	{
		#region Constructors

		/// <summary>
		/// Leaves every field at its default so Deserialize can fill the object in.
		/// </summary>
		public RecurrenceInfo()
		{
		}

		public RecurrenceInfo(
			Recurrence.RecurrenceFrequency frequency,
			int interval,
			int dayOfWeek,
			Recurrence.RecurrenceDays dayOfWeekMask,
			int maxRecurrences,
			PSI.Timestamp recursUntil,
			int dayOrdinal,
			int dayOfMonth,
			int monthOfYear,
			Recurrence.RecurrenceSpecialDaysIncluded specialDaysIncluded,
			string selectedCategories)
		{
			Frequency = frequency;
			Interval = interval;
			DayOfWeek = dayOfWeek;
			DayOfWeekMask = dayOfWeekMask;
			MaxRecurrences = maxRecurrences;
			RecursUntil = recursUntil;
			DayOrdinal = dayOrdinal;
			DayOfMonth = dayOfMonth;
			MonthOfYear = monthOfYear;
			SpecialDaysIncluded = specialDaysIncluded;
			SelectedCategories = selectedCategories;
		}

        /// <summary>
        /// Constructor from Recurrence
        /// </summary>
        /// <param name="recurrence">recurrence to copy parameters from</param>
		public RecurrenceInfo(Recurrence recurrence)
		{
            // copy parameters directly from recurrence
			Frequency = recurrence.Frequency;
			Interval = recurrence.Interval;
			DayOfWeek = recurrence.DayOfWeek;
			DayOfWeekMask = recurrence.DayOfWeekMask;
			MaxRecurrences = recurrence.MaxRecurrences;
			RecursUntil = recurrence.RecursUntil;
			DayOrdinal = recurrence.DayOrdinal;
			DayOfMonth = recurrence.DayOfMonth;
			MonthOfYear = recurrence.MonthOfYear;
			SpecialDaysIncluded = recurrence.SpecialDaysIncluded;

            // Join the list of IncludedSpecialDayCategories into a comma-separated
            // list.
			StringBuilder categories = new StringBuilder();
			bool first = true;

			// Ids are joined in enumeration order with no spaces. For example, ids 3 and 7 give
			// "3,7", and no categories give an empty string.
			foreach (SpecialDayCategory cat in recurrence.IncludedSpecialDayCategories)
			{
				// The flag keeps a comma from appearing before the first id.
				if (first)
				{
					first = false;
				}
				else
				{
					categories.Append(',');
				}

				categories.Append(cat.Id);
			}

            SelectedCategories = categories.ToString(); 
		}
		#endregion

		#region Properties
		public Recurrence.RecurrenceFrequency Frequency { get; private set; }
		public int Interval { get; private set; }
		public int DayOfWeek { get; private set; }
		public Recurrence.RecurrenceDays DayOfWeekMask { get; private set; }
		public int MaxRecurrences { get; private set; }
		public PSI.Timestamp RecursUntil { get; private set; }
		public int DayOrdinal { get; private set; }
		public int DayOfMonth { get; private set; }
		public int MonthOfYear { get; private set; }
		public Recurrence.RecurrenceSpecialDaysIncluded SpecialDaysIncluded { get; private set; }
		public string SelectedCategories { get; private set; }
		#endregion

		#region ISelfSerializable Members

        /// <summary>
        /// Write the components of this object to a binary writer
        /// </summary>
        /// <param name="bw">binary writer to use</param>
        /// <param name="version">ignored</param>
        /// <returns>number of bytes serialized</returns>
		public int Serialize(BinaryWriter bw, MessageVersion version)
		{
            int bytes = 0;

            // serialize all parameters directly to the writer
			bw.Write((int)Frequency); bytes += 4;
			bw.Write(Interval); bytes += 4;
			bw.Write(DayOfWeek); bytes += 4;
			// Enums travel as their int values, so renumbering an enum member changes what an
			// already-encoded message means.
			bw.Write((int)DayOfWeekMask); bytes += 4;
			bw.Write(MaxRecurrences); bytes += 4;
			// The timestamp is written as a 64-bit value, the only 8-byte field. The fixed part
			// totals 44 bytes: ten 4-byte fields plus this one.
			bw.Write((long)RecursUntil); bytes += 8;
			bw.Write(DayOrdinal); bytes += 4;
			bw.Write(DayOfMonth); bytes += 4;
			bw.Write(MonthOfYear); bytes += 4;
			bw.Write((int)SpecialDaysIncluded); bytes += 4;
            // BinaryWriter writes a length prefix before the UTF-8 bytes of the string, so the
            // matching ReadString in Deserialize finds where the string ends.
            bw.Write(SelectedCategories); 
            bytes += SerializationHelper.GetByteCount(SelectedCategories, Encoding.UTF8);

            // Callers expect this to equal what Size reports for the same object.
            return bytes;
		}

        /// <summary>
        /// Read the components of this object from a binary reader
        /// </summary>
        /// <param name="br">binary reader to use</param>
        /// <param name="version">ignored</param>
        /// <returns>number of bytes serialized</returns>
		public int Deserialize(BinaryReader br, MessageVersion version)
		{
			int bytes = 0;

            // Read back all the fields in sequence
			Frequency = (Recurrence.RecurrenceFrequency)br.ReadInt32(); bytes += 4;
			Interval = br.ReadInt32(); bytes += 4;
			DayOfWeek = br.ReadInt32(); bytes += 4;
			DayOfWeekMask = ( Recurrence.RecurrenceDays )br.ReadInt32(); bytes += 4;
			MaxRecurrences = br.ReadInt32(); bytes += 4;
			RecursUntil = (PSI.Timestamp)br.ReadInt64(); bytes += 8;
			DayOrdinal = br.ReadInt32(); bytes += 4;
			DayOfMonth = br.ReadInt32(); bytes += 4;
			MonthOfYear = br.ReadInt32(); bytes += 4;
			SpecialDaysIncluded = (Recurrence.RecurrenceSpecialDaysIncluded)br.ReadInt32(); bytes += 4;
			// Must come last, matching Serialize, since it reads a length-prefixed string.
			SelectedCategories = br.ReadString();
            bytes += SerializationHelper.GetByteCount(SelectedCategories, Encoding.UTF8);

            return bytes;
		}

        /// <summary>
        /// Return the size of the serialized message
        /// </summary>
        /// <param name="version">message version ignored</param>
        /// <returns>number of bytes in this message</returns>
		public int Size(MessageVersion version)
		{
            // Counts bytes, despite the variable name, and must agree with what Serialize returns.
            int bits = 0;

            bits += 4; // Frequency
            bits += 4; // Interval
            bits += 4; // DayOfWeek
            bits += 4; // DayOfWeekMask
            bits += 4; // MaxRecurrences
            bits += 8; // RecursUntil
            bits += 4; // DayOrdinal
            bits += 4; // DayOfMonth
            bits += 4; // MonthOfYear
            bits += 4; // SpecialDaysIncluded
            // This is the only part that varies in size. It depends on the category list, and
            // non-ASCII ids take more than one byte per character.
            bits += SerializationHelper.GetByteCount(SelectedCategories, Encoding.UTF8);

            return bits;
		}

		#endregion
	}
}
