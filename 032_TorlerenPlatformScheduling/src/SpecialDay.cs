/*
 * Represents one calendar day within a special-day category as a sync item keyed by its integer
 * Id. It mirrors the Id, name, day and category into the field table inherited from FieldsManager.
 * The constructor normalises the day to midnight and publishes the fields once through AddFields.
 * Later changes go through Modify or ModifyDeleted, which rewrite them through UpdateFields.
 * Switching Deleted from false to true asks the owning category's SpecialDays to delete this Id,
 * so Category must be set before Deleted.
 */
using System;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Xml;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// A SpecialDay object represents a day
    /// that the scheduling uses for substitution in a 
    /// schedule in place of it's normal period
    /// </summary>
    public class SpecialDay : FieldsManager, ISynchronisable<int>
    {
        internal static readonly string IdFieldName = "id";
        internal static readonly string NameFieldName = "name";
        internal static readonly string DayFieldName = "day";
        internal static readonly string GroupNameFieldName = "groupname";
        internal static readonly string GroupIdFieldName = "groupid";

        /// <summary>
        /// Lists the field keys in the same order AddFields publishes them.
        /// </summary>
        internal static readonly string[] FieldNames = 
        {
            IdFieldName,
            NameFieldName,
            DayFieldName,
            GroupNameFieldName,
            GroupIdFieldName
        };

        private bool _deleted;

        public SpecialDay(
            int id,
            string name,
            Timestamp start,
            Timestamp end,
            Timestamp modifiedTime,
            bool deleted,
            SpecialDayCategory category)
        {
            // Category is needed before Deleted and AddFields run, because both read it.
            if (category == null)
                throw new ArgumentNullException("category");

            Id = id;
            Start = start;
			// Truncates to midnight while keeping Kind, and End is always the following midnight.
			// For example, 3 March 14:30 gives Start 3 March 00:00 and End 4 March 00:00.
			Start = new DateTime(Start.Year, Start.Month, Start.Day, 0, 0, 0, Start.Kind);
			End = Start.AddDays(1.0);
            Name = name;
            Category = category;
            ModifiedTime = modifiedTime;
            Deleted = deleted;
            AddFields();
        }

        /// <summary>
        /// Copies every value from specialDay but attaches the copy to specialDayCategory; Start
        /// and End are copied as they are, without truncation.
        /// </summary>
        public SpecialDay(SpecialDay specialDay, SpecialDayCategory specialDayCategory)
        {
            Id = specialDay.Id;
			Start = new DateTime(specialDay.Start.Ticks, specialDay.Start.Kind);
			End = new DateTime(specialDay.End.Ticks, specialDay.End.Kind);
            Name = specialDay.Name;
            Category = specialDayCategory;
            ModifiedTime = specialDay.ModifiedTime;
            Deleted = specialDay.Deleted;
            AddFields();
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public Timestamp ModifiedTime { get; private set; }

        public bool Deleted
        {
            get { return _deleted; }

            // Only a change from false to true removes the Id from Category.SpecialDays; setting
            // false, or the same value again, touches no collection.
            private set
            {
                if (_deleted != value)
                {
                    _deleted = value;

                    if (_deleted)
                    {
                        Category.SpecialDays.Delete(Id);
                    }
                }
            }
        }

        public SpecialDayCategory Category { get; private set; }

        /// <summary>
        /// Modifies the name of the special day
        /// </summary>
        /// <param name="name">The name to change the special day to</param>
        /// <returns>Error - NoError</returns>
        public Error Modify(string name)
        {
            var error = Error.NoError;

            // Keeps the Id and dates, stamps the current time as a UTC file time and clears the
            // deleted flag; the result is NoError every time.
            Modify(name, Id, Start, End, DateTime.Now.ToFileTimeUtc(), false);

            UpdateFields();

            return error;
        }

        /// <summary>
        /// Modifies all values of the special day
        /// </summary>
        /// <param name="name">name to set special day to</param>
        /// <param name="id">id to set special day to</param>
        /// <param name="start">start to set special day to</param>
        /// <param name="end">end to set special day to</param>
        /// <param name="modifiedTime">modified time to set special day to</param>
        /// <param name="deleted">deletedFlag to set special day to</param>
        public void Modify(string name, int id, Timestamp start, Timestamp end, Timestamp modifiedTime, bool deleted)
        {
            Name = name;
            Id = id;
            Start = start;
            End = end;
            ModifiedTime = modifiedTime;
            // Assigned after Id, so a delete triggered here uses the new Id. Unlike the
            // constructor, start is stored without truncation.
            Deleted = deleted;
            UpdateFields();
        }

        internal void ModifyDeleted(bool deleted)
        {
            ModifiedTime = DateTime.Now;
            // Writes the field directly, so the setter's call into Category.SpecialDays.Delete is
            // skipped; SpecialDays.SetDeleted relies on this path.
            _deleted = deleted;
            UpdateFields();
        }

        private void AddFields()
        {
            AddFieldData(IdFieldName, Id);
            AddFieldData(NameFieldName, Name);
            // The day is stored as Start's file time written as a decimal string.
            AddFieldData(DayFieldName, Start.ToFileTimeUtc().ToString());
            AddFieldData(GroupNameFieldName, Category.Name);
            AddFieldData(GroupIdFieldName, Category.Id);
        }

        private void UpdateFields()
        {
            UpdateFieldData(IdFieldName, Id);
            UpdateFieldData(NameFieldName, Name);
            UpdateFieldData(DayFieldName, Start.ToFileTimeUtc().ToString());
            UpdateFieldData(GroupNameFieldName, Category.Name);
            UpdateFieldData(GroupIdFieldName, Category.Id);
        }

        public int GetKey()
        {
            return Id;
        }

        /// <summary>
        /// Key and modified time change only through Modify; both setters here throw
        /// NotSupportedException.
        /// </summary>
        public void SetKey(int value)
        {
            throw new NotSupportedException();
        }

        public Timestamp GetModifiedTime()
        {
            return ModifiedTime;
        }

        public void SetModifiedTime(Timestamp value)
        {
            throw new NotSupportedException();
        }
    }
}
