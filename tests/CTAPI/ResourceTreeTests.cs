/*
 * Tests ResourceTree against the runtime state file that Runtime writes, starting the tree the way
 * the scheduler screen does and then waiting on its callbacks. xUnit creates a new instance for
 * each test, so each test gets its own Runtime, tree and pollers, and Dispose tears them down
 * afterwards. Each test picks a cluster with SetCluster. It then turns the tree's callback methods
 * into blocking calls through Wait and compares what comes back with the rows of Runtime.State.
 * Show renders a resource hierarchy as one string, so a whole tree can be checked with a single
 * assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JaldeMex.CTAPIWrapper;
using JaldeMex.TimeSchedulerControls;
using JaldeMex.TimeSchedulerControls.DataModels;
using Xunit;

namespace CTAPI.Tests
{
    public class ResourceTreeTests : IDisposable
    {
        readonly Runtime _runtime = new Runtime();
        readonly ResourceTree _tree;
        /// <summary>
        /// Every root passed to ResourceTreeChanged, in arrival order. The handler adds to it under
        /// a lock because the event need not be raised on the test thread.
        /// </summary>
        readonly List<List<SchedulerResource>> _trees = new List<List<SchedulerResource>>();
        /// <summary>
        /// Starts at zero and is released once for each delivered tree, so a test can block until a
        /// build has arrived.
        /// </summary>
        readonly SemaphoreSlim _treeBuilt = new SemaphoreSlim(0);
        /// <summary>
        /// Completes with the cluster list from the StartGetClusters callback.
        /// </summary>
        readonly TaskCompletionSource<List<string>> _clusters = new TaskCompletionSource<List<string>>();

        public ResourceTreeTests()
        {
            // As the scheduler screen starts it: CTAPI first, then the pollers, then the cluster.
            _tree = new ResourceTree(_runtime.Worker, _runtime.CallbackQueue);
            // The root is added before Release, so a test woken by the semaphore already finds it
            // in _trees.
            _tree.ResourceTreeChanged += root => { lock (_trees) _trees.Add(root); _treeBuilt.Release(); };
            _tree.StartCTAPI(TorlerenDisplayMode.TorlerenMode_PelnoVik_DisplayClient);
            _tree.StartRDBMemoryTimeAndSchedulingDiskTimeChecking();
            _tree.StartGetUserInfo();
            // TrySetResult ignores any later cluster list instead of throwing on a second
            // completion.
            _tree.StartGetClusters(clusters => _clusters.TrySetResult(clusters));
        }

        public void Dispose()
        {
            // The objects are disposed in reverse order of creation, so the tree shuts down while
            // the worker and queues it was built on still exist.
            _tree.Dispose();
            _runtime.Dispose();
        }

        /// <summary>
        /// Turns a callback-style call into a blocking one. The callback stores the result before
        /// setting the event, so the value is in place when Wait returns. The assertion fails the
        /// test after 10 seconds without an answer.
        /// </summary>
        static T Wait<T>(Action<Action<T>> call)
        {
            T result = default(T);
            var done = new ManualResetEventSlim();
            call(r => { result = r; done.Set(); });
            Assert.True(done.Wait(10000), "no answer");
            return result;
        }

        /// <summary>
        /// Joins sibling names with commas, adds "*" to virtual nodes and recurses into children
        /// inside parentheses. For example, a virtual Site holding Line1, which holds Pump1 and
        /// Pump2, renders as "Site*(Line1(Pump1,Pump2))".
        /// </summary>
        static string Show(IEnumerable<SchedulerResource> nodes)
        {
            return string.Join(",", nodes.Select(n => n.Name + (n.IsVirtual ? "*" : "") + (n.Children.Any() ? "(" + Show(n.Children) + ")" : "")));
        }

        [Fact]
        public void BuildsTheResourceTreeOfTheScheduledEquipmentOfTheCluster()
        {
            _tree.SetCluster("Cluster1");

            Assert.True(_treeBuilt.Wait(10000));
            // Site has no [EQUIP] row, so it appears as virtual. Site.Fan has SCHEDULED 0 and
            // Other.Pump belongs to Cluster2, so neither of them is in the tree.
            Assert.Equal("Site*(Line1(Pump1,Pump2))", Show(_trees[0]));
            Assert.True(_clusters.Task.Wait(10000));
            Assert.Equal(new[] { "Cluster1", "Cluster2" }, _clusters.Task.Result);
            // RDBMemTime comes from the poller started in the constructor. It is checked against a
            // two-minute window around now rather than an exact value.
            Assert.InRange(_tree.RDBMemTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }

        /// <summary>
        /// The state file stores times as file times, and the tree is expected to return them as
        /// local DateTimes. Expected values are therefore built the same way.
        /// </summary>
        static DateTime Local(long fileTime)
        {
            return DateTime.FromFileTime(fileTime);
        }

        [Fact]
        public void ReadsTheStatesModeAndStateOfAResource()
        {
            _tree.SetCluster("Cluster1");

            // Pump1 has three [EQUIPSTATE] rows. Pump2 has none, and for it an empty list is
            // expected, not null.
            Assert.Equal(new[] { "Off", "On", "Maintenance" }, Wait<List<string>>(done => _tree.GetStates("Site.Line1.Pump1", (name, states) => done(states))));
            Assert.Empty(Wait<List<string>>(done => _tree.GetStates("Site.Line1.Pump2", (name, states) => done(states))));
            // The mode comes from the MODE column, which is 1 for Pump2.
            Assert.Equal(1, Wait<int>(done => _tree.GetResourceMode("Site.Line1.Pump2", mode => done(mode))));
            Assert.Equal("Off", Wait<string>(done => _tree.GetResourceState("Site.Line1.Pump1", (name, state) => done(state))));
        }

        [Fact]
        public void LoadsConfiguredSchedulesWithRecurrenceAndRuntimeSchedulesWithInheritedOnes()
        {
            _tree.SetCluster("Cluster1");
            // Monday8 minus eight hours is midnight of that day in file time, converted to local
            // time.
            DateTime monday = Local(Runtime.Monday8 - 8 * Runtime.Hour);

            // The window opens at noon, after the first 08:00 run. Start therefore stays at Monday
            // 08:00, while OccurrenceStart moves to the next day's 08:00.
            var config = Wait<SchedulerResourceAppointments>(done => _tree.LoadSchedules("Site.Line1.Pump1", monday.AddHours(12), monday.AddDays(7), s => done(s), null));
            var runtime = Wait<SchedulerResourceAppointments>(done => _tree.LoadRuntimeSchedules("Site.Line1.Pump1", monday, monday.AddDays(7), s => done(s), null));

            var entry = config.Schedules.Single();
            Assert.Equal(new object[] { 1, "On", Local(Runtime.Monday8), Local(Runtime.Monday8 + Runtime.Day), "morning run" }, new object[] { entry.Id, entry.State, entry.Start, entry.OccurrenceStart, entry.Description });
            // Row 1 carries FREQ 4 and MAXREC 3. The -1 in RECUNTIL and DAY is expected to come
            // back as null.
            Assert.Equal(ScheduleEntryRecurrenceData.RecurrenceFrequency.Daily, entry.Recurrence.Frequency);
            Assert.Equal(3, entry.Recurrence.MaxOccurrences);
            Assert.Null(entry.Recurrence.RecursUntil);
            Assert.Null(entry.Recurrence.DayOfMonth);
            // Three daily runs of the pump and the line's check, which the pump inherits, in time order.
            Assert.Equal(new[] { "Site.Line1.Pump1 On " + Local(Runtime.Monday8), "Site.Line1 Maintenance " + Local(Runtime.Monday8 + 4 * Runtime.Hour),
                "Site.Line1.Pump1 On " + Local(Runtime.Monday8 + Runtime.Day), "Site.Line1.Pump1 On " + Local(Runtime.Monday8 + 2 * Runtime.Day) },
                runtime.Schedules.Select(a => a.ResourceFullName + " " + a.State + " " + a.Start));
            // Pump2 has no [SCHEDULE] rows, so null is expected rather than an empty collection.
            Assert.Null(Wait<SchedulerResourceAppointments>(done => _tree.LoadSchedules("Site.Line1.Pump2", monday, monday.AddDays(7), s => done(s), null)));
        }

        [Fact]
        public void LoadsSpecialDayCategoriesAndSpecialDays()
        {
            _tree.SetCluster("Cluster1");

            // Which table Load reads is chosen by the handler's type argument.
            var categories = Wait<List<SpecialDayCategory>>(done => _tree.Load(new LoadedEventHandler<SpecialDayCategory>(done)));
            var days = Wait<List<SpecialDay>>(done => _tree.Load(new LoadedEventHandler<SpecialDay>(done)));

            // Categories come from [SCHEDULE_SPECIAL_GROUP] and the day comes from
            // [SCHEDULE_SPECIALITEM], with CategoryName taken from its GROUPNAME column.
            Assert.Equal(new[] { "1 Holidays", "2 Shutdowns" }, categories.Select(c => c.Id + " " + c.Name));
            Assert.Equal("7 New Year " + Local(Runtime.Monday8) + " Holidays", string.Join(",", days.Select(d => d.Id + " " + d.Name + " " + d.Day + " " + d.CategoryName)));
        }

        [Fact]
        public void ChangesGoBackToTheRuntimeThroughCicode()
        {
            _tree.SetCluster("Cluster1");
            DateTime monday = Local(Runtime.Monday8 - 8 * Runtime.Hour);
            // A weekly recurrence with interval 1 on Mondays and Fridays, with no special days
            // included.
            var recurrence = new ScheduleEntryRecurrenceData(ScheduleEntryRecurrenceData.RecurrenceFrequency.Weekly, 1, DayOfWeek.Sunday,
                ScheduleEntryRecurrenceData.RecurrenceDays.Monday | ScheduleEntryRecurrenceData.RecurrenceDays.Friday, null, null, null, null, null,
                ScheduleEntryRecurrenceData.RecurrenceSpecialDaysIncluded.None, "");
            // The appointment is created with Id 0. AddSchedule is expected to assign the real Id,
            // which is checked further down.
            var added = new SchedulerResourceAppointment("Site.Line1.Pump2", "On", monday.AddHours(6), monday.AddHours(6), monday.AddHours(7), monday.AddHours(7), "early", recurrence, 0);

            _tree.SetResourceState("Site.Line1.Pump1", "Maintenance");
            // The assertion on the state further down expects "Maintenance" to remain, so an
            // unknown state name must not be applied.
            _tree.SetResourceState("Site.Line1.Pump1", "NoSuchState");
            _tree.SetResourceMode("Site.Line1.Pump1", 2);
            // The bool is ignored. Wait is used here only to block until the change has been
            // acknowledged.
            Wait<bool>(done => _tree.AddSchedule(added, () => done(true)));
            Wait<bool>(done => _tree.ModifySchedule(new SchedulerResourceAppointment("Site.Line1.Pump1", "Off", monday.AddHours(9), monday.AddHours(10), false, 1, "late run"), () => done(true)));
            // Site.Line1 has a single configured entry, the line check with ID 2. It is loaded
            // here to get the appointment that DeleteSchedule needs.
            var line = Wait<SchedulerResourceAppointments>(done => _tree.LoadSchedules("Site.Line1", monday, monday.AddDays(7), s => done(s), null));
            Wait<bool>(done => _tree.DeleteSchedule(line.Schedules.Single(), () => done(true)));

            Assert.Equal("Maintenance", Wait<string>(done => _tree.GetResourceState("Site.Line1.Pump1", (name, state) => done(state))));
            Assert.Equal(2, Wait<int>(done => _tree.GetResourceMode("Site.Line1.Pump1", mode => done(mode))));
            // The file already holds IDs 1 and 2, so the new entry gets 3.
            Assert.Equal(3, added.Id);
            // monday plus four days is Friday, so the weekly entry yields Monday 06:00 and Friday
            // 06:00 within the week.
            Assert.Equal(new[] { monday.AddHours(6), monday.AddDays(4).AddHours(6) },
                Wait<SchedulerResourceAppointments>(done => _tree.LoadRuntimeSchedules("Site.Line1.Pump2", monday, monday.AddDays(7), s => done(s), null)).Schedules.Select(a => a.Start));
            // With its only entry deleted, Site.Line1 loads as null again.
            Assert.Null(Wait<SchedulerResourceAppointments>(done => _tree.LoadSchedules("Site.Line1", monday, monday.AddDays(7), s => done(s), null)));
            // ModifySchedule matched ID 1 and replaced its state, description and start time.
            Assert.Equal("Off late run " + monday.AddHours(9), string.Join(",", Wait<SchedulerResourceAppointments>(done => _tree.LoadSchedules("Site.Line1.Pump1", monday, monday.AddDays(7), s => done(s), null)).Schedules.Select(a => a.State + " " + a.Description + " " + a.Start)));
        }

        [Fact]
        public void AClusterChangeCancelsThePendingReadsOfTheOldCluster()
        {
            var release = new ManualResetEventSlim();
            var answered = new ManualResetEventSlim();
            _tree.SetCluster("Cluster1");
            // This blocks the queue the worker runs on for up to 10 seconds. The GetStates request
            // queued after it therefore cannot run before the cluster changes.
            new Torleren.Platform.Tasks.Task(_runtime.Queue, t => release.Wait(10000)).Enqueue();
            _tree.GetStates("Site.Line1.Pump1", (name, states) => answered.Set());

            _tree.SetCluster("Cluster2");
            // Releasing the queue lets the stale read and the Cluster2 build run.
            release.Set();

            Assert.True(_treeBuilt.Wait(10000));
            // The Cluster1 read must not report back. One second of silence is taken as cancelled.
            Assert.False(answered.Wait(1000));
            // Last() is used because the list may also hold a Cluster1 tree. Other.Pump is the
            // only Cluster2 equipment.
            Assert.Equal("Other*(Pump)", Show(_trees.Last()));
        }

        [Fact]
        public void AScreenClosedBeforeItsPollersStartedDisposesItsTree()
        {
            // This tree never has its Start methods called. The test passes if Dispose returns
            // without throwing.
            new ResourceTree(_runtime.Worker, _runtime.CallbackQueue).Dispose();
        }
    }
}
