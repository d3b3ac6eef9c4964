using System;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// Represents the CICODE function to set resource schedules
    /// </summary>
    public class SchedulesCicodeFunctionDefinition : CicodeFunctionDefinition
    {
        /// <summary>
        /// Constructor for adding a new schedule item
        /// </summary>
        public SchedulesCicodeFunctionDefinition(string cluster, string resourceName, string state, DateTime startTime, DateTime endTime, string description)
            : base("ScheduleItemAdd", null)
        {
            // Add escape so the " will not be interpreted as a string delimiter
            string desc = description.Replace("\"", "^\"");
            // Times are sent as UTC file-time text (100 ns ticks since 1601), so the local
            // DateTime is converted to UTC first.
            IConvertible[] cicodeFunctionParams = { cluster, resourceName, state, startTime.ToFileTimeUtc().ToString(), endTime.ToFileTimeUtc().ToString(), desc };
            Parameters = cicodeFunctionParams;
        }

        /// <summary>
        /// Constructor for setting the schedule repeat properties
        /// </summary>
        public SchedulesCicodeFunctionDefinition(string cluster, int scheduleId, int recurrenceFrequency, int interval, int dayOfWeek, int daysOfWeekMask, int? maxRecurrences, DateTime? recursUntil, int? dayOrdinal, int? dayOfMonth, int? monthOfYear, int specialDaysIncluded, string specialDayCategories)
            : base("ScheduleItemSetRepeat", null)
        {
            // -1 stands for each option that was not given; a missing end date is sent as the
            // string "-1" so it matches the type of the file-time text.
            IConvertible[] cicodeFunctionParams = { cluster, scheduleId, recurrenceFrequency, interval, dayOfWeek, daysOfWeekMask, maxRecurrences ?? -1, recursUntil != null ? ((DateTime)recursUntil).ToFileTimeUtc().ToString() : "-1", dayOrdinal ?? -1, dayOfMonth ?? -1, monthOfYear ?? -1, specialDaysIncluded, specialDayCategories };
            Parameters = cicodeFunctionParams;
        }

        /// <summary>
        /// Constructor for modifying an existing schedule item
        /// </summary>
        public SchedulesCicodeFunctionDefinition(string cluster, int scheduleId, string state, DateTime startTime, DateTime endTime, string description)
            : base("ScheduleItemModify", null)
        {
            // Add escape so the " will not be interpreted as a string delimiter
            string desc = description.Replace("\"", "^\"");
            // Same argument layout as the add call, except the existing item's id takes the
            // resource name's place.
            IConvertible[] cicodeFunctionParams = { cluster, scheduleId, state, startTime.ToFileTimeUtc().ToString(), endTime.ToFileTimeUtc().ToString(), desc };
            Parameters = cicodeFunctionParams;
        }

        /// <summary>
        /// Constructor for deleting an existing schedule item
        /// </summary>
        public SchedulesCicodeFunctionDefinition(string cluster, int scheduleId)
            : base("ScheduleItemDelete", null)
        {
            // Only the cluster and item id are needed to remove an item.
            IConvertible[] cicodeFunctionParams = { cluster, scheduleId };
            Parameters = cicodeFunctionParams;
        }
    }
}
