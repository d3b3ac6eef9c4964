using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Torleren.Common;
using Torleren.Common.ConfigurationFileManagement;

namespace Torleren.Vellelia.Common.ManagedThreadPoolSystem
{
    /// <summary>
    /// Bounded pool over the CLR ThreadPool. Each task moves Pending -&gt; PendingActive -&gt;
    /// Active -&gt; Complete or Aborted. Every transition and counter update happens under
    /// syncRoot, so that AvailableThreads stays consistent.
    /// </summary>
    public static class ManagedThreadPool
    {
        /// <summary>
        /// A single queued unit of work. Complete is signalled once the callback has finished,
        /// whether it succeeded or threw.
        /// </summary>
        private class Task
        {
            private static long sequenceNumberCount;
            private readonly string name;
            private readonly TaskCallback callback;
            private readonly object[] callbackArgs;
            private readonly ManualResetEvent complete;
            private readonly long sequenceNumber;

            public Task(string name, TaskCallback callback, object[] callbackArgs)
            {
                this.name = name;
                this.callback = callback;
                this.callbackArgs = callbackArgs;
                complete = new ManualResetEvent(false);
                // Process-wide and unique per task, with no lock needed.
                sequenceNumber = Interlocked.Increment(ref sequenceNumberCount);
            }

            public string Name { get { return name; } }
            public TaskCallback Callback { get { return callback; } }
            public object[] CallbackArgs { get { return callbackArgs; } }
            public ManualResetEvent Complete { get { return complete; } }
        }

        /// <summary>
        /// Tracks start times for one state and the longest time any task spent in it. The longest
        /// value is also published to the counter in milliseconds.
        /// </summary>
        private class StateManager
        {
            private readonly PerformanceCounter perfCounter;
            private string longestName;
            private TimeSpan longestDuration = TimeSpan.Zero;
            private Hashtable startTimes = Hashtable.Synchronized(new Hashtable());

            public StateManager(PerformanceCounter perfCounter)
            {
                this.perfCounter = perfCounter;
            }

            public string LongestName { get { return longestName; } }
            public TimeSpan LongestDuration { get { return longestDuration; } }

            public void Reset()
            {
                perfCounter.RawValue = 0;
                longestDuration = TimeSpan.Zero;
                startTimes = Hashtable.Synchronized(new Hashtable());
                longestName = null;
            }

            public void Add(Task task)
            {
                // Tasks are keyed by reference. Adding the same Task twice throws.
                startTimes.Add(task, DateTime.UtcNow);
            }

            public TimeSpan Remove(Task task)
            {
                // A task that is not tracked, for example after a Reset, reports a zero duration.
                object value = startTimes[task];
                if (value == null)
                    return TimeSpan.Zero;
                DateTime startTime = (DateTime)value;
                startTimes.Remove(task);

                TimeSpan duration = DateTime.UtcNow - startTime;
                if (duration > longestDuration)
                {
                    longestName = task.Name;
                    longestDuration = duration;
                    // Milliseconds cast to int. A duration over about 24.8 days overflows the
                    // counter value.
                    perfCounter.RawValue = (int)duration.TotalMilliseconds;
                }

                return duration;
            }
        }

        private static readonly bool perfCounterCategoryInstalled = ManagedThreadPoolPerfCounterInstaller.InstallCategory();

        /// <summary>
        /// Fixed for the process lifetime, as per-processor setting × processor count. Example: 4
        /// per processor on 8 cores gives 32.
        /// </summary>
        private static readonly int maxThreads;
        private static ManagedThreadPoolStatus status = ManagedThreadPoolStatus.Running;
        private static readonly object syncRoot = new object();

        private static readonly ManualResetEvent pendingEmpty = new ManualResetEvent(true);
        private static readonly Queue pendingQueue = new Queue();
        private static readonly PerformanceCounter pendingCountPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.PendingCount, false);
        private static readonly PerformanceCounter pendingRatePerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.PendingRate, false);
        private static readonly PerformanceCounter longestPendingDurationPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.LongestPendingDuration, false);
        private static readonly StateManager pendingTasksManager = new StateManager(longestPendingDurationPerfCounter);

        private static readonly ManualResetEvent pendingActiveEmpty = new ManualResetEvent(true);
        private static volatile int pendingActiveCount = 0;
        private static readonly PerformanceCounter pendingActiveCountPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.PendingActiveCount, false);
        private static readonly PerformanceCounter pendingActiveRatePerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.PendingActiveRate, false);
        private static readonly PerformanceCounter longestPendingActiveDurationPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.LongestPendingActiveDuration, false);
        private static readonly StateManager pendingActiveTasksManager = new StateManager(longestPendingActiveDurationPerfCounter);

        private static readonly ManualResetEvent activeEmpty = new ManualResetEvent(true);
        private static volatile int activeCount = 0;
        private static readonly PerformanceCounter activeCountPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.ActiveCount, false);
        private static readonly PerformanceCounter activeRatePerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.ActiveRate, false);
        private static readonly PerformanceCounter longestActiveDurationPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.LongestActiveDuration, false);
        private static readonly StateManager activeTasksManager = new StateManager(longestActiveDurationPerfCounter);

        private static long completeCount = 0;
        private static readonly PerformanceCounter completeCountPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.CompleteCount, false);

        private static long abortedCount = 0;
        private static readonly PerformanceCounter abortedCountPerfCounter = new PerformanceCounter(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.AbortedCount, false);

        /// <summary>
        /// Counters are system-wide and can keep values from an earlier run, so they are zeroed at
        /// start-up. The pending count and rate counters are not reset here.
        /// </summary>
        static ManagedThreadPool()
        {
            // Reset all static variables.
            pendingEmpty.Set();
            pendingActiveCountPerfCounter.RawValue = 0;
            pendingActiveRatePerfCounter.RawValue = 0;
            pendingActiveEmpty.Set();
            activeCountPerfCounter.RawValue = 0;
            activeRatePerfCounter.RawValue = 0;
            activeEmpty.Set();
            completeCountPerfCounter.RawValue = 0;
            abortedCountPerfCounter.RawValue = 0;
            longestPendingActiveDurationPerfCounter.RawValue = 0;
            longestPendingDurationPerfCounter.RawValue = 0;
            longestActiveDurationPerfCounter.RawValue = 0;
            maxThreads = PlatformConfiguration.ApplicationConfig.AppSettings.ManagedThreadPoolMaxThreadsPerProcessor * Environment.ProcessorCount;
        }

        public static int MaxThreads { get { return maxThreads; } }
        /// <summary>
        /// Tasks handed to the CLR pool but not yet started count against the limit. This keeps it
        /// from being exceeded while the CLR pool is backlogged.
        /// </summary>
        public static int AvailableThreads { get { return maxThreads - pendingActiveCount - activeCount; } }
        public static ManagedThreadPoolStatus Status { get { return status; } }

        public static int PendingCount { get { lock (syncRoot) { return pendingQueue.Count; } } }
        /// <summary>
        /// Gets a <see cref="ManualResetEvent"/> that represents whether or not the Managed Thread Pool's Pending queue is empty.
        /// </summary>
        /// <remarks>
        /// This property is for <b>monitoring/diagnostic</b> purposes only: in a multi-threaded environment, the state of the Pending queue may change at any time.
        /// </remarks>
        public static ManualResetEvent PendingEmpty { get { return pendingEmpty; } }
        public static int PendingActiveCount { get { return pendingActiveCount; } }
        public static WaitHandle PendingActiveEmpty { get { return pendingActiveEmpty; } }
        public static int ActiveCount { get { return activeCount; } }
        public static ManualResetEvent ActiveEmpty { get { return activeEmpty; } }
        public static long CompleteCount { get { lock (syncRoot) { return completeCount; } } }
        public static long AbortedCount { get { lock (syncRoot) { return abortedCount; } } }
        public static TimeSpan LongestActiveDuration { get { return activeTasksManager.LongestDuration; } }
        public static string LongestActiveName { get { return activeTasksManager.LongestName; } }

        /// <summary>
        /// Executes the pending queue of work on the <see cref="ManagedThreadPool"/>
        /// if it was previously <see cref="Stop"/>ped.
        /// </summary>
        /// <remarks>
        /// This method has no effect if the <see cref="ManagedThreadPool"/>'s status
        /// is <see cref="ManagedThreadPoolStatus.Running"/>.
        /// </remarks>
        public static void Start()
        {
            // Resumes the pool and dispatches only as many pending tasks as there are free slots.
            // The remaining tasks start as running ones complete.
            lock (syncRoot)
            {
                status = ManagedThreadPoolStatus.Running;
                // PendingCount takes syncRoot again. That is allowed because Monitor locks are
                // re-entrant on the same thread.
                while (AvailableThreads > 0 && PendingCount != 0)
                    changeStateToPendingActive(getNextPending());
            }
        }

        /// <summary>
        /// Stops the pending queue of work from being executed by the <see cref="ManagedThreadPool"/>.
        /// </summary>
        public static void Stop()
        {
            Stop(true);
        }

        /// <summary>
        /// Stops the pending queue of work from being executed by the <see cref="ManagedThreadPool"/>.
        /// </summary>
        /// <param name="wait">Boolean value indicating whether or not to wait for execution of the
        /// Pending Active Queue of work to complete.</param>
        public static void Stop(bool wait)
        {
            lock (syncRoot)
            {
                // Blocks new dispatches only. Tasks already handed to the pool still run to
                // completion.
                status = ManagedThreadPoolStatus.Stopped;
            }

            if (wait)
            {
                // Each wait is capped at 10 minutes, so Stop(true) can return while work is still
                // running.
                PendingActiveEmpty.WaitOne(TimeSpan.FromMinutes(10), true);
                ActiveEmpty.WaitOne(TimeSpan.FromMinutes(10), true);
            }
        }

        /// <exception cref="ArgumentException">The <paramref name="taskName"/> parameter is null or empty.</exception>
        /// <exception cref="ArgumentNullException">The <paramref name="taskCallback"/> parameter is null.</exception>
        public static WaitHandle QueueTask(string taskName, TaskCallback taskCallback, params object[] args)
        {
            ArgumentCheck.IsNotNullOrEmpty(taskName, "taskName");
            ArgumentCheck.IsNotNull(taskCallback, "taskCallback");

            // Set up the task.
            Task task = new Task(taskName, taskCallback, args);

            // Add to Pending queue.
            lock (syncRoot)
            {
                // The event is reset before the enqueue while the lock is held, so a waiter never
                // sees "empty" with a task in the queue.
                pendingEmpty.Reset();
                pendingCountPerfCounter.Increment();
                pendingRatePerfCounter.Increment();
                pendingTasksManager.Add(task);
                pendingQueue.Enqueue(task);

                // Dispatches at most one task per call. Any further backlog drains through the
                // completion handlers.
                if (AvailableThreads > 0 && PendingCount != 0 && Status == ManagedThreadPoolStatus.Running)
                    changeStateToPendingActive(getNextPending());
            }

            // The caller can wait on this handle. It is set even when the callback throws.
            return task.Complete;
        }

        public static void Reset()
        {
            // Discards queued tasks without signalling their Complete handles, so anyone waiting
            // on them keeps waiting. Tasks already running still call the decrement methods later,
            // which can drive the counts below zero.
            lock (syncRoot)
            {
                // Pending.
                pendingQueue.Clear();
                pendingCountPerfCounter.RawValue = 0;
                pendingRatePerfCounter.RawValue = 0;
                pendingTasksManager.Reset();

                // Pending Active.
                pendingActiveCountPerfCounter.RawValue = 0;
                pendingActiveRatePerfCounter.RawValue = 0;
                pendingActiveCount = 0;
                pendingActiveEmpty.Set();
                pendingActiveTasksManager.Reset();

                // Active.
                activeCountPerfCounter.RawValue = 0;
                activeRatePerfCounter.RawValue = 0;
                activeCount = 0;
                activeEmpty.Set();
                activeTasksManager.Reset();

                // Complete.
                completeCountPerfCounter.RawValue = 0;
                completeCount = 0;

                // Aborted.
                abortedCountPerfCounter.RawValue = 0;
                abortedCount = 0;
            }
        }

        //
        // IMPORTANT:
        // Do not do anything computationally intensive, file IO, etc. while holding a lock otherwise this will
        // sap the performance of this whole thing.
        //

        private static Task getNextPending()
        {
            // Returns null on an empty queue. changeStateToPendingActive ignores null.
            lock (syncRoot)
            {
                // Abort if there are no pending tasks.
                if (pendingQueue.Count == 0)
                    return null;

                // Otherwise remove the first task from the Pending queue.
                Task task = (Task)pendingQueue.Dequeue();
                pendingTasksManager.Remove(task);
                pendingCountPerfCounter.Decrement();

                // Set the Pending Empty event if necessary.
                if (pendingQueue.Count == 0)
                    pendingEmpty.Set();
                return task;
            }
        }

        private static void processThreadRequest(object state)
        {
            Task task = (Task)state;
            // Runs on a CLR pool thread. The move to Active takes the lock before the callback
            // runs, so the callback runs outside the lock.
            changeStateToActive(task);
            try
            {
                // Execute the task.
                task.Callback.Invoke(task.CallbackArgs);
                changeStateToComplete(task);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and counted as aborted rather than left to bring down the
                // process from a pool thread.
                changeStateToAborted(task, ex);
            }

            // Always set the complete event.
            task.Complete.Set();
        }

        private static void changeStateToPendingActive(Task task)
        {
            if (task != null)
            {
                lock (syncRoot)
                {
                    // Move to Pending Active state.
                    incrementPendingActiveCount();
                    pendingActiveTasksManager.Add(task);

                    // Queue a thread request.
                    ThreadPool.QueueUserWorkItem(processThreadRequest, task);
                }
            }
        }

        private static void changeStateToActive(Task task)
        {
            lock (syncRoot)
            {
                // Move from Pending Active to Active.
                pendingActiveTasksManager.Remove(task);
                incrementActiveCount();
                decrementPendingActiveCount();
                activeTasksManager.Add(task);
            }
        }

        private static void changeStateToComplete(Task task)
        {
            lock (syncRoot)
            {
                // Move from Active to Complete.
                activeTasksManager.Remove(task);
                incrementCompleteCount();
                decrementActiveCount();

                // Try to process more pending work.
                if (Status == ManagedThreadPoolStatus.Running)
                    changeStateToPendingActive(getNextPending());
            }
        }

        private static void changeStateToAborted(Task task, Exception executionException)
        {
            // Logged before taking the lock, which keeps diagnostic I/O out of the critical
            // section.
            Diagnostics.Write(new ExceptionDiagnosticMessage(executionException, "An exception was thrown by a Managed Thread Pool task called '{0}'.", task.Name));

            lock (syncRoot)
            {
                // Move from Active to Aborted.
                activeTasksManager.Remove(task);
                incrementAbortedCount();
                decrementActiveCount();

                // Try to process more pending work.
                if (Status == ManagedThreadPoolStatus.Running)
                    changeStateToPendingActive(getNextPending());
            }
        }

        private static void incrementPendingActiveCount()
        {
            // Do not use an interlocked operation since this private method is called in a critical section.
            pendingActiveCountPerfCounter.Increment();
            pendingActiveRatePerfCounter.Increment();
            pendingActiveCount++;
            pendingActiveEmpty.Reset();
        }

        private static void incrementActiveCount()
        {
            // Do not use an interlocked operation since this private method is called in a critical section.
            activeCountPerfCounter.Increment();
            activeRatePerfCounter.Increment();
            activeCount++;
            activeEmpty.Reset();
        }

        private static void incrementCompleteCount()
        {
            // Do not use an interlocked operation since this private method is called in a critical section.
            completeCountPerfCounter.Increment();
            completeCount++;
        }

        private static void incrementAbortedCount()
        {
            // Do not use an interlocked operation since this private method is called in a critical section.
            abortedCountPerfCounter.Increment();
            abortedCount++;
        }

        private static void decrementPendingActiveCount()
        {
            // Do not use an interlocked operation since this private method is called in a critical section.
            pendingActiveCountPerfCounter.Decrement();
            pendingActiveCount--;
            // Reset then Set keeps the event unsignalled while the count is positive. It ends
            // signalled only when the count reaches exactly 0.
            pendingActiveEmpty.Reset();
            if (pendingActiveCount == 0)
                pendingActiveEmpty.Set();
        }

        private static void decrementActiveCount()
        {
            // Do not use an interlocked operation since this private method is called in a critical section.
            activeCountPerfCounter.Decrement();
            activeCount--;
            activeEmpty.Reset();
            if (activeCount == 0)
                activeEmpty.Set();
        }
    }
}
