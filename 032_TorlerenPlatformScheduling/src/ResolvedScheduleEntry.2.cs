namespace Torleren.Platform.Scheduling
{
    using System.Xml.Schema;
    using Torleren.Platform.PSI;
    using Torleren.Platform.Scheduling;
    using Torleren.Platform.Scheduling.Definitions;
    using Torleren.Platform.Scheduling.Serialization;

    /// <summary>
    /// Represents a schedule config entry, which is programmed to a specific resource and has been resovled by the schedule resolver.
    /// This class inherited from ScheduleEntry.
    /// </summary>
    public class ResolvedScheduleEntry : ScheduleEntry
    {
        /// <summary>
        /// Initializes a new instance of the ResolvedScheduleEntry class
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="scheduleEntry"></param>
        public ResolvedScheduleEntry(Resource resource, ScheduleConfigEntry scheduleEntry)
            : base(resource, scheduleEntry)
        {
        }

        /// <summary>
        /// Check whether this entry is inherited from a upper level resource.
        /// </summary>
        /// <returns></returns>
        public bool IsInherited()
        {
            // An entry is inherited when the resource it was programmed on differs from the
            // resource it now sits under. This compares with the Resource == operator.
            return this.ScheduleEntry.Resource != this.Resource;
        }
    }
}
