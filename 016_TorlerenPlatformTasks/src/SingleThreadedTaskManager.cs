/*
 * Runs tasks from any number of named queues on one worker thread, which the constructor starts.
 * Enqueue stores a task under the manager's shared lock. When a queue goes from empty to one task,
 * Enqueue adds that queue to the pending list and wakes the worker. The worker loop takes up to
 * BatchSize tasks from the pending queues in turn, then runs them outside the lock. Shutdown sets
 * a flag and wakes the worker, which exits at its next scheduling pass.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Torleren.Platform.Tasks.Performance;

namespace Torleren.Platform.Tasks
{
    public class SingleThreadedTaskManager : ITaskManager
    {
        private const int _defaultBatchSize = 100;
        /// <summary>
        /// Holds tasks but never runs them; it relies on the owning manager's lock and pending list
        /// for hand-off to the worker.
        /// </summary>
        private class SingleThreadedTaskQueue : ITaskQueue
        {
            private SingleThreadedTaskManager _taskManager;
            private string _name;
            private Queue<ITask> _queue;
            private TaskQueueCounters _counters;

            public SingleThreadedTaskQueue(SingleThreadedTaskManager taskManager, string name)
            {
                _taskManager = taskManager;
                _name = name;

                _queue = new Queue<ITask>();
                _counters = BaseCounters<TaskQueueCounters>.CreateInstance(name);
            }

            public int Count { get { return _queue.Count; } }
            public ITask Dequeue() { return _queue.Dequeue(); }

            public string Name { get { return _name; } }
            
            #region ITaskQueue Members

            public void Enqueue(ITask task)
            {
                // The task gets its back-reference to this queue before the worker can see it.
                task.TaskQueue = this;
                lock (_taskManager._syncLock)
                {
                    _queue.Enqueue(task);

                    // A queue is in the pending list exactly while it holds tasks: it is added
                    // here on the 0-to-1 transition and removed by ScheduleTasks once drained.
                    // Adding it on every enqueue would list it more than once.
                    if (_queue.Count == 1)
                        _taskManager.SetTaskQueueAsPending(this);
                }

                _counters.IncrementTasksEnqueued();
            }

            #endregion

        }

        private Thread _thread;

        List<SingleThreadedTaskQueue> _pendingTaskQueues;

        Queue<ITask> _scheduledTaskQueue;

        int _batchSize;

        /// <summary>
        /// Guards every queue's contents and the pending list, and is the monitor the worker waits
        /// on.
        /// </summary>
        object _syncLock;

        bool _shutdown;

        TaskThreadCounters _counters;

        public SingleThreadedTaskManager(string name)
        {
            _thread = new Thread(ThreadProc);

            _pendingTaskQueues = new List<SingleThreadedTaskQueue>();
            _scheduledTaskQueue = new Queue<ITask>();
            _batchSize = _defaultBatchSize;

            _syncLock = new Object();

            _counters = BaseCounters<TaskThreadCounters>.CreateInstance("thread #1");

            _thread.Name = name;
            _thread.Start();
        }

        public int ManagedThreadId { get { return _thread.ManagedThreadId; } }

        public int BatchSize
        {
            get
            {
                return _batchSize;
            }
            set
            {
                _batchSize = value;
            }
        }

        public override string ToString()
        {
            return String.Format("SingleThreadedTaskManager [b={0}]",
                _batchSize);
        }

        #region ITaskManager Members

        public ITaskQueue CreateQueue(string name)
        {
            return new SingleThreadedTaskQueue(this, name);
        }

        public void Shutdown()
        {
            lock (_syncLock)
            {
                _shutdown = true;
                Monitor.Pulse(_syncLock);
            }
        }

        #endregion

        /// <summary>
        /// The caller must hold _syncLock; the Pulse wakes the worker if it is waiting in
        /// ScheduleTasks.
        /// </summary>
        void SetTaskQueueAsPending(SingleThreadedTaskQueue taskQueue)
        {
            _pendingTaskQueues.Add(taskQueue);
            Monitor.Pulse(_syncLock);
        }

        void ThreadProc()
        {
            while (ScheduleTasks())
            {
                ExecuteTasks();
            }
        }

        bool ScheduleTasks()
        {
            lock(_syncLock)
            {
                // A loop rather than a single Wait, so both conditions are rechecked after every
                // wake-up.
                while (!_shutdown && _pendingTaskQueues.Count == 0)
                {
                    _counters.IncrementTransitionsToIdle();

                    Monitor.Wait(_syncLock);
                }

                if (_shutdown)
                {
                    return false;
                }

                // round-robin scheduling ensures that each task queue that requires
                // execution receives a proportional number of execution slots.
                int i = 0;
                // Example with batch 100, queue A holding two tasks and B holding one: take A1,
                // and i becomes 1; take B1, B empties and is removed, and i %= 1 gives 0; take A2,
                // A empties, and the list is empty, so the loop ends. The order is A1, B1, A2.
                // After a removal, i already points at the next queue, so it is only wrapped, not
                // advanced.
                while (_scheduledTaskQueue.Count < _batchSize && _pendingTaskQueues.Count > 0)
                {
                    _scheduledTaskQueue.Enqueue(_pendingTaskQueues[i].Dequeue());
                    if (_pendingTaskQueues[i].Count == 0)
                    {
                        _pendingTaskQueues.RemoveAt(i);
                        if (_pendingTaskQueues.Count > 0)
                        {
                            i %= _pendingTaskQueues.Count;
                        }
                    }
                    else
                    {
                        i = (i + 1) % _pendingTaskQueues.Count;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs without the lock on the worker thread, which is the only thread that touches
        /// _scheduledTaskQueue, so enqueues can proceed during execution.
        /// </summary>
        void ExecuteTasks()
        {
            int exec = 0;
            while (_scheduledTaskQueue.Count > 0)
            {
                ITask task = _scheduledTaskQueue.Dequeue();
                task.Execute();
                ++exec;
            }

            // update performance counters (not threadsafe)
            _counters.IncrementTasksExecuted(exec);
        }

    }
}
