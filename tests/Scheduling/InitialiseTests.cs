/*
 * Tests how a scheduler loads its schedule file. Each test writes an XML file with one resource
 * schedule, one schedule and one special day into the host's folder, then builds a configured
 * scheduler for Plant.Line1. A valid file yields the schedule and the special day with their
 * fields. A file whose schedule Id is not numeric breaks the schema, so nothing is loaded, not
 * even the special day.
 */
using System;
using System.Linq;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Xunit;
using static Scheduling.Tests.SchedulerHost;

namespace Scheduling.Tests
{
    public class InitialiseTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own host, released in
        /// Dispose.
        /// </summary>
        readonly SchedulerHost _host = new SchedulerHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>
        /// The schedule Id is the only variable part, so one document serves both the valid and the
        /// invalid case. Ns is taken from SchedulerHost.
        /// </summary>
        static string File(string scheduleId) =>
            "<?xml version='1.0' encoding='utf-8'?>" +
            "<Scheduler xmlns='" + Ns + "'>" +
            "<ResourceSchedules><ResourceSchedule><Name>Plant.Line1</Name>" +
            "<OperatingMode><Mode>Automatic</Mode><State></State><DRMode>0</DRMode><ModifiedTime>2030-01-01T00:00:00</ModifiedTime></OperatingMode>" +
            "<Schedules><Schedule><Id>" + scheduleId + "</Id><ServerId>0</ServerId><Deleted>false</Deleted><ModifiedTime>2030-01-01T00:00:00</ModifiedTime>" +
            "<State>Run</State><Start>2030-03-04T08:00:00</Start><End>2030-03-04T16:00:00</End><Description>day shift</Description></Schedule></Schedules>" +
            "</ResourceSchedule></ResourceSchedules>" +
            "<SpecialDayCategories><SpecialDayCategory><Id>3</Id><ServerId>0</ServerId><Deleted>false</Deleted><ModifiedTime>2030-01-01T00:00:00</ModifiedTime><Name>Holidays</Name>" +
            "<SpecialDays><SpecialDay><Id>4</Id><ServerId>0</ServerId><Deleted>false</Deleted><ModifiedTime>2030-01-01T00:00:00</ModifiedTime><Name>Founders day</Name>" +
            "<Start>2030-05-01T00:00:00</Start><End>2030-05-02T00:00:00</End></SpecialDay></SpecialDays></SpecialDayCategory></SpecialDayCategories>" +
            "</Scheduler>";

        IScheduler Configured(string fileText)
        {
            // The file is written under the host before the scheduler is configured, so it is in
            // place when the scheduler loads.
            System.IO.File.WriteAllText(_host.File("plant.sch"), fileText);
            return _host.Configured("Plant.Line1");
        }

        [Fact]
        public void InitialiseLoadsSchedulesAndSpecialDaysFromAValidFile()
        {
            IScheduler scheduler = Configured(File("7"));

            Assert.True(((Scheduler)scheduler).ScheduleLoaded);
            // The March 1 to 31 range covers the 4 March shift, so exactly one entry comes back.
            var schedules = Run(scheduler.GetSchedules(ScheduleEntryType.Config, true, "Plant.Line1",
                At(new DateTime(2030, 3, 1)), At(new DateTime(2030, 3, 31)))).Prop1;
            Assert.Equal(Error.NoError, schedules.Result);
            IFields entry = Assert.Single(schedules.ScheduleEntries);
            Assert.Equal("7", entry.GetfieldData("id"));
            Assert.Equal("Plant.Line1", entry.GetfieldData("equipment"));
            Assert.Equal("Run", entry.GetfieldData("state"));
            Assert.Equal("day shift", entry.GetfieldData("desc"));
            // The start is compared as text with At applied to 08:00 on 4 March, the time given in
            // the file.
            Assert.Equal(At(new DateTime(2030, 3, 4, 8, 0, 0)).ToString(), entry.GetfieldData("start"));

            IFields day = Assert.Single(Run(scheduler.GetSpecialDays(true)).Prop1.SpecialDays);
            Assert.Equal("Founders day", day.GetfieldData("name"));
        }

        [Fact]
        public void AFileThatBreaksTheSchemaLoadsNothing()
        {
            IScheduler scheduler = Configured(File("seven"));

            // ScheduleLoaded is false when the file was rejected.
            Assert.False(((Scheduler)scheduler).ScheduleLoaded);
            var schedules = Run(scheduler.GetSchedules(ScheduleEntryType.Config, false, "",
                At(new DateTime(2030, 3, 1)), At(new DateTime(2030, 3, 31)))).Prop1;
            // Even with other query arguments, no schedule comes back, and no special day either,
            // although that part of the file was valid.
            Assert.Empty(schedules.ScheduleEntries);
            Assert.Empty(Run(scheduler.GetSpecialDays(false)).Prop1.SpecialDays);
        }
    }
}
