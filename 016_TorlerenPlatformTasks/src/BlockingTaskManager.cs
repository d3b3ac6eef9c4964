using Torleren.Platform.Logging;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Tasks.Performance;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// A vital implementation of <see cref="ITaskManager"/> that provides the concrete implementation of queues linking tasks together to the thread scheduling.
    /// </summary>
    /// <remarks>
    /// It's unlikely that you'll need to directly work with this class except for providing thread scheduling features for one processor per machine per process. See <see cref="Default"/>.
    /// 
    /// The inner workings of this class is complex, mainly due to thread synchronisation and dynamic batch processing.
    /// 
    /// Tasks inserted into a <see cref="BlockingTaskQueue"/> are placed into a FIFO queue that is drained by a single <see cref="Task"/> at one time. In this way the <see cref="Task"/>s
    /// are forced onto one thread at one time. These queues are used both for concurrent and sequential tasks.
    /// 
    /// Each <see cref="BlockingTaskQueue"/> can be in one of two states. <em>Idle</em> or <em>Scheduled</em>.
    /// When in <em>Idle</em> it is possible to schedule the <see cref="BlockingTaskQueue"/> through its <see cref="BlockingTaskManager"/>.
    /// When a <see cref="Task"/> is enqueued through its <see cref="ITaskQueue"/> and the <see cref="BlockingTaskQueue"/> is <em>Idle</em> then it will be transitioned to the <em>scheduled</em> state.
    /// 
    /// When <em>scheduled</em> it is placed into a queue awaiting a thread to process it.
    /// 
    /// When a thread becomes available and is ready to run a <see cref="Task"/> it queries the <see cref="BlockingTaskQueue"/> state which removes the next available <see cref="BlockingTaskQueue"/>
    /// from the scheduled queue, removing a number of <see cref="Task"/>s from the queue <see cref="BlockingTaskQueue"/>. 
    /// In the case of a sequential <see cref="BlockingTaskQueue"/> only one <see cref="Task"/> can be removed.
    /// The <see cref="Task"/> are placed into a FIFO batch array ready to be executed in order. This place-holder queue is known as the <em>threadOutputQueue</em>.
    /// 
    /// At this point if there were <see cref="Task"/>s remaining in the <see cref="BlockingTaskQueue"/> it is placed back into the <em>scheduled</em> queue.
    /// 
    /// The thread then begins to execute the <see cref="Task"/>s in the <em>threadOutputQueue</em>. If during this process a new <see cref="Task"/> is enqueued on this
    /// <see cref="BlockingTaskQueue"/> the dequeuing process already in progress will continue which means a single task queue can execute <see cref="Task"/>s on the same or many
    /// different threads at the one time.
    /// 
    /// The real time situation is actually more complex than this as many threads will be processing their own <em>threadOutputQueue</em>s at one time. The scheduled queue is synchronized
    /// accept this.
    /// </remarks>
    /// <seealso cref="BlockingTaskQueue"/>
    /// <seealso cref="Task"/>
    public sealed class BlockingTaskManager : ITaskManager, ITaskManagerCounterInfo
    {
        private const int MAX_THREADS = 50;

        // used to gracefully shutdown the task manager
        private int _disposed;

        [ThreadStatic]
        static BlockingTaskQueue _threadLocalProcessedQueue; // null if not in a task queue thread

        private static volatile BlockingTaskManager _default;
        private static readonly object _defaultSync = new object();

        readonly int _idealThreads;
        readonly int _maxThreads;
        readonly int _batchSizeConcurrentTasks = 1;
        readonly int _batchSizeSequentialTasks = 1;
        readonly IOCompletionPort _iocp;
        readonly object _syncLists = new object();
        readonly Thread[] _taskThreads;
        readonly List<WeakReference> _taskQueues;
        readonly Queue<BlockingTaskQueue> _waitingQueues;

        private readonly BlockingTaskQueue _concurrentTaskQueue;

        private readonly TaskManagerCounters _counters;

        /// <summary>
        /// Create a new BlockingTaskManager configured to the ideal number of threads and the maximum number of threads.
        /// </summary>
        /// <param name="idealThreads">The target number of threads that this task manager should allocate</param>
        /// <param name="maxThreads">The array of threads allocated to the rescheduling each taskqueue until it is empty</param>
        public BlockingTaskManager(int idealThreads, int maxThreads)
        {
            // Batch sizes are fixed at 1, so each pass of a thread takes one task from one queue.
            Debug.Assert(_batchSizeConcurrentTasks == 1 && _batchSizeSequentialTasks == 1, "Batch size not supported");

            _idealThreads = idealThreads;
            _maxThreads = maxThreads;
            _taskQueues = new List<WeakReference>();
            _waitingQueues = new Queue<BlockingTaskQueue>();

            // Not sequential, so TrySetGuarded always succeeds for it and several threads can take
            // its tasks at the same time.
            _concurrentTaskQueue = CreateQueue("ConcurrentTaskQueue", false) as BlockingTaskQueue;

            // The port exists before any thread starts, since each thread blocks in _iocp.Wait at
            // once. _concurrentTaskQueue is built first too, because the threads read it when
            // looking for work.
            _iocp = new IOCompletionPort();
            _iocp.Create(idealThreads);

            Stack<Thread> threadStack = new Stack<Thread>();
            // Threads are pushed from #maxThreads down to #1, so the array from the stack starts
            // at #1. With maxThreads 3: push #3, #2, #1; array #1, #2, #3.
            for (int i = maxThreads; i > 0; --i)
            {
                Thread t = new Thread(TaskThreadProc);
                t.Name = string.Format("I/O Task Thread #{0}", i);
                threadStack.Push(t);
                t.Start();
            }
            _taskThreads = threadStack.ToArray();

            _counters = TaskManagerCounters.CreateInstance(string.Format("ProcID:{0} {1}", Process.GetCurrentProcess().Id, TaskManagerName));
        }

        public BlockingTaskManager()
            : this(GetIdealNumberOfThreads(), GetMaxNumberOfThreads())
        {
        }

        #region IDisposable Members

        ~BlockingTaskManager()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // disposing on 2 or more threads at once is additively safe but redundsnt
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 1)
            {
                return;
            }

            // From the finalizer only the flag is set; the threads, the port and the counters are
            // left as they are.
            if (disposing)
            {
                // One shutdown notification per thread, so every thread's Wait returns false and
                // its loop ends.
                foreach (Thread t in _taskThreads)
                {
                    _iocp.NotifyShutdown();
                }

                // Waits for each thread to finish its current batch. Dispose must therefore not be
                // called from a task thread, which would then wait on itself.
                for (int i = 0; i < _taskThreads.Length; ++i)
                {
                    _taskThreads[i].Join();
                }

                _iocp.Dispose();
                _counters.ReleaseInstance();

                // A disposed instance stops being the Default, so the next read of Default builds
                // a new one.
                lock (_defaultSync)
                {
                    if (_default == this)
                    {
                        _default = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gracefully shutdown the <see cref="BlockingTaskManager"/>, performing a join on all allocated threads.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Returns the installed <see cref="BlockingTaskManager"/>.
        /// </summary>
        /// <remarks>
        /// Only one Task Manager is configurable at a time. To configure a specific Task Manager please use the object model provided via the constructor.
        /// </remarks>
        public static BlockingTaskManager Default
        {
            get
            {
                // Double-checked creation. The volatile field lets the unlocked read see a fully
                // built instance, and the lock ensures only one is built.
                if (_default == null)
                {
                    lock (_defaultSync)
                    {
                        if (_default == null)
                        {
                            _default = new BlockingTaskManager();
                        }
                    }
                }

                return _default;
            }
        }

        /// <summary>
        /// Returns the a concurrent task queue where task in this queue are executed concurrently to each other.
        /// </summary>
        public ITaskQueue ConcurrentTaskQueue
        {
            get { return _concurrentTaskQueue; }
        }

        /// <summary>
        /// Returns the number of processors available to this process.
        /// </summary>
        public static int ProcessorCountForThisProcess
        {
            get
            {
                // Counts the bits set in the affinity mask; a mask of 0b1011 gives 3. A runtime that
                // reports no mask (0, as Mono does) leaves every processor to the process.
                int count = IteratedBitcount((ulong)(long)Process.GetCurrentProcess().ProcessorAffinity);
                return count > 0 ? count : Environment.ProcessorCount;
            }
        }

        /// <summary>
        /// Represents the number of threads that should be allocated to take as much advantage as possible of the available CPUs.
        /// </summary>
        internal int IdealThreads
        {
            get { return _idealThreads; }
        }

        /// <summary>
        /// The total number of threads configured to pick up work.
        /// </summary>
        internal int MaxThreads
        {
            get
            {
                return _maxThreads;
            }
        }

        /// <summary>
        /// The number of threads currently in use.
        /// </summary>
        internal int ActiveThreads
        {
            get
            {
                return _activeThreads;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} [threads={1}]", TaskManagerName, _maxThreads);
        }

        /// <summary>
        /// Create a new task queue from where tasks can be executed sequentially to each other. 
        /// </summary>
        /// <returns>A new task queue</returns>
        public ITaskQueue CreateQueue(string name)
        {
            return CreateQueue(name, true);
        }

        public string TaskManagerName
        {
            get
            {
                return "BlockingTaskManager";
            }
        }

        public string[] TaskQueueNames
        {
            get
            {
                List<string> names = new List<string>();
                lock (_taskQueues)
                {
                    // Queues already collected are skipped, so the names are a snapshot of live
                    // queues.
                    foreach (WeakReference wr in _taskQueues)
                    {
                        ITaskQueue q = wr.Target as ITaskQueue;
                        if (q != null)
                        {
                            names.Add(q.Name);
                        }
                    }
                }
                return names.ToArray();
            }
        }

        public string[] TaskThreadNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (Thread t in _taskThreads)
                {
                    names.Add(t.Name);
                }
                return names.ToArray();
            }
        }

        #region Private Methods

        private static int IteratedBitcount(ulong number)
        {
            // Linear time bit count function
            ulong remainingBits = number;
            int count = 0;
            // Stops after the highest set bit, so at most 64 passes.
            while (remainingBits != 0)
            {
                if ((remainingBits & 1) == 1)
                    count++;

                remainingBits >>= 1;
            }

            return count;
        }

        private static int GetIdealNumberOfThreads()
        {
            // One thread more than the usable processors; 4 processors give 5.
            return ProcessorCountForThisProcess + 1;
        }

        private static int GetMaxNumberOfThreads()
        {
            return MAX_THREADS;
        }

        private bool GetNextScheduledQueue(ref List<ITask> taskList, out BlockingTaskQueue nextQueue)
        {
            bool found = false;
            nextQueue = null;
            // Lock order is _syncLists first, then a queue's own lock (Dequeue,
            // CheckForReschedule, IsEmpty).
            lock (_syncLists)
            {
                int queueCount = _waitingQueues.Count;
                // Only the entries present on entry are examined. Queues put back at the tail are
                // not seen twice in one call, and a line holding only guarded queues cannot spin
                // under the lock.
                while (queueCount-- > 0 && found == false)
                {
                    bool tasksRemaining = true;
                    nextQueue = _waitingQueues.Dequeue();
                    // A sequential queue whose guard is held is running a task on another thread,
                    // so it is skipped and its tasks never overlap. It still goes through the
                    // reschedule check below and returns to the back of the line if it has work.
                    // The concurrent queue always passes.
                    if (nextQueue.TrySetGuarded())
                    {
                        int batchSize = nextQueue.Sequential ? _batchSizeSequentialTasks : _batchSizeConcurrentTasks;
                        // Dequeue returns true when the queue is left empty, so tasksRemaining is
                        // false exactly when tasks still wait after this batch.
                        tasksRemaining = nextQueue.Dequeue(ref taskList, batchSize);
                        found = true;
                    }

                    // once the tasks are gone we reschedule any task queue which has enqueued tasks to its back of queue.
                    if (nextQueue.CheckForReschedule() || (found && tasksRemaining == false))
                    {
                        // A queue leaves _waitingQueues only when CheckForReschedule finds it
                        // empty and marks it idle. The next Enqueue then sees _idle and adds it
                        // back, so a non-idle queue is listed once. The entry removed above is the
                        // one put back here.
                        AddToWaitingQueue(nextQueue);

                        // This algorithm wakes up other threads that are not currently executing a task queue for the purple of executing this queue.
                        // If the method is being called from task1 of queue x and after this there is another queue y waiting to be scheduled then we'll wake up a thread.
                        // If the method is being called on a queue x and this, all, other queues are in some state of being scheduled then we won't schedule anything.
                        // Later on when queue x completes we will have a thread wake up and call GetNextScheduledQueue. The try/else code above will competely skip queue x as Guarded == 1
                        //  this will in turn reschedule sequential queues that have remaining work. In this case we should wake up more than one other thread.

                        // BOTH THE CONCURRENT QUEUE AND WAITING QUEUES MUST TO BE LOCKED AS TWO POSSIBLY NON ATOMIC REQUESTS
                        bool concurrentTasksRemaining = !_concurrentTaskQueue.IsEmpty();
                        // retain two thread for one data packet, keep one spare
                        int threadThreshold = _iocp.DataPackets == 0 ? _maxThreads : _idealThreads;

                        if (ShouldWakeupThread(_waitingQueues.Count, concurrentTasksRemaining, threadThreshold))
                        {
                            _iocp.Notify();
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Add a task queue to the queue of task queues awaiting their turn to process tasks. This should only be called when there have been tasks in the queue. 
        /// </summary>
        /// <param name="taskQueue"></param>
        private void AddToWaitingQueue(BlockingTaskQueue taskQueue)
        {
            _waitingQueues.Enqueue(taskQueue);
        }

        /// <summary>
        /// Called asynchronously from the <see cref="BlockingTaskQueue"/> from its <see cref="BlockingTaskQueue.Enqueue"/> when tasks have been enqueued.
        /// </summary>
        /// <param name="taskQueue">The queue in which task have been enqueued for execution</param>
        private void ScheduleQueue(BlockingTaskQueue taskQueue)
        {
            int numberOfQueues;

            bool foundConcurrentTasksToExecute = false;
            bool foundTemporaryTasksToExecute = false;

            lock (_syncLists)
            {
                // Is there anything in the concurrent queue
                foundConcurrentTasksToExecute = !_concurrentTaskQueue.IsEmpty();

                // Drain thread local temporary queue
                BlockingTaskQueue tlsQueue = _threadLocalProcessedQueue;
                // Set only on task threads while a batch runs; on any other thread it is null.
                if (tlsQueue != null)
                {
                    foundTemporaryTasksToExecute = !tlsQueue.IsEmpty();
                }

                // Adding and counting under one lock makes the count include this queue, and no
                // thread taking work can change it in between.
                AddToWaitingQueue(taskQueue);

                numberOfQueues = _waitingQueues.Count;
                if (!foundTemporaryTasksToExecute)
                {
                    // account for this new queue
                    ++numberOfQueues;
                }
            }

            // Scheduling from Enqueue always measures against _maxThreads, while rescheduling in
            // GetNextScheduledQueue may use the lower _idealThreads.
            if (ShouldWakeupThread(numberOfQueues, foundConcurrentTasksToExecute, _maxThreads))
            {
                _iocp.Notify();
            }
        }

        /// <summary>
        /// A thread is woken only while active threads are below the threshold. Unless the
        /// concurrent queue has work, active threads must also be below the number of waiting
        /// queues. With threshold 50, 3 active threads, 2 waiting queues and an empty concurrent
        /// queue, none is woken; with 1 active thread, one is.
        /// </summary>
        private bool ShouldWakeupThread(int pendingQueues, bool foundConcurrentTasksToExecute, int threadpoolThreshold)
        {
            // Adding zero through Interlocked gives a fenced read of a counter that task threads
            // change with Interlocked.
            int atomicReadCurrentValidThreads = Interlocked.Add(ref _activeThreads, 0);
            bool shouldWakeUpThread = atomicReadCurrentValidThreads < threadpoolThreshold;
            if (shouldWakeUpThread && foundConcurrentTasksToExecute == false)
            {
                shouldWakeUpThread = atomicReadCurrentValidThreads < pendingQueues;
            }
            return shouldWakeUpThread;
        }

        private int _activeThreads;

        /// <summary>
        /// Each task queue thread runs this method
        /// </summary>
        private void TaskThreadProc()
        {
            TaskThreadCounters threadCounters = TaskThreadCounters.CreateInstance(string.Format("ProcID:{0} {1}", Process.GetCurrentProcess().Id, Thread.CurrentThread.Name));

            BlockingTaskQueue processingTaskQueue;
            // Reused for every batch and cleared after it; its capacity is the batch size, 1.
            List<ITask> taskList = new List<ITask>(Math.Max(_batchSizeConcurrentTasks, _batchSizeSequentialTasks));

            // Read once when the thread starts, so later changes to the log level do not reach
            // running threads.
            bool logTaskExecution = Torleren.Platform.Logging.Logger.ShouldLog(30, TraceEventType.Verbose, "TaskFramework");
            while (_iocp.Wait())
            {
                // The thread counts itself active before it looks for work, so wake decisions made
                // meanwhile already include it. It leaves the count only after finding nothing
                // left.
                Interlocked.Increment(ref _activeThreads);
                while (GetNextScheduledQueue(ref taskList, out processingTaskQueue))
                {
                    // log the queue the tls is working on so the exceution will be attributed to the parent queue and not the bastard task queue.
                    _threadLocalProcessedQueue = processingTaskQueue; 

                    TaskDebug.ExecutingTaskQueue = processingTaskQueue;
                    for (int i = 0; i != taskList.Count; ++i)
                    {
                        taskList[i].Execute();
                        if (logTaskExecution)
                        {
                            Torleren.Platform.Logging.Logger.Write("Task executed", taskList[i].ToString(), 30, TraceEventType.Verbose, "TaskFramework");
                        }
                        threadCounters.IncrementTasksExecuted(1);
                    }
                    TaskDebug.ExecutingTaskQueue = null;

                    _threadLocalProcessedQueue = null;
                    // The guard is released only after the whole batch has run, so the next task
                    // of a sequential queue cannot start on another thread before this one has
                    // finished. The queue may already be back in _waitingQueues, and until now
                    // other threads skip it.
                    processingTaskQueue.ResetGuarded();
                    taskList.Clear();
                }
                Interlocked.Decrement(ref _activeThreads);
                threadCounters.IncrementTransitionsToIdle();
            }

            threadCounters.ReleaseInstance();
        }

        private ITaskQueue CreateQueue(string name, bool sequential)
        {
            ITaskQueue q = new BlockingTaskQueue(this, name, sequential);
            lock (_taskQueues)
            {
                // Entries for collected queues are pruned each time a queue is created. Only weak
                // references are held, so the list never keeps a queue alive.
                _taskQueues.RemoveAll(IsWeakReferenceClaimed);
                _taskQueues.Add(new WeakReference(q));
            }
            return q;
        }

        private static bool IsWeakReferenceClaimed(WeakReference weakReference)
        {
            return weakReference.Target == null;
        }
        #endregion

        #region Inner Types

        private sealed class BlockingTaskQueue : BaseTaskQueue
        {
            private readonly BlockingTaskManager _taskManager;
            private readonly bool _sequential;
            private readonly Queue<ITask> _queue;
            private readonly TaskQueueCounters _counters;

            private int _guarded;
            private bool _idle;

            public BlockingTaskQueue(BlockingTaskManager taskManager, string name, bool sequential)
                : base(name, "BTQ")
            {
                _taskManager = taskManager;
                _idle = true;
                _sequential = sequential;
                _queue = new Queue<ITask>();

                _counters = TaskQueueCounters.CreateInstance(string.Format("ProcID:{0} {1}", Process.GetCurrentProcess().Id, this.ToString()));
            }

            public bool Sequential
            {
                get { return _sequential; }
            }

            /// <summary>
            /// Dequeue task from this task queue
            /// </summary>
            /// <param name="taskList">List of tasks to process (FIFO)</param>
            /// <param name="numTasks">Number of items to dequeue. Negative or zero dequeues nothing.</param>
            /// <returns><c>true</c> if no items remaining in the queue; <c>false</c> if there are items remaining in this queue</returns>
            public bool Dequeue(ref List<ITask> taskList, int numTasks)
            {
                bool queueIsEmpty;
                lock (_queue)
                {
                    numTasks = Math.Min(_queue.Count, numTasks);
                    for (int i = 0; i < numTasks; ++i)
                    {
                        taskList.Add(_queue.Dequeue());
                    }
                    queueIsEmpty = (_queue.Count == 0);
                }
                return queueIsEmpty;
            }

            public bool TrySetGuarded()
            {
                return (_sequential == false || ((Interlocked.CompareExchange(ref _guarded, 1, 0) == 1) == false));
            }

            public void ResetGuarded()
            {
                if (_sequential)
                {
                    Interlocked.Exchange(ref _guarded, 0);
                }
            }

            /// <summary>
            /// Returns true if this task queue should be rescheduled.
            /// </summary>
            /// <returns></returns>
            public bool CheckForReschedule()
            {
                lock (_queue)
                {
                    // Called under _syncLists. Marking the queue idle here is what lets the next
                    // Enqueue schedule it again.
                    if (_queue.Count == 0)
                    {
                        _idle = true;
                    }
                    return _idle == false;
                }
            }

            /// <summary>
            /// If this queue is empty returns <c>true</c>
            /// </summary>
            /// <returns></returns>
            public bool IsEmpty()
            {
                lock (_queue)
                {
                    return _queue.Count == 0;
                }
            }

            public override void Enqueue(ITask task)
            {
                // The task is tied to this queue before any task thread can see it.
                task.TaskQueue = this;
                bool needToSchedule = false;
                lock (_queue)
                {
                    _queue.Enqueue(task);
                    // Only the Enqueue that finds the queue idle schedules it. Later Enqueues
                    // while it waits or runs only add to _queue, which keeps the queue listed at
                    // most once.
                    if (_idle)
                    {
                        needToSchedule = true;
                        _idle = false;
                    }
                }

                // ScheduleQueue is called only after the _queue lock is released.
                // GetNextScheduledQueue holds _syncLists and then takes each queue's lock, so
                // calling it while holding _queue would take the two locks in the opposite order
                // and could deadlock.
                if (needToSchedule)
                {
                    _taskManager.ScheduleQueue(this);
                }
                _counters.IncrementTasksEnqueued();
            }
        }
        #endregion
    }
}
