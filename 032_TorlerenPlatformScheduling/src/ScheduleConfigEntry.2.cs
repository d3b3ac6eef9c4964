/*
 * Wraps one Schedule together with the Resource it belongs to, and copies the schedule's values
 * into named field data (the column names declared below) through the inherited AddFieldData and
 * UpdateFieldData. Constructors build the Schedule from raw values or from an XmlSchedule, and
 * each one passes the schedule id to a UniqueSequenceNumberGenerator that copies of the entry
 * share. The public modifiers hand the change to Schedule and then rewrite the field data so it
 * matches. GetOccurrences expands the schedule into clones of this entry, each carrying its own
 * OccurrenceStart and OccurrenceEnd.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Serialization.V1;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Class representing a schedule in the platform
    /// </summary>
    public class ScheduleConfigEntry : ScheduleEntry, IEquatable<ScheduleConfigEntry>, ISynchronisable<int>, ICloneable
    {
        #region  Define Fields

        //DB columns name 
        internal static readonly string IdFieldName = "id";
        internal static readonly string EquipmentFieldName = "equipment";
        internal static readonly string StateFieldName = "state";
        internal static readonly string StartFieldName = "start";
        internal static readonly string OccurrenceStartFieldName = "occurrencestart";
        internal static readonly string EndFieldName = "end";
        internal static readonly string OccurrenceEndFieldName = "occurrenceend";
        internal static readonly string DescriptionFieldName = "desc";
        internal static readonly string ModifiedTimeFieldName = "modifiedtime";
        internal static readonly string FreqencyFieldName = "freq";
        internal static readonly string IntervalFieldName = "interval";
        internal static readonly string WeekDayFieldName = "weekday";
        internal static readonly string WeekDayMaskFieldName = "weekdaymask";
        internal static readonly string MaxRecurrenceFieldName = "maxrec";
        internal static readonly string RecursUntilFieldName = "recuntil";
        internal static readonly string DayOrdFieldName = "dayord";
        internal static readonly string DayFieldName = "day";
        internal static readonly string MonthFieldName = "month";
        internal static readonly string SpecialDayIncludedFieldName = "specialinc";
        internal static readonly string CategoryIDsFieldName = "groupids";


        /// <summary>
        /// Every column name declared above appears here. AddFields and UpdateFields write the same
        /// names in the same order, so a new column has to be added to this array and to both
        /// methods.
        /// </summary>
        internal static readonly string[] FieldNames =
            {
                IdFieldName, EquipmentFieldName, StateFieldName, StartFieldName,
                OccurrenceStartFieldName, EndFieldName, OccurrenceEndFieldName, DescriptionFieldName,
                ModifiedTimeFieldName, FreqencyFieldName, IntervalFieldName, WeekDayFieldName, WeekDayMaskFieldName,
                MaxRecurrenceFieldName, RecursUntilFieldName, DayOrdFieldName, DayFieldName, MonthFieldName,
                SpecialDayIncludedFieldName,  CategoryIDsFieldName
             };

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the schedule for which this is an instance.
        /// </summary>
        public Schedule Schedule { get; private set; }
        /// <summary>
        /// Gets the id generator.
        /// </summary>
        public UniqueSequenceNumberGenerator IdGenerator { get; private set; }
        /// <summary>
        /// Start date of the occurrence of this schedule entrie.
        /// </summary>
        public Timestamp OccurrenceStart { get; private set; }
        /// <summary>
        /// End date of the occurrence of this schedule entrie.
        /// </summary>
        public Timestamp OccurrenceEnd { get; private set; }
        #endregion


        #region Constructors


        /// <summary>
        /// Builds a new entry: the id comes from the generator's next sequential number, and the
        /// modified time is the current UTC time as a file time. Both are passed to the full
        /// constructor, and this constructor then calls AddFields a second time.
        /// </summary>
        public ScheduleConfigEntry(Resource resource, bool deleted, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence, UniqueSequenceNumberGenerator idGenerator)
            : this(resource, idGenerator.GetNextSequentialNumber(), deleted, DateTime.UtcNow.ToFileTimeUtc(), drStates, start, end, description, recurrence, idGenerator)
        {
            AddFields();
        }

        /// <summary>
        /// Builds an entry from known values. OccurrenceStart and OccurrenceEnd start out equal to
        /// the schedule's own start and end. GetOccurrences later overwrites them, but only on
        /// clones.
        /// </summary>
        public ScheduleConfigEntry(Resource resource, int id, bool deleted, Timestamp modifiedTime, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence, UniqueSequenceNumberGenerator idGenerator)
        {
            Resource = resource;
            IdGenerator = idGenerator;
            // Registers this id with the shared generator through UpdateSequentialNumber.
            IdGenerator.UpdateSequentialNumber(id);
            OccurrenceStart = start;
            OccurrenceEnd = end;
            // A null recurrence selects the Schedule constructor that takes no recurrence
            // argument.
            if (recurrence != null)
            {
                Schedule = new Schedule(id, modifiedTime, deleted,drStates, start, end, description, recurrence);
            }
            else
            {
                Schedule = new Schedule(id, modifiedTime, deleted, drStates, start, end, description);
            }

            AddFields();
        }

        /// <summary>
        /// Builds an entry from the version 1 XML form. OccurrenceStart and OccurrenceEnd are not
        /// set here, unlike in the other constructors.
        /// </summary>
        public ScheduleConfigEntry(Resource resource, DRStates drStates, XmlSchedule schedule, UniqueSequenceNumberGenerator idGenerator, SpecialDayCategories categories)
        {
            Resource = resource;
            // The integer key is built from two parts: the XML schedule's ServerId and its Id.
            int scheduleId = UniqueSequenceNumberGenerator.BuildSequentialNumber(schedule.ServerId, schedule.Id);
            if (schedule.Recurrence != null)
            {
                Recurrence recurrence = null;
                try
                {
                    // The XML stores frequency and weekday mask as integers, and they are cast
                    // straight to the Recurrence enums. The categories collection is passed in so
                    // that the special-day category references can be resolved.
                    recurrence = new Recurrence(
                    (Recurrence.RecurrenceFrequency)schedule.Recurrence.Frequency,
                    schedule.Recurrence.Interval,
                    schedule.Recurrence.DayOfWeek,
                    (Recurrence.RecurrenceDays)schedule.Recurrence.DayOfWeekMask,
                    schedule.Recurrence.MaxRecurrences,
                    schedule.Recurrence.RecursUntil,
                    schedule.Recurrence.DayOrdinal,
                    schedule.Recurrence.DayOfMonth,
                    schedule.Recurrence.MonthOfYear,
                    schedule.Recurrence.SpecialDaysIncluded,
                    schedule.Recurrence.SpecialDaysCategories,
                    categories);
                }
                catch (ArgumentException)
                {
                    // If the Recurrence constructor rejects its arguments with an
                    // ArgumentException, the schedule is still created, but with a null
                    // recurrence.
                    recurrence = null;
                }
                Schedule = new Schedule(scheduleId, schedule.ModifiedTime, schedule.Deleted, drStates, schedule.Start, schedule.End, schedule.Description, recurrence);
            }
            else
            {
                Schedule = new Schedule(scheduleId, schedule.ModifiedTime, schedule.Deleted, drStates, schedule.Start, schedule.End, schedule.Description);
            }
            IdGenerator = idGenerator;
            // Registers the combined id with the generator, in the same way as the other
            // constructors.
            IdGenerator.UpdateSequentialNumber(scheduleId);
            
            AddFields();
        }

        /// <summary>
        /// Copy constructor. Resource and IdGenerator are the same references as in the source
        /// entry. Schedule is copied through its own copy constructor, and only when it is not
        /// null.
        /// </summary>
        public ScheduleConfigEntry(ScheduleConfigEntry entry)
        {
            Resource = entry.Resource;
            IdGenerator = entry.IdGenerator;
            if (entry.Schedule != null)
            {
                Schedule = new Schedule(entry.Schedule);
            }
            OccurrenceStart = entry.OccurrenceStart;
            OccurrenceEnd = entry.OccurrenceEnd;
            AddFields();
        }

        #endregion

        /// <summary>
        /// Equality looks only at Resource and Schedule, using their == operators. OccurrenceStart
        /// and OccurrenceEnd are not part of it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ScheduleConfigEntry scheduleIdentification = obj as ScheduleConfigEntry;

            // Casting to object makes this a reference null check, so the overloaded == operator
            // below is not called.
            if ((object)scheduleIdentification == null)
            {
                return false;
            }

            return Resource == scheduleIdentification.Resource && Schedule == scheduleIdentification.Schedule;
        }

        public bool Equals(ScheduleConfigEntry p)
        {
            if ((object)p == null)
            {
                return false;
            }

            return Resource == p.Resource && (Schedule == p.Schedule);
        }

        public override int GetHashCode()
        {
            // Combines the two hash codes with XOR. Occurrence times are left out here too, to
            // match Equals.
            return Resource.GetHashCode() ^ Schedule.GetHashCode();
        }

        /// <summary>
        /// ReferenceEquals returns true when both arguments are null or are the same instance. That
        /// lets the next check treat a single null as unequal.
        /// </summary>
        public static bool operator ==(ScheduleConfigEntry a, ScheduleConfigEntry b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Resource == b.Resource && a.Schedule == b.Schedule;
        }

        public static bool operator !=(ScheduleConfigEntry a, ScheduleConfigEntry b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Create a copy of the entrie
        /// </summary>
        /// <returns>The entrie cloned</returns>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #region Public methods

        /// <summary>
        /// Set the recurrence for schedule
        /// </summary>
        /// <param name="recurrence">Recurrence used for the schedule</param>
        public void SetRecurrence(Recurrence recurrence)
        {
            // After the schedule changes, UpdateFields rewrites every recurrence column. When the
            // recurrence is null, those columns fall back to -1, "-1", 0 or an empty string.
            Schedule.SetRecurrence(recurrence);
            UpdateFields();
        }

        /// <summary>
        /// Set the recurrence for schedule
        /// </summary>
        /// <param name="recurrence">Recurrence used for the schedule</param>
        /// <param name="modifiedTime">The new schedule modified time</param>
        public void SetRecurrence(Recurrence recurrence, Timestamp modifiedTime)
        {
            Schedule.SetRecurrence(recurrence, modifiedTime);
            UpdateFields();
        }

        /// <summary>
        /// Modify the schedule
        /// </summary>
        /// <param name="state">New state of the schedule</param>
        /// <param name="start">New start</param>
        /// <param name="end">New end</param>
        /// <param name="description">New description</param>
        /// <param name="deleted">
        /// Deleted flag
        /// </param>
        public void ModifySchedule(string state, Timestamp start, Timestamp end, string description, bool deleted)
        {
            // The state name is turned into a DRStates object through the entry's Resource before
            // the schedule is changed.
            Schedule.ModifySchedule(Resource.GetDRStates(state), start, end, description, deleted);
            UpdateFields();
        }

        /// <summary>
        /// Modify the schedule
        /// </summary>
        /// <param name="state">New state of the schedule</param>
        /// <param name="start">New start</param>
        /// <param name="end">New end</param>
        /// <param name="description">New description</param>
        /// <param name="deleted">
        /// Deleted flag
        /// </param>
        /// <param name="modifiedTime">The new schedule modified time</param>
        public void ModifySchedule(string state, Timestamp start, Timestamp end, string description, bool deleted, Timestamp modifiedTime)
        {
            // Works like the overload above, but the caller supplies the modified time instead of
            // leaving it to Schedule.
            Schedule.ModifySchedule(Resource.GetDRStates(state), start, end, description, deleted, modifiedTime);
            UpdateFields();
        }


        /// <summary>
        /// Modify the deleted
        /// </summary>
        /// <param name="newValue">Deleted flag</param>
        public void ModifyDeleted(bool newValue)
        {
            // Passes the schedule's current state, start, end and description back unchanged, so
            // only the deleted flag differs. None of the columns in FieldNames holds that flag.
            Schedule.ModifySchedule(Schedule.DRStates, Schedule.Start, Schedule.End, Schedule.Description, newValue);
        }

        /// <summary>
        /// Modify the deleted
        /// </summary>
        /// <param name="newValue">Deleted flag</param>
        /// <param name="modifiedTime">The new schedule modified time</param>
        public void ModifyDeleted(bool newValue, Timestamp modifiedTime)
        {
            // Works like the overload above, and also passes the caller's modified time to the
            // schedule.
            Schedule.ModifySchedule(Schedule.DRStates, Schedule.Start, Schedule.End, Schedule.Description, newValue, modifiedTime);
        }


        /// <summary>
        /// Get all the scheduleconfigentry between to different date
        /// </summary>
        /// <param name="start">The date where it starts</param>
        /// <param name="end">The date where it ends</param>
        /// <returns>List of schedule config entries</returns>
        public List<ScheduleConfigEntry> GetOccurrences(Timestamp start, Timestamp end)
        {
            List<ScheduleConfigEntry> scheduleConfigEntries = new List<ScheduleConfigEntry>();
            foreach (DateTime startDate in Schedule.GetOccurences(start, end))
            {
                // A MaxValue date is not a real occurrence and is skipped.
                if (startDate == DateTime.MaxValue)
                    continue;

                ScheduleConfigEntry newScheduleConfigEntry = Clone();

                // The start is adjusted with AdjustToEnd and the end with AdjustToStart. Both
                // adjustments use the inherited DaylightSavingsStartAdjustTime before the values
                // are converted to Timestamp.
                newScheduleConfigEntry.OccurrenceStart = (Timestamp)DaylightSavingsStartAdjustTime(startDate, DaylightTimeAdjust.AdjustToEnd);
                // The end is worked out from this occurrence's start date together with the
                // schedule's own start and end, through GetOccurrenceEnd.
                newScheduleConfigEntry.OccurrenceEnd = (Timestamp)DaylightSavingsStartAdjustTime(GetOccurrenceEnd(startDate, Schedule.Start, Schedule.End), DaylightTimeAdjust.AdjustToStart);

                // An occurrence whose adjusted end is not after its adjusted start is dropped, so
                // every returned entry covers a positive time span.
                if (newScheduleConfigEntry.OccurrenceEnd <= newScheduleConfigEntry.OccurrenceStart)
                {
                    continue;
                }
                // The clone's field data was written by the copy constructor using the source
                // entry's occurrence times, so it has to be rewritten with the new ones.
                newScheduleConfigEntry.UpdateFields();
                scheduleConfigEntries.Add(newScheduleConfigEntry);
            }
            return scheduleConfigEntries;
        }
        #endregion

        /// <summary>
        /// Create a copy of the entrie
        /// </summary>
        /// <returns>The entrie cloned</returns>
        public virtual ScheduleConfigEntry Clone()
        {
            ScheduleConfigEntry entry = new ScheduleConfigEntry(this);
            return entry;
        }

        #region private methods

        /// <summary>
        /// Registers every column once. When there is no recurrence, the numeric recurrence columns
        /// get -1, RecursUntil gets the string "-1", the special-day flag gets 0 and the category
        /// ids get an empty string.
        /// </summary>
        private void AddFields()
        {
            AddFieldData(IdFieldName, Schedule.Id);
            AddFieldData(EquipmentFieldName, Resource.FullName());
            AddFieldData(StateFieldName, Schedule.DRStates.Name);
            AddFieldData(StartFieldName, Schedule.Start.ToString());
            AddFieldData(OccurrenceStartFieldName, OccurrenceStart.ToString());
            AddFieldData(EndFieldName, Schedule.End.ToString());
            AddFieldData(OccurrenceEndFieldName, OccurrenceEnd.ToString());
            AddFieldData(DescriptionFieldName, Schedule.Description.ToString());
            AddFieldData(ModifiedTimeFieldName, Schedule.ModifiedTime.ToString());
            AddFieldData(FreqencyFieldName, Schedule.Recurrence != null ? (int)Schedule.Recurrence.Frequency : -1);
            AddFieldData(IntervalFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.Interval : -1);
            AddFieldData(WeekDayFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.DayOfWeek : -1);
            AddFieldData(WeekDayMaskFieldName, Schedule.Recurrence != null ? (int)Schedule.Recurrence.DayOfWeekMask : -1);
            AddFieldData(MaxRecurrenceFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.MaxRecurrences : -1);
            AddFieldData(RecursUntilFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.RecursUntil.ToString() : "-1");
            AddFieldData(DayOrdFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.DayOrdinal : -1);
            AddFieldData(DayFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.DayOfMonth : -1);
            AddFieldData(MonthFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.MonthOfYear : -1);
            AddFieldData(SpecialDayIncludedFieldName, Schedule.Recurrence != null ? (int)Schedule.Recurrence.SpecialDaysIncluded : 0);
            AddFieldData(CategoryIDsFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.GetSpecialDaysRecurrence() : "");
        }


        /// <summary>
        /// Rewrites the columns that AddFields registered, using the same defaults. Every modifier
        /// and GetOccurrences relies on it to keep the field data in line with Schedule.
        /// </summary>
        private void UpdateFields()
        {
            UpdateFieldData(IdFieldName, Schedule.Id);
            UpdateFieldData(EquipmentFieldName, Resource.FullName());
            UpdateFieldData(StateFieldName, Schedule.DRStates.Name);
            UpdateFieldData(StartFieldName, Schedule.Start.ToString());
            UpdateFieldData(OccurrenceStartFieldName, OccurrenceStart.ToString());
            UpdateFieldData(EndFieldName, Schedule.End.ToString());
            UpdateFieldData(OccurrenceEndFieldName, OccurrenceEnd.ToString());
            UpdateFieldData(DescriptionFieldName, Schedule.Description.ToString());
            UpdateFieldData(ModifiedTimeFieldName, Schedule.ModifiedTime.ToString());
            UpdateFieldData(FreqencyFieldName, Schedule.Recurrence != null ? (int)Schedule.Recurrence.Frequency : -1);
            UpdateFieldData(IntervalFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.Interval : -1);
            UpdateFieldData(WeekDayFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.DayOfWeek : -1);
            UpdateFieldData(WeekDayMaskFieldName, Schedule.Recurrence != null ? (int)Schedule.Recurrence.DayOfWeekMask : -1);
            UpdateFieldData(MaxRecurrenceFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.MaxRecurrences : -1);
            UpdateFieldData(RecursUntilFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.RecursUntil.ToString() : "-1");
            UpdateFieldData(DayOrdFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.DayOrdinal : -1);
            UpdateFieldData(DayFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.DayOfMonth : -1);
            UpdateFieldData(MonthFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.MonthOfYear : -1);
            UpdateFieldData(SpecialDayIncludedFieldName, Schedule.Recurrence != null ? (int)Schedule.Recurrence.SpecialDaysIncluded : 0);
            UpdateFieldData(CategoryIDsFieldName, Schedule.Recurrence != null ? Schedule.Recurrence.GetSpecialDaysRecurrence() : "");
        }

        #endregion
        
        #region ISynchronisable<int> Members

        /// <summary>
        /// The synchronisation key is the schedule id.
        /// </summary>
        public int GetKey()
        {
            return Schedule.Id;
        }

        /// <summary>
        /// The key cannot be changed through ISynchronisable, so this always throws
        /// NotSupportedException.
        /// </summary>
        public void SetKey(int value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports the schedule's modified time for synchronisation.
        /// </summary>
        public Timestamp GetModifiedTime()
        {
            return Schedule.ModifiedTime;
        }

        /// <summary>
        /// The modified time can only be changed through the SetRecurrence, ModifySchedule and
        /// ModifyDeleted overloads that take a modifiedTime argument.
        /// </summary>
        public void SetModifiedTime(Timestamp value)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
