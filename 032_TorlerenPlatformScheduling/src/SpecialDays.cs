/*
 * Holds special days in a deletable dictionary keyed by Id, plus a date-sorted index of live days
 * keyed by Start for date lookups and positional access. The override hooks keep that index in
 * step: live values enter it when added, and deleted ones leave it. Adding a date that matches a
 * deleted entry revives that entry instead of storing a second one.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;

namespace Torleren.Platform.Scheduling
{
    public class SpecialDays : DeleteCachedDictionary<int, SpecialDay>
    {
        /// <summary>
        /// Holds at most one live day per date; SortedList.Add throws on a duplicate key, so each
        /// insert first checks ContainsKey.
        /// </summary>
        SortedList<DateTime, SpecialDay> _specialDaysOrdered = new SortedList<DateTime, SpecialDay>();

        public SpecialDays(UniqueSequenceNumberGenerator idGenerator)
            : base(idGenerator)
        {
        }

        /// <summary>
        /// Counts only indexed live days; TotalCount counts the core dictionary.
        /// </summary>
        public override int Count
        {
            get { return _specialDaysOrdered.Count; }
        }

        public int TotalCount
        {
            get { return _coreDictionary.Count; }
        }

        public Error Add(string name, Timestamp day, SpecialDayCategory category, out SpecialDay newSpecialDay)
        {
            return Add(IdGenerator.GetNextSequentialNumber(), name, day, DateTime.Now.ToFileTimeUtc(), false, category,
                out newSpecialDay);
        }

        public Error Add(
            int id,
            string name,
            Timestamp start,
            Timestamp modifiedTime,
            bool deleted,
            SpecialDayCategory category,
            out SpecialDay newSpecialDay)
        {
            newSpecialDay = null;
            SpecialDay specialDay;
            DateTime newStart;
            DateTime newEnd;
            // Bad dates throw ArgumentOutOfRangeException, for example when the next day passes
            // DateTime.MaxValue or the end falls before 1601 for ToFileTimeUtc; this becomes
            // InvalidTimestamp.
            try
            {
                newStart = start;
                newStart = new DateTime(newStart.Year, newStart.Month, newStart.Day, 0, 0, 0, newStart.Kind);
                newEnd = newStart.AddDays(1.0);
                specialDay = new SpecialDay(
                    id,
                    name,
                    start,
                    newEnd.ToFileTimeUtc(),
                    modifiedTime,
                    deleted,
                    category);
            }
            catch (ArgumentOutOfRangeException)
            {
                return Error.InvalidTimestamp;
            }

            var error = Add(specialDay.Id, specialDay);

            if (error == Error.NoError)
            {
                newSpecialDay = specialDay;
            }

            return error;
        }

        public override Error Add(int key, SpecialDay value)
        {
            Error error = Error.NoError;
            // A live day on the same date gives ValueAlreadyExistsInCollection.
            if (!_specialDaysOrdered.ContainsKey(value.Start))
            {
                SpecialDay foundValue = null;
                foreach (var deletedValue in GetDeletedValues())
                {
                    if (deletedValue.Start == value.Start)
                    {
                        foundValue = deletedValue;
                        break;
                    }
                }
                if (foundValue == null)
                {
					// Raises the generator past this key so that later generated Ids skip it;
					// OnValueAdded indexes the stored value.
					IdGenerator.UpdateSequentialNumber(key);
					error=base.Add(key,value);
				}
                else
                {
                    // Revives the deleted day in place. It keeps its own Id and category, takes
                    // the new name, dates and time, and re-enters the index; key and value are not
                    // stored.
                    foundValue.Modify(value.Name, foundValue.Id,value.Start,value.End,value.ModifiedTime, false);
                    _specialDaysOrdered.Add(foundValue.Start, foundValue);
                }
            }
            else
            {
                error = Error.ValueAlreadyExistsInCollection;
            }
            return error;
        }

        public bool IsSpecialDay(DateTime day)
        {
            // Drops the time of day, so 3 March 14:30 finds the day stored at 3 March 00:00.
            if(_specialDaysOrdered.ContainsKey(new DateTime(day.Year,day.Month,day.Day)))
            {
                return(true);
            }
            return(false);
        }

        public SpecialDay GetSpecialDay(DateTime day)
        {
            SpecialDay specialDay = null;

            var dateTime = new DateTime(day.Year, day.Month, day.Day);

            _specialDaysOrdered.TryGetValue(dateTime, out specialDay);

            return specialDay;
        }

        public SpecialDay GetIndex(int index)
        {
            // Position follows date order, with 0 as the earliest day; an index out of range gives
            // null.
            if (index >= 0 && index < _specialDaysOrdered.Count)
                return _specialDaysOrdered.Values[index];
            return null;
        }

        protected override bool GetKeyFromValue(SpecialDay value, ref int resultKey)
        {
            resultKey = value.Id;
            return true;
        }

        protected override bool GetDeleted(SpecialDay value)
        {
            return value.Deleted;
        }

        protected override void SetDeleted(SpecialDay value, bool deleted)
        {
            value.ModifyDeleted(deleted);
        }

        protected override void OnValueAdded(int key, SpecialDay value)
        {
            // Skips deleted values and dates already indexed.
            if (!_specialDaysOrdered.ContainsKey(value.Start) && !value.Deleted)
            {
                _specialDaysOrdered.Add(value.Start, value);
            }
        }

        protected override void OnValueDeleted(int key, SpecialDay value)
        {
            _specialDaysOrdered.Remove(value.Start);
        }
    }
}
