/*
 * Lets the scheduler switch one resource between its states in real time, and watches when each
 * state's commands run. The constructor declares Plant.Line1 with Idle as its default and three
 * states, each with its own CountingCommand on the host's queue, then initialises. Each test
 * starts synchronisation with no peer, waits on those commands for the switches and reads the
 * current state through the state property. Dispose stops synchronisation before the host goes.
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
    public class SwitchingTests : IDisposable
    {
        readonly SchedulerHost _host = new SchedulerHost();
        readonly IScheduler _scheduler;
        /// <summary>
        /// _runRepeat is Run's continuous command, kept apart from _run so that its repeats are
        /// counted separately from the single entry run.
        /// </summary>
        readonly CountingCommand _idle, _run, _runRepeat, _clean;

        public SwitchingTests()
        {
            _idle = new CountingCommand(_host.Queue);
            _run = new CountingCommand(_host.Queue);
            _runRepeat = new CountingCommand(_host.Queue);
            _clean = new CountingCommand(_host.Queue);
            _scheduler = _host.Create("plant.sch");
            Run(_scheduler.AddResource("Plant.Line1", "line one", "Idle"));
            Run(_scheduler.AddState("Plant.Line1", "Idle", "", "stopped", 0, _idle, null, 0, 0, 0));
            // Run's entry command waits one second; its continuous command repeats every second.
            Run(_scheduler.AddState("Plant.Line1", "Run", "", "running", 1, _run, _runRepeat, 1, 0, 0));
            Run(_scheduler.AddState("Plant.Line1", "Clean", "", "cleaning", 0, _clean, null, 0, 0, 0));
            Run(_scheduler.Initialise());
        }

        public void Dispose()
        {
            // Stopping is itself a task that Run puts on the host's queue, so it comes before the
            // host and its task manager are disposed.
            Run(_scheduler.StopSynchronisation());
            _host.Dispose();
        }

        string State()
        {
            return Run(_scheduler.GetResourceProperty("Plant.Line1", "state")).Prop1.FieldValue;
        }

        [Fact]
        public void AScheduledStateIsSwitchedInAndOutAndItsCommandsRunOnTime()
        {
            // Starting three seconds ahead leaves time for the switch to Idle at start-up; the Run
            // entry then lasts four seconds.
            DateTime start = DateTime.Now.AddSeconds(3), end = start.AddSeconds(4);
            Assert.Equal(Error.NoError, Run(_scheduler.AddSchedule("Plant.Line1", "Run", At(start), At(end), "short run")).Prop1.Result);
            // The entry resolves to the end it was given, to the tick, as the switch reads it.
            var resolved = Assert.Single(Run(_scheduler.GetSchedules(ScheduleEntryType.Runtime, true, "Plant.Line1", At(start), At(end))).Prop1.ScheduleEntries);
            Assert.Equal(At(end).ToString(), resolved.GetfieldData("end"));

            // With no peer the scheduler switches on its own.
            Run(_scheduler.StartSynchronisation(null, null, true));
            // No entry covers the present at start-up, so the default Idle is switched in and its
            // entry command runs once.
            Assert.Single(_idle.WaitForRuns(1));
            Assert.Equal("Idle", State());

            DateTime ran = Assert.Single(_run.WaitForRuns(1));
            // Because of Run's one-second entry wait, a start at 10:00:03 means the entry command
            // runs at 10:00:04 or later.
            Assert.True(ran >= start.AddSeconds(1), "entry command ran at " + ran.ToString("HH:mm:ss.fff") + ", state from " + start.ToString("HH:mm:ss.fff"));
            Assert.Equal("Run", State());

            DateTime[] idle = _idle.WaitForRuns(2);
            Assert.Equal(2, idle.Length);
            Assert.True(idle[1] >= end, "back to the default at " + idle[1].ToString("HH:mm:ss.fff"));
            Assert.Equal("Idle", State());
            Assert.NotEmpty(_runRepeat.Runs);
            // Every repeat falls between the entry command and one second past the end.
            Assert.All(_runRepeat.Runs, t => Assert.InRange(t, ran, end.AddSeconds(1)));
            Assert.Single(_run.Runs);
        }

        [Fact]
        public void AManualStateIsSwitchedInAtOnceAndAutomaticModeReturnsToTheSchedule()
        {
            Run(_scheduler.StartSynchronisation(null, null, true));
            Assert.Single(_idle.WaitForRuns(1));

            // With the mode set to 2, setting the state property switches Clean in without any
            // schedule entry.
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "2")).Prop1.Result);
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "state", "Clean")).Prop1.Result);
            Assert.Single(_clean.WaitForRuns(1));
            Assert.Equal("Clean", State());

            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "0")).Prop1.Result);
            // Mode 0 goes back to the schedule; with no entries, the default Idle is switched in
            // again, which is its second run.
            Assert.Equal(2, _idle.WaitForRuns(2).Length);
            Assert.Equal("Idle", State());
        }

        [Fact]
        public void ManualModeInterruptsAScheduledStateAfterTheSchedulesChanged()
        {
            Run(_scheduler.StartSynchronisation(null, null, true));
            Assert.Single(_idle.WaitForRuns(1));
            DateTime start = DateTime.Now.AddMinutes(-1), end = start.AddMinutes(10);
            Assert.Equal(Error.NoError, Run(_scheduler.AddSchedule("Plant.Line1", "Idle", At(start), At(end), "idle shift")).Prop1.Result);
            // Setting the mode switches at once: the scheduled Idle takes over from the default Idle.
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "0")).Prop1.Result);
            // A later schedule resolves the running one again.
            Assert.Equal(Error.NoError, Run(_scheduler.AddSchedule("Plant.Line1", "Run", At(end.AddMinutes(1)), At(end.AddMinutes(2)), "later")).Prop1.Result);

            // The two added schedules must not keep mode 2 and the Clean state from taking effect
            // at once.
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "mode", "2")).Prop1.Result);
            Assert.Equal(Error.NoError, Run(_scheduler.SetResourceProperty("Plant.Line1", "state", "Clean")).Prop1.Result);
            Assert.Single(_clean.WaitForRuns(1));
            Assert.Equal("Clean", State());
        }

        [Fact]
        public void SchedulesAddedAfterARestartAreSwitched()
        {
            Run(_scheduler.StartSynchronisation(null, null, true));
            Assert.Single(_idle.WaitForRuns(1));
            // Switching must keep working after a stop and a new start; Clean begins one second
            // ahead, and its run is waited for up to ten seconds.
            Run(_scheduler.StopSynchronisation());
            Run(_scheduler.StartSynchronisation(null, null, true));

            DateTime start = DateTime.Now.AddSeconds(1);
            Assert.Equal(Error.NoError, Run(_scheduler.AddSchedule("Plant.Line1", "Clean", At(start), At(start.AddMinutes(5)), "after restart")).Prop1.Result);
            Assert.Single(_clean.WaitForRuns(1));
            Assert.Equal("Clean", State());
        }

        [Fact]
        public void SwitchingBeginsOnlyAfterTheStartDelay()
        {
            var idle = new CountingCommand(_host.Queue);
            DateTime created = DateTime.Now;
            // The third argument is the start delay, here two seconds; the separate file
            // delayed.sch keeps this scheduler apart from plant.sch, while both share the host's
            // queue.
            IScheduler delayed = Scheduler.Create(_host.Queue, true, 2, _host.Manager.CreateQueue("xml"), _host.File("delayed.sch"));
            Run(delayed.AddResource("Plant.Line1", "line one", "Idle"));
            Run(delayed.AddState("Plant.Line1", "Idle", "", "stopped", 0, idle, null, 0, 0, 0));
            Run(delayed.Initialise());
            var log = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The handler is added before StartSynchronisation so the start-up messages are
            // caught; a ConcurrentQueue takes them without a lock.
            delayed.LogMessageReceived += message => log.Enqueue(message);

            Run(delayed.StartSynchronisation(null, null, true));
            DateTime ran = Assert.Single(idle.WaitForRuns(1));
            // Since created is taken before Create, a first Idle run at least two seconds later
            // shows the delay was kept.
            Assert.True(ran >= created.AddSeconds(2), "switching began at " + ran.ToString("HH:mm:ss.fff") + ", created at " + created.ToString("HH:mm:ss.fff"));
            // Dispose stops only _scheduler, so this scheduler is stopped here.
            Run(delayed.StopSynchronisation());
            // The host hears of the delay and of the start.
            Assert.Contains(log, m => m.StartsWith(Scheduler.ComponentNameRTM + " Start delayed for"));
            Assert.Contains(log, m => m.StartsWith(Scheduler.ComponentNameRTM + " Started at"));
        }
    }
}
