namespace Torleren.Platform.Scheduling
{
    using System;

    using Torleren.Platform.PSI;
    using Torleren.Platform.Scheduling.Definitions;
    using Torleren.Platform.Scheduling.Serialization.V1;

    /// <summary>
    /// Represents a schedule config entry in database config
    /// </summary>
    public class ScheduleConfigEntry
    {
        /// <summary>
        /// Initializes a new instance of the ScheduleConfigEntry class
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="drStates"></param>
        /// <param name="schedule"></param>
        /// <param name="idGenerator">Unique ID generator.</param>
        /// <param name="categories">Special day categories</param>
        public ScheduleConfigEntry(Resource resource, DRStates drStates, XmlSchedule schedule, UniqueSequenceNumberGenerator idGenerator, SpecialDayCategories categories)
        {
            // The schedule is built first with no recurrence, and the recurrence is then attached
            // through SetRecurrence.
            this.Resource = resource;
            
            // An empty or missing id draws a fresh id from the generator. Otherwise the text is
            // parsed with int.Parse, which throws on non-numeric or out-of-range text.
            int id = string.IsNullOrEmpty(schedule.Id) ? idGenerator.getNext() : int.Parse(schedule.Id);
            if (!string.IsNullOrEmpty(schedule.Id))
            {
                idGenerator.setUsed(id);
            }
            this.Schedule = new Schedule(id, (Timestamp)schedule.ModifiedTime, schedule.Deleted, drStates, schedule.Start, schedule.End, schedule.Description);
            // Without an XML recurrence the schedule stays one-off. With one, SetRecurrence
            // restamps ModifiedTime with the current time, replacing the value read from XML.
            if (schedule.Recurrence != null)
            {
                this.Schedule.SetRecurrence(new Recurrence(schedule.Recurrence, categories));
            }
        }

        /// <summary>
        /// Initializes a new instance of the ScheduleConfigEntry class
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="deleted"></param>
        /// <param name="drStates"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        /// <param name="recurrence"></param>
        /// <param name="idGenerator">Unique ID generator.</param>
        public ScheduleConfigEntry(Resource resource, bool deleted, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence, UniqueSequenceNumberGenerator idGenerator)
        {
            this.Resource = resource;
            // A new entry always gets a generated id and is stamped with the current time.
            this.Schedule = new Schedule(idGenerator.getNext(), (Timestamp)System.DateTime.Now.ToFileTimeUtc(), deleted, drStates, start, end, description);
            // SetRecurrence reads recurrence.Frequency, so recurrence must not be null here.
            this.Schedule.SetRecurrence(recurrence);
        }
        
        /// <summary>
        /// Initializes a new instance of the ScheduleConfigEntry class
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="id"></param>
        /// <param name="deleted"></param>
        /// <param name="modifiedTime"></param>
        /// <param name="drStates"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        /// <param name="recurrence"></param>
        /// <param name="idGenerator">Unique ID generator.</param>
        public ScheduleConfigEntry(Resource resource, int id, bool deleted, Timestamp modifiedTime, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence, UniqueSequenceNumberGenerator idGenerator)
        {
            this.Resource = resource;

            // If an id is supplied, ensure no conflicts with the generator.
            if (id != 0)
            {
                idGenerator.setUsed(id);
            }
            
            // Generate ID if not provided.
            int scheduleId = id == 0 ? idGenerator.getNext() : id;
            
            // The recurrence goes in through the constructor, so an Invalid or Undefined frequency
            // is kept as is, unlike when it is set through SetRecurrence.
            this.Schedule = new Schedule(scheduleId, modifiedTime, deleted, drStates, start, end, description, recurrence);
        }

        public ResourceStateInfo ResourceStateInfo
        {
            get
            {
                // Yields null when the schedule has no DRStates, so callers must handle a missing
                // state.
                if (this.Schedule.DRStates != null)
                {
                    return new ResourceStateInfo(new ResourceState(new ResourceName(this.Resource), this.Schedule.DRStates.Name), this.Schedule.DRStates.Value);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the resource the result applies to
        /// </summary>
        public Resource Resource
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the schedule tht applies to this database
        /// </summary>
        public Schedule Schedule
        {
            get;
            private set;
        }

        /// <summary>
        /// Modify the schedule in this entry
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="description"></param>
        public void ModifySchedule(DRStates drStates, XmlSchedule schedule, SpecialDayCategories specialDayCategories)
        {
            // The fields are updated first, then the recurrence, so ModifiedTime ends with the
            // second stamp. schedule.Recurrence is wrapped without a null check.
            this.Schedule.ModifySchedule(drStates, schedule.Start, schedule.End, schedule.Description, schedule.Deleted);
            this.Schedule.SetRecurrence(new Recurrence(schedule.Recurrence, specialDayCategories));
        }

        /// <summary>
        /// Modify deleted flag of this entry
        /// </summary>
        /// <param name="deleted"></param>
        public void ModifyDeleted(bool deleted)
        {
            // Keeps every other field and only flips the flag, but ModifiedTime is still restamped
            // with the current time.
            this.Schedule.ModifySchedule(this.Schedule.DRStates, this.Schedule.Start, this.Schedule.End, this.Schedule.Description, deleted);
        }
    }
}
