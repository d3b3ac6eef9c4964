using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torleren.Platform.Instrumentation;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Performance;
using Xunit;
using Task = Torleren.Platform.Tasks.Task;

namespace Tasks.Tests
{
    [CollectionDefinition("counters", DisableParallelization = true)]
    public class CountersCollection
    {
    }

    /// <summary>
    /// Categories live only in the process on Mono, so the installer runs here first. Mono keeps
    /// one value per counter for all instances of a category, and a new instance starts it at 0,
    /// so these counters are not shared with tests running at the same time.
    /// </summary>
    [Collection("counters")]
    public class CounterTests
    {
        class ServerCounters : CounterCategoryBase<ServerCounters>
        {
            public override string CategoryName { get { return "Torleren.Platform.PSI.Server"; } }

            public static PerformanceCounter[] GetCounters()
            {
                return new[] { new PerformanceCounter("Torleren.Platform.PSI.Server", "SubscriptionNotifyRate", "Server", false) };
            }
        }

        static long Read(string category, string counter, string instance)
        {
            return new PerformanceCounter(category, counter, instance, true).RawValue;
        }

        [Fact]
        public void InstallerCreatesTheCategoriesThatTheNetServerAndTaskCountersThenOpen()
        {
            new PerfCounterInstaller().Install(new Hashtable());
            foreach (var name in new[] { "PSI.Client", "PSI.Server", "Net", "Tasks.TaskManager", "Tasks.TaskQueue", "Tasks.TaskThread", "Transport.SessionTransport", "Transport.TransportHost" })
                Assert.True(PerformanceCounterCategory.Exists("Torleren.Platform." + name), name);
            Assert.True(PerformanceCounterCategory.CounterExists("AvgAckDelayBase", "Torleren.Platform.Net"));
            Assert.True(PerformanceCounterCategory.CounterExists("MessagesInSendQueue", "Torleren.Platform.Transport.SessionTransport"));

            var net = NetPerfCounter.CreateInstance("session 1");
            net.Increment("#BytesSent", 300);
            net.Increment("#BytesSent", 12);
            net.Increment("#MessagesSent");
            Assert.Equal(312, Read("Torleren.Platform.Net", "#BytesSent", "session 1"));
            Assert.Equal(1, Read("Torleren.Platform.Net", "#MessagesSent", "session 1"));

            ServerCounters.Instance.Increment("SubscriptionNotifyRate", 2);
            ServerCounters.Instance.SetCounterValue("SubscriptionNotifyRate", 40);
            ServerCounters.Instance.Increment("SubscriptionNotifyRate", 2);
            Assert.Equal(42, Read("Torleren.Platform.PSI.Server", "SubscriptionNotifyRate", "Server"));

            TaskCountersCountEnqueuedAndExecutedTasks();
        }

        /// <summary>
        /// Runs after the installer above. Mono keeps a process's counters in a small fixed store,
        /// one entry per counter name, and adds a missing entry without a lock: workers opening
        /// TasksExecuted at once could each add one, leaving no room for the queue's counter, which
        /// then stayed 0. Opened here first, the entries exist before the workers start.
        /// </summary>
        static void TaskCountersCountEnqueuedAndExecutedTasks()
        {
            foreach (var counter in TaskThreadCounters.GetCounters(new string[0]))
                counter.RawValue = 0;
            TaskPerformanceHelper.CountersEnabled = true;
            var manager = new TaskManager();
            try
            {
                // Each worker makes its counters when it first goes idle, and on Mono that clears
                // the value shared by all instances, so a worker starting late would wipe the count.
                Assert.True(SpinWait.SpinUntil(() => manager.TaskThreadNames.All(name => BaseCounters<TaskThreadCounters>.GetAllCounters().Any(c => c.Key.InstanceName.EndsWith(" " + name))), 5000));
                long executed = Read("Torleren.Platform.Tasks.TaskThread", "TasksExecuted", BaseCounters<TaskThreadCounters>.TotalsName);
                var queue = manager.CreateQueue("counted");
                for (int i = 0; i < 5; i++)
                    new Task(queue, t => { }).Enqueue();
                new Task(queue, t => { }).EnqueueAndWait();

                // On Mono the queue's own counter also shows the totals.
                var enqueued = BaseCounters<TaskQueueCounters>.GetAllCounters().Select(c => c.Key).Single(c => c.InstanceName.EndsWith("counted]"));
                Assert.True(enqueued.RawValue >= 6);
                Assert.True(SpinWait.SpinUntil(() => Read("Torleren.Platform.Tasks.TaskThread", "TasksExecuted", BaseCounters<TaskThreadCounters>.TotalsName) >= executed + 6, 5000));
            }
            finally
            {
                TaskPerformanceHelper.CountersEnabled = false;
                manager.Dispose();
            }
        }
    }
}
