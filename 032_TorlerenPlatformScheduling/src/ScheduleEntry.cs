using System;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Base for schedule entries; holds the owning resource and static date helpers shared by
    /// derived entries.
    /// </summary>
    public class ScheduleEntry : FieldsManager
    {
        public enum DaylightTimeAdjust { AdjustToStart, AdjustToEnd }
        public Resource Resource
        {
            get;
            protected set;
        }

        protected ScheduleEntry()
        {
        }

        /// <summary>
        /// Returns time unchanged unless it falls between the transition start and start plus the
        /// delta; then it snaps to that range's start or end as chosen by adjust.
        /// </summary>
        public static DateTime DaylightSavingsStartAdjustTime(DateTime time, DaylightTimeAdjust adjust)
        {
            DateTime adjustedTime = time;

            System.Globalization.DaylightTime daylightTime;
            System.TimeZone tz = System.TimeZone.CurrentTimeZone;
            daylightTime = tz.GetDaylightChanges(time.Year);

            DateTime spring = daylightTime.Start;
            // Example: start 02:00 with a one-hour delta gives a range 02:00 to 03:00; a time of
            // 02:30 maps to 02:00 or 03:00.
            DateTime fall = daylightTime.Start.Add(daylightTime.Delta);

            //verify the schedule's start time is in the forward-transitioning hour (the hour that doesn't exist) 
            if (time >= spring && time <= fall)
            {
                if (adjust == DaylightTimeAdjust.AdjustToStart)
                {
                    adjustedTime = spring;
                }
                else
                {
                    adjustedTime = fall;
                }
            }

            return adjustedTime;
        }

        //shared resources can have different local production day times, so we need to calculate 
        //the end time for eac resource.
        public static DateTime GetOccurrenceEnd(DateTime occurrenceStart, DateTime start, DateTime end)
        {
            // Keeps the entry's day span and the end's time of day to the tick: start on day 100
            // and end on day 101 at 06:00 gives the occurrence date plus one day at 06:00. Spans
            // across a year end give a negative day difference.
            return new DateTime(occurrenceStart.Year,
                                occurrenceStart.Month,
                                occurrenceStart.Day,
                                end.Hour,
                                end.Minute,
                                end.Second,
                                DateTimeKind.Local).AddTicks(end.Ticks % TimeSpan.TicksPerSecond).AddDays(end.DayOfYear - start.DayOfYear);
        }
    }
}
