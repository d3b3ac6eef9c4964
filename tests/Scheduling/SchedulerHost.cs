using System;
using System.IO;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

namespace Scheduling.Tests
{
    /// <summary>
    /// Does what the host does: a task manager with a scheduler queue and an XML queue, a scheduler
    /// made by Scheduler.Create on a file of its own.
    /// </summary>
    public sealed class SchedulerHost : IDisposable
    {
        public const string Ns = "urn:Torleren.Platform.Scheduling.V1";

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

        public static T Run<T>(T task) where T : BaseTask
        {
            if (!task.EnqueueAndWait(20000))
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

    /// <summary>Counts its runs, as a state's entry or continuous command.</summary>
    public sealed class CountingCommand : IScheduleCommand
    {
        readonly ITaskQueue _queue;
        public int Runs;
        public DateTime LastRun;

        public CountingCommand(ITaskQueue queue)
        {
            _queue = queue;
        }

        public ITask Run()
        {
            return new Task(_queue, t =>
            {
                LastRun = DateTime.UtcNow;
                System.Threading.Interlocked.Increment(ref Runs);
            });
        }
    }
}
