/*
 * Resolves schedules on a parent resource and its child into the child's runtime entries, and
 * checks them day by day. Each test adds entries through Schedule, which books a state between two
 * hours of a day counted from Day and can make it recur daily. It then compares the expected list
 * with Resolved, which writes the child's entries over three days as short strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Xunit;
using static Scheduling.Tests.SchedulerHost;

namespace Scheduling.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so every test starts on
    /// a fresh scheduler file.
    /// </summary>
    public class ResolverTests : IDisposable
    {
        readonly SchedulerHost _host = new SchedulerHost();
        readonly IScheduler _scheduler;

        public ResolverTests()
        {
            _scheduler = _host.Configured("Plant", "Plant.Line1");
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// For example, Schedule("Plant.Line1", "Clean", 1, 10, 12) books Clean from 10:00 to 12:00
        /// on the day after Day, in local time turned into file time by At; the state name doubles
        /// as the description.
        /// </summary>
        int Schedule(string resource, string state, int day, int fromHour, int toHour, bool daily = false)
        {
            var add = Run(_scheduler.AddSchedule(resource, state, At(Day.AddDays(day).AddHours(fromHour)), At(Day.AddDays(day).AddHours(toHour)), state)).Prop1;
            Assert.Equal(Error.NoError, add.Result);
            if (daily)
            {
                // Daily on every day of the week, no count or end, special days left out.
                Assert.Equal(Error.NoError, Run(_scheduler.SetRecurrence(add.ScheduleId, 4, 1, 0, 127, -1, -1, 0, 0, 0, 0, "")).Prop1.Result);
            }
            return add.ScheduleId;
        }

        /// <summary>The resolved entries of Plant.Line1 over three days, as "day hour-hour state inherited".</summary>
        List<string> Resolved()
        {
            var entries = Run(_scheduler.GetSchedules(ScheduleEntryType.Runtime, true, "Plant.Line1", At(Day), At(Day.AddDays(3)))).Prop1.ScheduleEntries;
            // Entries are sorted by start and cut to whole hours, so the child's own entry from
            // day 1 10:00 to 12:00 reads "1 10-12 Clean False".
            return entries
                .Select(e => new { Start = DateTime.FromFileTime(long.Parse(e.GetfieldData("start"))), End = DateTime.FromFileTime(long.Parse(e.GetfieldData("end"))), e })
                .OrderBy(x => x.Start)
                .Select(x => string.Format("{0} {1}-{2} {3} {4}", (x.Start.Date - Day).Days, x.Start.Hour, x.End.Hour, x.e.GetfieldData("state"), x.e.GetfieldData("inherited")))
                .ToList();
        }

        [Fact]
        public void AParentsDailyScheduleFillsTheTimeThatTheChildsOwnEntriesLeave()
        {
            Schedule("Plant", "Run", 0, 8, 16, daily: true);
            Schedule("Plant.Line1", "Clean", 1, 10, 12);

            // The parent's daily Run shows as inherited on each of the three days, and the child's
            // Clean on day 1 splits that day's inherited Run into 8-10 and 12-16.
            Assert.Equal(new[]
            {
                "0 8-16 Run True",
                "1 8-10 Run True", "1 10-12 Clean False", "1 12-16 Run True",
                "2 8-16 Run True",
            }, Resolved());
        }

        [Fact]
        public void AOneOffEntryWinsOverARecurringOneAndSpecialDaysAreLeftOut()
        {
            var category = Run(_scheduler.AddCategory("Holidays")).Prop1;
            Assert.Equal(Error.NoError, Run(_scheduler.AddSpecialDay(category.CategoryId, "Founders day", At(Day.AddDays(2)))).Prop1.Result);
            Schedule("Plant.Line1", "Run", 0, 8, 16, daily: true);
            Schedule("Plant.Line1", "Clean", 0, 14, 18);

            // Day 2 is the special day, so the recurring Run leaves it out; on day 0 the one-off
            // Clean from 14 cuts Run back to 8-14 and keeps its own end at 18.
            Assert.Equal(new[] { "0 8-14 Run False", "0 14-18 Clean False", "1 8-16 Run False" }, Resolved());
        }
    }
}
