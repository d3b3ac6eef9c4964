namespace Torleren.Platform.Scheduling
{
    using System;
    using System.Collections.ObjectModel;

    using Torleren.Platform.PSI;

    /// <summary>
    /// Represents a schedule
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// Backing field lets the setter move the Invalidated subscription whenever the recurrence
        /// instance changes.
        /// </summary>
        private Recurrence _recurrence;

        /// <summary>
        /// Initializes a new instance of the Schedule class
        /// </summary>
        /// <param name="id"></param>
        /// <param name="modifiedTime"></param>
        /// <param name="deleted"></param>
        /// <param name="state"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        public Schedule(int id, Timestamp modifiedTime, bool deleted, DRStates state, Timestamp start, Timestamp end, string description)
        {
            this.Id = id;
            this.ModifiedTime = modifiedTime;
            this.Deleted = deleted;
            this.DRStates = state;
            this.Start = start;
            this.End = end;
            this.Description = description;

            // Goes through the setter like the other constructors; with null nothing is
            // subscribed.
            this.Recurrence = null;
        }

        /// <summary>
        /// Initializes a new instance of the Schedule class
        /// </summary>
        /// <param name="id"></param>
        /// <param name="modifiedTime"></param>
        /// <param name="deleted"></param>
        /// <param name="drStates"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        /// <param name="recurrence"></param>
        public Schedule(int id, Timestamp modifiedTime, bool deleted, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence)
        {
            this.Id = id;
            this.ModifiedTime = modifiedTime;
            this.Deleted = deleted;
            this.DRStates = drStates;
            this.Start = start;
            this.End = end;
            this.Description = description;
            this.Recurrence = recurrence;
        }

        /// <summary>
        /// Initializes a new instance of the Schedule class
        /// </summary>
        /// <param name="schedule"></param>
        public Schedule(Schedule schedule)
        {
            this.Id = schedule.Id;
            this.ModifiedTime = schedule.ModifiedTime;
            this.Deleted = schedule.Deleted;
            this.DRStates = schedule.DRStates;
            this.Start = schedule.Start;
            this.End = schedule.End;
            this.Description = schedule.Description;

            // The copy gets its own Recurrence instance, so it subscribes to that copy and not to
            // the source's recurrence. A null recurrence is left unset, which is already null.
            if (schedule.Recurrence != null)
            {
                this.Recurrence = new Recurrence(schedule.Recurrence);
            }
        }

        /// <summary>
        /// Gets the schedule ID
        /// </summary>
        public int Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the modified time
        /// </summary>
        public Timestamp ModifiedTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns true if this schedule has been deleted
        /// </summary>
        public bool Deleted
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the DRStates of this schedule entry
        /// </summary>
        public DRStates DRStates
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the start time of the schedule
        /// </summary>
        public Timestamp Start
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the end time of the schedule
        /// </summary>
        public Timestamp End
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the description of the schedule
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the recurrence of the schedule
        /// </summary>
        public Recurrence Recurrence
        {
            get
            {
                return this._recurrence;
            }

            private set
            {
                // Assigning the same instance again is a no-op, so the handler is never subscribed
                // twice.
                if (this._recurrence != value)
                {
                    // Unsubscribe from the old recurrence first, so invalidating a recurrence this
                    // schedule no longer uses cannot mark it deleted.
                    if (this._recurrence != null)
                    {
                        this._recurrence.Invalidated -= this.RecurrenceInvalidated;
                    }

                    this._recurrence = value;
                    if (this._recurrence != null)
                    {
                        this._recurrence.Invalidated += this.RecurrenceInvalidated;
                    }
                }
            }
        }

        /// <summary>
        /// Check whether this schedule is active
        /// </summary>
        public bool IsActive
        {
            get
            {
                // Depends only on the deleted flag, not on whether Start and End lie in the past
                // or future.
                return !this.Deleted;
            }
        }

        /// <summary>
        /// Returns True if the same as passed in
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        { 
            if (obj == null)
            {
                return false;
            }

            // A type other than Schedule yields null here and compares unequal.
            Schedule schedule = obj as Schedule;
            // Cast to object so the check does not call the overloaded == operator.
            if ((object) schedule == null)
            {
                return false;
            }

            // Recurrence is compared with ==, so the result follows Recurrence's own equality.
            return (
                (this.Id == schedule.Id) &&
                (this.ModifiedTime == schedule.ModifiedTime) &&
                (this.Deleted == schedule.Deleted) &&
                (this.DRStates == schedule.DRStates) &&
                (this.Start == schedule.Start) &&
                (this.End == schedule.End) &&
                (this.Description == schedule.Description) && 
                (this.Recurrence == schedule.Recurrence));
        }

        /// <summary>
        /// Returns True if the same as passed in
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool Equals(Schedule p)
        {
            // Return true if the fields match:
            return 
                !ReferenceEquals(p, null) &&
                (this.Id == p.Id) &&
                (this.ModifiedTime == p.ModifiedTime) &&
                (this.Deleted == p.Deleted) &&
                (this.DRStates == p.DRStates) &&
                (this.Start == p.Start) &&
                (this.End == p.End) &&
                (this.Description == p.Description) &&
                (this.Recurrence == p.Recurrence);
        }

        /// <summary>
        /// Returns hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            int hashCode = 0;

            // Id is folded in directly and the other fields by their hash codes. XOR means equal
            // schedules always hash alike, but swapped field values may collide.
            hashCode ^= (this.Id ^ this.ModifiedTime.GetHashCode() ^ this.Deleted.GetHashCode() ^ this.Start.GetHashCode() ^ this.End.GetHashCode());

            // Reference-typed members are skipped when null, so a null field adds nothing to the
            // hash.
            if (this.DRStates != null)
            {
                hashCode ^= this.DRStates.GetHashCode();
            }

            if (this.Description != null)
            {
                hashCode ^= this.Description.GetHashCode();
            }
            
            if (this.Recurrence != null)
            {
                hashCode ^= this.Recurrence.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Equality operator override.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(Schedule a, Schedule b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return 
                (a.Id == b.Id) && 
                (a.ModifiedTime == b.ModifiedTime) && 
                (a.Deleted == b.Deleted) &&
                (a.DRStates == b.DRStates) && 
                (a.Start == b.Start) &&
                (a.End == b.End) &&
                (a.Description == b.Description) &&
                (a.Recurrence == b.Recurrence);
        }


        /// <summary>
        /// Inequality operator override.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(Schedule a, Schedule b)
        {
            // Defined through == so the two operators cannot disagree.
            return !(a == b);
        }

        /// <summary>
        /// Sets the recurrence.
        /// </summary>
        /// <param name="recurrence"></param>
        public void SetRecurrence(Recurrence recurrence)
        {
            // Stamps the change with the current UTC time as a file time converted to Timestamp.
            this.SetRecurrence(recurrence, (Timestamp)DateTime.UtcNow.ToFileTimeUtc());
        }

        /// <summary>
        /// Sets the recurrence with a given modified time
        /// </summary>
        /// <param name="recurrence"></param>
        /// <param name="modifiedTime"></param>
        public void SetRecurrence(Recurrence recurrence, Timestamp modifiedTime)
        {
            // The modified time is updated even when the recurrence turns out unusable and is
            // cleared.
            this.ModifiedTime = modifiedTime;
            // An Invalid or None frequency removes the recurrence instead of storing it.
            // Because Frequency is read, recurrence must not be null.
            if (recurrence.Frequency == Recurrence.RecurrenceFrequency.Invalid || 
                recurrence.Frequency == Recurrence.RecurrenceFrequency.None)
            {
                this.Recurrence = null;
            }
            else
            {
                this.Recurrence = recurrence;
            }
        }

        /// <summary>
        /// Modify the schedule
        /// </summary>
        /// <remarks>
        /// After this call, recurrence will be set to null. So Please call SetRecurrence() again to set a new recurrence.
        /// </remarks>
        /// <param name="drStates"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        public void ModifySchedule(DRStates drStates, Timestamp start, Timestamp end, string description, bool deleted)
        {
            this.ModifySchedule(drStates, start, end, description, deleted, (Timestamp)DateTime.UtcNow.ToFileTimeUtc());
        }

        /// <summary>
        /// Modify the schedule
        /// </summary>
        /// <remarks>
        /// After this call, recurrence will be set to null. So Please call SetRecurrence() again to set a new recurrence.
        /// </remarks>
        /// <param name="drStates"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        public void ModifySchedule(DRStates drStates, Timestamp start, Timestamp end, string description, bool deleted, Timestamp modifiedTime)
        {
            // Only these six fields change. The recurrence reference is not assigned here.
            this.ModifiedTime = modifiedTime;
            this.DRStates = drStates;
            this.Start = start;
            this.End = end;
            this.Description = description;
            this.Deleted = deleted;
        }

        /// <summary>
        /// Check whether this entry will apply during the given period.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public bool IsOccured(Timestamp start, Timestamp end)
        {
            // True when at least one occurrence falls in the period. A null result counts as none.
            Collection<DateTime> occurences = this.GetOccurences(start, end);
            return (occurences != null) && (occurences.Count > 0);
        }

        /// <summary>
        /// Gets the occurrences of this entry during the given period.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public Collection<DateTime> GetOccurences(Timestamp start, Timestamp end)
        {
            Collection<DateTime> occurences = new Collection<DateTime>();
            // A non-recurring schedule occurs once when its window touches the period, with both
            // ends inclusive. Example: Start 10:00, End 12:00 and period 12:00–13:00 gives one
            // occurrence at 10:00, which is before the period start.
            if (this.Recurrence == null && (this.Start <= end && this.End >= start))
            {
                // The occurrence reported is the schedule's own Start, not clipped to the period.
                occurences.Add((DateTime)this.Start);
            }
            else if (this.Recurrence != null)
            {       
                // The duration passed is End minus Start in raw Timestamp units, so a 10:00–12:00
                // window gives a two-hour TimeSpan only if Timestamp counts 100 ns ticks like
                // TimeSpan.
                occurences = this.Recurrence.GetOccurences((DateTime)start, (DateTime)end, (DateTime)this.Start, new TimeSpan((long)this.End - (long)this.Start));
            }

            return occurences;
        }

        /// <summary>
        /// Invoked when the internal recurrence has been invalidated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecurrenceInvalidated(object sender, EventArgs e)
        {
            // An invalidated recurrence soft-deletes the schedule, so it drops out of non-deleted
            // listings.
            this.Deleted = true;
        }
    }
}
