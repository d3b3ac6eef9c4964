/*
 * Checks that a scheduler configured for resource "Plant.Line1" writes its categories, special
 * days, recurring schedules and resource properties to XML, and that a second scheduler configured
 * the same way reads them back. Both tests use the SchedulerHost helpers imported statically
 * (Configured, Run, At, Day, File, Ns), and each test disposes its own host. The first scheduler
 * is deinitialised before the second is configured, so the second can only see what reached the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Xunit;
using static Scheduling.Tests.SchedulerHost;

namespace Scheduling.Tests
{
    public class PersistTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own host and
        /// files, and Dispose removes them afterwards.
        /// </summary>
        readonly SchedulerHost _host = new SchedulerHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void WhatIsPersistedReloadsIntoANewScheduler()
        {
            IScheduler first = _host.Configured("Plant.Line1");
            var category = Run(first.AddCategory("Holidays")).Prop1;
            Run(first.AddSpecialDay(category.CategoryId, "Founders day", At(Day.AddDays(1))));
            int id = Run(first.AddSchedule("Plant.Line1", "Run", At(Day.AddHours(8)), At(Day.AddHours(16)), "shift")).Prop1.ScheduleId;
            Run(first.SetRecurrence(id, 4, 1, 0, 127, 5, -1, 0, 0, 0, 0, ""));
            Run(first.SetResourceProperty("Plant.Line1", "mode", "2"));
            Run(first.SetResourceProperty("Plant.Line1", "state", "Clean"));
            // The reload below depends on this write, so the test asserts NoError here rather than
            // letting a failed write show up later as missing data.
            Assert.Equal(Error.NoError, Run(first.PersistXml()).Prop1.Result);
            Run(first.Deinitialise());

            string file = _host.File("plant.sch");
            XDocument written = XDocument.Load(file);
            Assert.Equal(XName.Get("Scheduler", Ns), written.Root.Name);
            // The scheduler's reported disk time is compared with the file's last write time,
            // converted to UTC FILETIME ticks. It is read from the deinitialised first scheduler,
            // so the value must still be there after Deinitialise.
            Assert.Equal(new FileInfo(file).LastWriteTimeUtc.ToFileTimeUtc(), Run(first.GetSchedulingFileDiskTime()).Prop1.DiskFileTime);

            IScheduler second = _host.Configured("Plant.Line1");
            // Configuring a new scheduler on the same host loads the existing file, and
            // ScheduleLoaded confirms that this happened.
            Assert.True(((Scheduler)second).ScheduleLoaded);
            // The window runs from Day to Day+3. With 8:00 occurrences and the special day on
            // Day+1, the expected starts are Day 8:00 and Day+2 8:00.
            var entries = Run(second.GetSchedules(ScheduleEntryType.Config, true, "Plant.Line1", At(Day), At(Day.AddDays(3)))).Prop1.ScheduleEntries;
            // Daily, with the special day left out.
            Assert.Equal(new[] { At(Day.AddHours(8)).ToString(), At(Day.AddDays(2).AddHours(8)).ToString() }, entries.Select(e => e.GetfieldData("occurrencestart")));
            Assert.All(entries, e => Assert.Equal(id.ToString(), e.GetfieldData("id")));
            Assert.All(entries, e => Assert.Equal("5", e.GetfieldData("maxrec")));
            // Assert.Single also returns the one special day, so its fields can be checked next.
            IFields day = Assert.Single(Run(second.GetSpecialDays(true)).Prop1.SpecialDays);
            Assert.Equal("Holidays", day.GetfieldData("groupname"));
            Assert.Equal("2", Run(second.GetResourceProperty("Plant.Line1", "mode")).Prop1.FieldValue);
            // The "state" property is not read back as a property. It is expected as the
            // ManualState of the resource's tree node.
            Assert.Equal("Clean", ((Scheduler)second).ResourceTree.FindByFullName("Plant.Line1").ManualState.Name);
        }

        [Fact]
        public void ACategoryRenamedToADeletedOnesNameReloadsWithItsDays()
        {
            IScheduler first = _host.Configured("Plant.Line1");
            // Deleting the first "Holidays" category frees its name, which lets ModifyCategory
            // below rename "Feasts" to it without an error.
            Run(first.DeleteCategory(Run(first.AddCategory("Holidays")).Prop1.CategoryId));
            int feasts = Run(first.AddCategory("Feasts")).Prop1.CategoryId;
            Assert.Equal(Error.NoError, Run(first.ModifyCategory(feasts, "Holidays")).Prop1.Result);
            Run(first.AddSpecialDay(feasts, "Founders day", At(Day.AddDays(1))));
            // Unlike the first test, no PersistXml call comes before Deinitialise. The test still
            // expects the reload to show the day under the renamed category.
            Run(first.Deinitialise());

            IScheduler second = _host.Configured("Plant.Line1");
            IFields day = Assert.Single(Run(second.GetSpecialDays(true)).Prop1.SpecialDays);
            Assert.Equal("Holidays", day.GetfieldData("groupname"));
        }
    }
}
