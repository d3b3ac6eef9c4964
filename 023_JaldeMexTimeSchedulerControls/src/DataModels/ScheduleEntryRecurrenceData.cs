/*
 * Holds how a schedule entry repeats: a frequency and interval, a day-of-week mask, optional
 * limits by occurrence count or end date, optional day, ordinal and month positions, and which
 * special-day categories apply. The constructor sets every value, and the private setters keep the
 * object unchanged afterwards.
 */
using System;

namespace JaldeMex.TimeSchedulerControls.DataModels
{
    /// <summary>
    /// The recurrence of a schedule entry. The enum values are the runtime scheduler's codes.
    /// </summary>
    public class ScheduleEntryRecurrenceData
    {
        public enum RecurrenceFrequency
        {
            /// <summary>
            /// Invalid is the only negative code and sits below None.
            /// </summary>
            Invalid = -1,
            None = 0,
            Secondly = 1,
            Minutely = 2,
            Hourly = 3,
            Daily = 4,
            Weekly = 5,
            Monthly = 6,
            Yearly = 7,
            SpecialDays = 8
        }

        /// <summary>
        /// Bit n corresponds to DayOfWeek value n, so a single day's flag is 1 &lt;&lt; (int)day.
        /// For example, Wednesday is 1 &lt;&lt; 3 = 8.
        /// </summary>
        [Flags]
        public enum RecurrenceDays
        {
            None = 0,
            Sunday = 1,
            Monday = 2,
            Tuesday = 4,
            Wednesday = 8,
            Thursday = 16,
            Friday = 32,
            Saturday = 64,
            /// <summary>
            /// Everyday is all seven bits: 1 + 2 + 4 + 8 + 16 + 32 + 64 = 127.
            /// </summary>
            Everyday = 127,
            /// <summary>
            /// Weekdays is Monday through Friday: 2 + 4 + 8 + 16 + 32 = 62.
            /// </summary>
            Weekdays = 62,
            /// <summary>
            /// Weekenddays is Sunday plus Saturday: 1 + 64 = 65.
            /// </summary>
            Weekenddays = 65
        }

        public enum RecurrenceSpecialDaysIncluded
        {
            None = 0,
            All = 1,
            Selected = 2
        }

        public ScheduleEntryRecurrenceData(RecurrenceFrequency frequency, int interval, DayOfWeek firstDayOfWeek, RecurrenceDays daysOfWeekMask, int? maxOccurrences, DateTime? recursUntil, int? dayOrdinal, int? dayOfMonth, int? monthOfYear, RecurrenceSpecialDaysIncluded specialDaysIncluded, string specialDaysCategories)
        {
            Frequency = frequency;
            Interval = interval;
            FirstDayOfWeek = firstDayOfWeek;
            DaysOfWeekMask = daysOfWeekMask;
            MaxOccurrences = maxOccurrences;
            RecursUntil = recursUntil;
            DayOrdinal = dayOrdinal;
            DayOfMonth = dayOfMonth;
            MonthOfYear = monthOfYear;
            SpecialDaysIncluded = specialDaysIncluded;
            SpecialDaysCategories = specialDaysCategories;
        }

        public RecurrenceFrequency Frequency { get; private set; }
        public int Interval { get; private set; }
        public DayOfWeek FirstDayOfWeek { get; private set; }
        public RecurrenceDays DaysOfWeekMask { get; private set; }
        /// <summary>
        /// Null in these nullable values means the recurrence has no such limit or position.
        /// </summary>
        public int? MaxOccurrences { get; private set; }
        public DateTime? RecursUntil { get; private set; }
        public int? DayOrdinal { get; private set; }
        public int? DayOfMonth { get; private set; }
        public int? MonthOfYear { get; private set; }
        public RecurrenceSpecialDaysIncluded SpecialDaysIncluded { get; private set; }
        /// <summary>
        /// The special-day categories the entry takes part in.
        /// </summary>
        public string SpecialDaysCategories { get; private set; }
    }
}
