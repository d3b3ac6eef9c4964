using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

// One scheduler per process in the product: the special-day id generator is static.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Scheduling.Tests
{
    /// <summary>
    /// Does what the host does: a task manager with a scheduler queue and an XML queue, a scheduler
    /// made by Scheduler.Create on a file of its own.
    /// </summary>
    public sealed class SchedulerHost : IDisposable
    {
        public const string Ns = "urn:Torleren.Platform.Scheduling.V1";
        public static readonly DateTime Day = new DateTime(2030, 3, 4);

        public readonly TaskManager Manager = new TaskManager();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "scheduling-" + Guid.NewGuid().ToString("N"));
        public readonly ITaskQueue Queue;

        public SchedulerHost()
        {
            Directory.CreateDirectory(Dir);
            Queue = Manager.CreateQueue("scheduler");
        }

        public string File(string name)
        {
            return Path.Combine(Dir, name);
        }

        public IScheduler Create(string file, bool isPrimary = true)
        {
            return Scheduler.Create(Queue, isPrimary, 0, Manager.CreateQueue("xml"), File(file));
        }

        /// <summary>
        /// A scheduler on plant.sch as the host declares its equipment before it loads the file:
        /// each resource with the states Idle, Run and Clean, each state with a command of its own.
        /// </summary>
        public IScheduler Configured(params string[] resources)
        {
            IScheduler scheduler = Create("plant.sch");
            foreach (string resource in resources)
            {
                Run(scheduler.AddResource(resource, resource, "Idle"));
                foreach (string state in new[] { "Idle", "Run", "Clean" })
                {
                    Run(scheduler.AddState(resource, state, "", state, 0, new CountingCommand(Queue), null, 0, 0, 0));
                }
            }
            Run(scheduler.Initialise());
            return scheduler;
        }

        public static T Run<T>(T task) where T : ITask
        {
            if (!((BaseTask)(ITask)task).EnqueueAndWait(20000))
            {
                throw new TimeoutException("The scheduler task did not complete.");
            }
            return task;
        }

        /// <summary>File time of a local date, as the scheduling file and the tasks carry it.</summary>
        public static Timestamp At(DateTime local)
        {
            return local.ToFileTime();
        }

        public void Dispose()
        {
            Manager.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>Notes the local time of each run, as a state's entry or continuous command.</summary>
    public sealed class CountingCommand : IScheduleCommand
    {
        readonly ITaskQueue _queue;
        readonly List<DateTime> _runs = new List<DateTime>();

        public CountingCommand(ITaskQueue queue)
        {
            _queue = queue;
        }

        public DateTime[] Runs
        {
            get { lock (_runs) { return _runs.ToArray(); } }
        }

        public ITask Run()
        {
            return new Task(_queue, t =>
            {
                lock (_runs) { _runs.Add(DateTime.Now); }
            });
        }

        /// <summary>Waits up to the timeout for the given number of runs.</summary>
        public DateTime[] WaitForRuns(int count, int timeoutSeconds = 10)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (Runs.Length < count && DateTime.UtcNow < until)
            {
                Thread.Sleep(50);
            }
            return Runs;
        }
    }
}
