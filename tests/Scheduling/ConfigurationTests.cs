/*
 * Exercises a scheduler configured for the resource Plant.Line1, with a fresh SchedulerHost for
 * each test that is disposed afterwards. Every request returns an operation that Run, imported
 * from SchedulerHost, waits for; its Prop1 carries the Error result and any ids or lists. Enqueue
 * is used instead where a test must not wait. Model casts the same scheduler to Scheduler to reach
 * its events and resource tree, and event handlers append to _events so their order can be
 * compared.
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
    public class ConfigurationTests : IDisposable
    {
        readonly SchedulerHost _host = new SchedulerHost();
        readonly IScheduler _scheduler;
        readonly List<string> _events = new List<string>();

        /// <summary>
        /// Model relies on Configured returning the concrete Scheduler type.
        /// </summary>
        Scheduler Model => (Scheduler)_scheduler;

        public ConfigurationTests()
        {
            _scheduler = _host.Configured("Plant.Line1");
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// Lists the Config entries for Plant.Line1 over the one day starting at Day. With
        /// ignoreDeleted true a deleted schedule is left out; with false it is still listed.
        /// </summary>
        List<IFields> ConfigEntries(bool ignoreDeleted)
        {
            return Run(_scheduler.GetSchedules(ScheduleEntryType.Config, ignoreDeleted, "Plant.Line1", At(Day), At(Day.AddDays(1)))).Prop1.ScheduleEntries;
        }

        [Fact]
        public void SchedulesAreAddedModifiedAndDeletedWithTheirEvents()
        {
            Model.ScheduleAdded += (r, e) => _events.Add("added " + r.FullName() + " " + e.Schedule.DRStates.Name);
            Model.ScheduleModified += (r, e) => _events.Add("modified " + r.FullName() + " " + e.Schedule.DRStates.Name);
            Model.ScheduleDeleted += (r, e) => _events.Add("deleted " + r.FullName() + " " + e.Schedule.DRStates.Name);

            // Adds an 8:00 to 16:00 schedule on Day. Its id is used for every later request, and
            // GetResourceName maps it back to the resource.
            var add = Run(_scheduler.AddSchedule("Plant.Line1", "Run", At(Day.AddHours(8)), At(Day.AddHours(16)), "shift")).Prop1;
            Assert.Equal(Error.NoError, add.Result);
            Assert.Equal("Plant.Line1", Run(_scheduler.GetResourceName(add.ScheduleId)).Prop1.ResourceName);

            // Modify replaces the state and the times, so the listing shows Clean starting at
            // 9:00.
            Assert.Equal(Error.NoError, Run(_scheduler.ModifySchedule(add.ScheduleId, "Clean", At(Day.AddHours(9)), At(Day.AddHours(10)), "clean")).Prop1.Result);
            IFields entry = Assert.Single(ConfigEntries(true));
            Assert.Equal("Clean", entry.GetfieldData("state"));
            Assert.Equal(At(Day.AddHours(9)).ToString(), entry.GetfieldData("start"));

            Assert.Equal(Error.NoError, Run(_scheduler.DeleteSchedule(add.ScheduleId)).Prop1.Result);
            Assert.Empty(ConfigEntries(true));
            // Deletion keeps the entry, which is hidden only from listings that ignore deleted
            // ones.
            Assert.Single(ConfigEntries(false));

            // Events carry the schedule's state at that moment, so the deleted event names Clean,
            // not Run.
            Assert.Equal(new[] { "added Plant.Line1 Run", "modified Plant.Line1 Clean", "deleted Plant.Line1 Clean" }, _events);
        }

        [Fact]
        public void ScheduleRequestsWithUnknownIdsOrBadTimesFail()
        {
            // A start of 0 is rejected as InvalidTimestamp, and the returned id is -1.
            var add = Run(_scheduler.AddSchedule("Plant.Line1", "Run", 0, At(Day), "no start")).Prop1;
            Assert.Equal(Error.InvalidTimestamp, add.Result);
            Assert.Equal(-1, add.ScheduleId);
            Assert.Equal(Error.UnknownScheduleIdError, Run(_scheduler.ModifySchedule(999, "Run", At(Day), At(Day.AddHours(1)), "")).Prop1.Result);
            Assert.Equal(Error.UnknownScheduleIdError, Run(_scheduler.SetRecurrence(999, 4, 1, 0, 0, -1, -1, 0, 0, 0, 0, "")).Prop1.Result);
            // GetResourceName reports an unknown id as UnknownKey, whereas ModifySchedule and
            // SetRecurrence report UnknownScheduleIdError.
            Assert.Equal(Error.UnknownKey, Run(_scheduler.GetResourceName(999)).Prop1.Result);
            // None of the failed requests left an entry behind.
            Assert.Empty(ConfigEntries(false));
        }

        [Fact]
        public void AScheduleForAnUnknownResourceOrStateFailsAndTheNextIsStillAdded()
        {
            Assert.Equal(Error.UnknownResource, Run(_scheduler.AddSchedule("Plant.Line9", "Run", At(Day.AddHours(8)), At(Day.AddHours(16)), "nowhere")).Prop1.Result);
            Assert.Equal(Error.UnknownState, Run(_scheduler.AddSchedule("Plant.Line1", "Fly", At(Day.AddHours(8)), At(Day.AddHours(16)), "nothing")).Prop1.Result);
            // The failed adds leave no trace and do not block the next valid add, which is the
            // only entry listed.
            Assert.Equal(Error.NoError, Run(_scheduler.AddSchedule("Plant.Line1", "Run", At(Day.AddHours(8)), At(Day.AddHours(16)), "shift")).Prop1.Result);
            Assert.Single(ConfigEntries(true));
        }

        [Fact]
        public void YearlySchedulesFallInTheirMonthAndNotBeforeTheirStart()
        {
            // Keeps only the entries of one schedule id and returns their occurrencestart values
            // as strings, for comparison with At(...).ToString().
            List<string> Occurrences(int id, DateTime from, DateTime to)
            {
                return Run(_scheduler.GetSchedules(ScheduleEntryType.Config, true, "Plant.Line1", At(from), At(to))).Prop1.ScheduleEntries
                    .Where(e => e.GetfieldData("id") == id.ToString()).Select(e => e.GetfieldData("occurrencestart")).ToList();
            }

            // Day is Monday 4 March 2030. Every 1 March, from a start past that day: first in 2031.
            int fixedDay = Run(_scheduler.AddSchedule("Plant.Line1", "Run", At(Day.AddHours(8)), At(Day.AddHours(16)), "fixed")).Prop1.ScheduleId;
            Assert.Equal(Error.NoError, Run(_scheduler.SetRecurrence(fixedDay, 7, 1, 0, 0, -1, -1, 0, 1, 3, 0, "")).Prop1.Result);
            // The four days before Day contain the recurrence's calendar date but no occurrence,
            // since none falls before the schedule's start. The window a year later has exactly
            // one occurrence, at the schedule's 8:00 start time.
            Assert.Empty(Occurrences(fixedDay, Day.AddDays(-4), Day));
            Assert.Equal(new[] { At(new DateTime(2031, 3, 1, 8, 0, 0)).ToString() }, Occurrences(fixedDay, new DateTime(2031, 2, 28), new DateTime(2031, 3, 2)));

            // The second Monday of April, from a start in March: 8 April 2030.
            int ordinal = Run(_scheduler.AddSchedule("Plant.Line1", "Clean", At(Day.AddHours(8)), At(Day.AddHours(9)), "ordinal")).Prop1.ScheduleId;
            Assert.Equal(Error.NoError, Run(_scheduler.SetRecurrence(ordinal, 7, 1, 0, 2, -1, -1, 2, 0, 4, 0, "")).Prop1.Result);
            // The occurrence keeps the schedule's 8:00 start time and is the only one in the
            // window.
            Assert.Equal(new[] { At(new DateTime(2030, 4, 8, 8, 0, 0)).ToString() }, Occurrences(ordinal, Day, new DateTime(2030, 5, 1)));
        }

        [Fact]
        public void ResourcesAndStatesChangeWithTheirEvents()
        {
            Model.ResourceAdded += r => _events.Add("resource added " + r.FullName());
            Model.ResourceDeleted += r => _events.Add("resource deleted " + r.FullName());
            Model.StateAdded += (r, s) => _events.Add("state added " + r.FullName() + " " + s);
            Model.StateModified += (r, s) => _events.Add("state modified " + r.FullName() + " " + s);
            Model.StateDeleted += (r, s) => _events.Add("state deleted " + r.FullName() + " " + s);
            // When this event fires, r.DefaultState still holds the old default and s is the new
            // one, which gives Idle>Run.
            Model.DefaultStateChanged += (r, s) => _events.Add("default " + r.FullName() + " " + r.DefaultState.Name + ">" + s);

            // Once the file is loaded these changes join the next write, and one queued while a write
            // is in flight waits for it. ModifyState is applied at once, so the new equipment's write
            // is waited for; the host does not wait on the rest, the explicit save at the end
            // completes with their write.
            Run(_scheduler.AddResource("Plant.Line2", "line two", "Idle"));
            _scheduler.AddState("Plant.Line2", "Idle", "", "idle", 0, new CountingCommand(_host.Queue), null, 0, 0, 0).Enqueue();
            Run(_scheduler.ModifyState("Plant.Line1", "Run", "", "running", 5, new CountingCommand(_host.Queue), null, 0, 0, 0));
            _scheduler.ModifyResource("Plant.Line1", "first line", "Run").Enqueue();
            _scheduler.DeleteState("Plant.Line1", "Clean", 0).Enqueue();
            _scheduler.DeleteResource("Plant.Line2").Enqueue();
            Assert.Equal(Error.NoError, Run(_scheduler.PersistXml()).Prop1.Result);

            // The events follow the call order, although only two of the changes were awaited one
            // by one.
            Assert.Equal(new[]
            {
                "resource added Plant.Line2", "state added Plant.Line2 Idle", "state modified Plant.Line1 Run",
                "default Plant.Line1 Idle>Run", "state deleted Plant.Line1 Clean", "resource deleted Plant.Line2",
            }, _events);
            Resource line1 = Model.ResourceTree.FindByFullName("Plant.Line1");
            Assert.Null(Model.ResourceTree.FindByFullName("Plant.Line2"));
            // The description and the default state come from ModifyResource, the delay of 5 from
            // ModifyState, and the loss of Clean from DeleteState.
            Assert.Equal("first line", line1.Description);
            Assert.Equal("Run", line1.DefaultState.Name);
            Assert.Equal(5, line1.GetState("Run").Delay);
            Assert.False(line1.ContainsState("Clean"));
        }

        [Fact]
        public void ResourceAndStateChangesCompleteWithTheirWrite()
        {
            // Each change is awaited on its own here, so the tree already reflects all five
            // without an explicit PersistXml.
            Run(_scheduler.AddResource("Plant.Line2", "line two", "Idle"));
            Run(_scheduler.AddState("Plant.Line2", "Idle", "", "idle", 0, new CountingCommand(_host.Queue), null, 0, 0, 0));
            Run(_scheduler.ModifyResource("Plant.Line1", "first line", "Run"));
            Run(_scheduler.DeleteState("Plant.Line1", "Clean", 0));
            Run(_scheduler.DeleteResource("Plant.Line2"));

            Assert.Null(Model.ResourceTree.FindByFullName("Plant.Line2"));
            Assert.False(Model.ResourceTree.FindByFullName("Plant.Line1").ContainsState("Clean"));
            Assert.Equal("first line", Model.ResourceTree.FindByFullName("Plant.Line1").Description);
        }

        [Fact]
        public void ResourcePropertiesSetTheModeDownTheTree()
        {
            // Mode 2 on Plant makes its child report 1, the inherited mode.
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant", "mode", "2")).Prop1.Result);
            Assert.Equal("1", Run(_scheduler.GetResourceProperty("Plant.Line1", "mode")).Prop1.FieldValue);
            // A user may not pick the inherited mode, nor leave it on a child.
            Assert.Equal(Error.InvalidResourceOperatingMode, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "1")).Prop1.Result);
            // While the child inherits, it cannot be set to 0 either. Once the parent is back at
            // 0, the child accepts mode 2.
            Assert.Equal(Error.ResourceInManualInheritedMode, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "0")).Prop1.Result);
            Assert.Equal(Error.UnknownResource, Run(_scheduler.SetResourceProperty("Plant.Line9", "mode", "2")).Prop1.Result);

            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant", "mode", "0")).Prop1.Result);
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "2")).Prop1.Result);
            // Setting the state property picks the manual state, and the name is checked against
            // the resource's states: Clean exists, Dance does not.
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "state", "Clean")).Prop1.Result);
            Assert.Equal(Error.UnknownState, Run(_scheduler.SetResourceProperty("Plant.Line1", "state", "Dance")).Prop1.Result);
            Assert.Equal("Clean", Model.ResourceTree.FindByFullName("Plant.Line1").ManualState.Name);
            // The live state comes from switching, or from the peer; a lone stopped scheduler has neither.
            Assert.Equal(Error.InvalidResourceProperty, Run(_scheduler.GetResourceProperty("Plant.Line1", "state")).Prop1.Result);
        }

        [Fact]
        public void SpecialDaysAndCategoriesAreAddedRenamedAndDeleted()
        {
            var category = Run(_scheduler.AddCategory("Holidays")).Prop1;
            Assert.Equal(Error.NoError, category.Result);
            // A 13:00 time is given, but the listed day is that date's midnight as a UTC file time
            // string, so the time of day is dropped.
            var day = Run(_scheduler.AddSpecialDay(category.CategoryId, "Founders day", At(new DateTime(2030, 5, 1, 13, 0, 0)))).Prop1;
            Assert.Equal(Error.NoError, day.Result);
            // A special day needs an existing category id; 999 gives UnknownKey.
            Assert.Equal(Error.UnknownKey, Run(_scheduler.AddSpecialDay(999, "Nowhere day", At(Day))).Prop1.Result);

            Assert.Equal(Error.NoError, Run(_scheduler.ModifySpecialDay(day.SpecialDayId, "Founders")).Prop1.Result);
            Assert.Equal(Error.NoError, Run(_scheduler.ModifyCategory(category.CategoryId, "Public holidays")).Prop1.Result);
            // The listing shows both renames: the day's new name, and its category's new name
            // under groupname.
            IFields listed = Assert.Single(Run(_scheduler.GetSpecialDays(true)).Prop1.SpecialDays);
            Assert.Equal("Founders", listed.GetfieldData("name"));
            Assert.Equal("Public holidays", listed.GetfieldData("groupname"));
            Assert.Equal(new DateTime(2030, 5, 1).ToFileTimeUtc().ToString(), listed.GetfieldData("day"));

            Assert.Equal(Error.NoError, Run(_scheduler.DeleteSpecialDay(day.SpecialDayId)).Prop1.Result);
            Assert.Empty(Run(_scheduler.GetSpecialDays(true)).Prop1.SpecialDays);
            // A deleted special day is still returned when deleted entries are not ignored.
            Assert.Single(Run(_scheduler.GetSpecialDays(false)).Prop1.SpecialDays);
            Assert.Equal(Error.NoError, Run(_scheduler.DeleteCategory(category.CategoryId)).Prop1.Result);
            Assert.Empty(Run(_scheduler.GetCategories(true)).Prop1.Categories);
            // The id after the only category created is unknown, so ModifyCategory gives
            // UnknownKey.
            Assert.Equal(Error.UnknownKey, Run(_scheduler.ModifyCategory(category.CategoryId + 1, "Other")).Prop1.Result);
        }

        [Fact]
        public void ACopiedRecurrenceLosesACategoryDeletedFromItsCategories()
        {
            var categories = new SpecialDayCategories(new UniqueSequenceNumberGenerator(0, 0));
            SpecialDayCategory holidays;
            categories.Add("Holidays", out holidays);
            // The inner recurrence includes only the Holidays category, selected by its id as a
            // string, and the outer constructor call copies it.
            var copy = new Recurrence(new Recurrence(Recurrence.RecurrenceFrequency.Daily, 1, 0, Recurrence.RecurrenceDays.Everyday, -1, -1, 0, 0, 0,
                Recurrence.RecurrenceSpecialDaysIncluded.Selected, holidays.Id.ToString(), categories));

            // Deleting the category through the copy's own collection removes it from the copy's
            // included list. With no category left, the inclusion falls back to None.
            copy.SpecialDayCategories.Delete(copy.SpecialDayCategories[holidays.Id]);
            Assert.Empty(copy.IncludedSpecialDayCategories);
            Assert.Equal(Recurrence.RecurrenceSpecialDaysIncluded.None, copy.SpecialDaysIncluded);
        }
    }
}
