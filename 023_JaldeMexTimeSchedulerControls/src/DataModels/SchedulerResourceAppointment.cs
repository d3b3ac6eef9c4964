using System;
using System.Collections.Generic;

namespace JaldeMex.TimeSchedulerControls.DataModels
{
    /// <summary>
    /// A schedule entry of a resource: the state it is in from Start to End, and for a recurring entry
    /// its recurrence and the occurrence that was read.
    /// </summary>
    public class SchedulerResourceAppointment
    {
        public SchedulerResourceAppointment(string resourceFullName, string state, DateTime start, DateTime occurrenceStart, DateTime end, DateTime occurrenceEnd, string description, ScheduleEntryRecurrenceData recurrence, int id)
            : this(resourceFullName, state, start, occurrenceStart, end, occurrenceEnd, description, id)
        {
            Recurrence = recurrence;
        }

        public SchedulerResourceAppointment(string resourceFullName, string state, DateTime start, DateTime occurrenceStart, DateTime end, DateTime occurrenceEnd, string description, int id)
            : this(resourceFullName, state, start, end, false, id, description)
        {
            OccurrenceStart = occurrenceStart;
            OccurrenceEnd = occurrenceEnd;
        }

        public SchedulerResourceAppointment(string resourceFullName, string state, DateTime start, DateTime end, bool inherited, int id, string description)
        {
            ResourceFullName = resourceFullName;
            State = state;
            Start = start;
            End = end;
            OccurrenceStart = start;
            OccurrenceEnd = end;
            Inherited = inherited;
            Id = id;
            Description = description;
        }

        public int Id { get; set; }
        public string ResourceFullName { get; private set; }
        public string State { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public DateTime OccurrenceStart { get; private set; }
        public DateTime OccurrenceEnd { get; private set; }
        /// <summary>
        /// True when the entry belongs to a parent resource.
        /// </summary>
        public bool Inherited { get; private set; }
        public string Description { get; private set; }
        public ScheduleEntryRecurrenceData Recurrence { get; private set; }
    }

    /// <summary>
    /// The schedule entries read for a resource.
    /// </summary>
    public class SchedulerResourceAppointments
    {
        public SchedulerResourceAppointments(string resourceName)
        {
            ResourceName = resourceName;
            Schedules = new List<SchedulerResourceAppointment>();
        }

        public string ResourceName { get; private set; }
        public List<SchedulerResourceAppointment> Schedules { get; private set; }
    }
}
