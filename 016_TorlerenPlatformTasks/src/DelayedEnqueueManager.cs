/*
 * Runs one dedicated thread that hands tasks to their own queues once a delay has passed. Delays
 * are measured on a shared stopwatch that starts at construction. EnqueueDelayed files each task
 * under its absolute due time in a sorted dictionary, and sets the wake event only when that time
 * is earlier than the one the thread is waiting for. ThreadProc, under the same lock, enqueues
 * every batch whose time has come, then sleeps until the next due time, a wake signal or the
 * shutdown signal. Dispose sets shutdown, joins the thread and clears the shared Default instance
 * if it is this one.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Manages a thread and a group of tasks to enque when a certain amount of time has passed since
    /// the management began.
    /// </summary>
    public class DelayedEnqueueManager : IDisposable
    {
        Stopwatch _stopwatch;
        Thread _thread;
        /// <summary>
        /// Due time, in stopwatch milliseconds, that the thread is currently sleeping toward;
        /// long.MaxValue means it has no timeout. It is read and written only under the
        /// _taskDictionary lock.
        /// </summary>
        long _currentScheduledMilliseconds = long.MaxValue;
        /// <summary>
        /// Keys are absolute due times, so the first entry is always the earliest batch; tasks due
        /// in the same millisecond share one collection.
        /// </summary>
        SortedDictionary<long, DelayedTaskCollection> _taskDictionary;
        /// <summary>
        /// Index 0 is a manual-reset shutdown signal that stays set, so WaitAny keeps returning 0;
        /// index 1 is an auto-reset event that wakes the thread to recompute its timeout.
        /// </summary>
        EventWaitHandle[] _events;
        /// <summary>
        /// Set to 1 atomically by the first Dispose call, so later calls return at once.
        /// </summary>
        int _disposed;
        private static object _defaultSync = new object();
        private static volatile DelayedEnqueueManager _default;

        public DelayedEnqueueManager()
        {
            _taskDictionary = new SortedDictionary<long, DelayedTaskCollection>();

            _events = new EventWaitHandle[2];
            _events[0] = new ManualResetEvent(false);
            _events[1] = new AutoResetEvent(false);

            // The stopwatch runs before the thread starts, so EnqueueDelayed and ThreadProc read
            // one clock.
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            // The thread is not marked as background, so it keeps running until Dispose sets the
            // shutdown event.
            _thread = new Thread(ThreadProc);
            _thread.Name = "Delayed Tasks";
            _thread.Start();
        }

        ~DelayedEnqueueManager()
        {
            Dispose(false);
        }

        public static DelayedEnqueueManager Default
        {
            get
            {
                // Double-checked lock on a volatile field: only the first caller creates the
                // instance, and later readers skip the lock. After the default is disposed, the
                // next read creates a new manager.
                if (_default == null)
                {
                    lock (_defaultSync)
                    {
                        if (_default == null)
                        {
                            _default = new DelayedEnqueueManager();
                        }
                    }
                }
                return _default;
            }
        }

        public virtual void EnqueueDelayed(ITask task, long delayInMilliseconds)
        {
            if (task.TaskQueue == null)
            {
                throw new ArgumentException("Task queue not set for delayed task.");
            }

            bool wakeThread = false;

            // Converts the relative delay to an absolute due time; e.g. at 1000 ms elapsed, a
            // delay of 250 gives key 1250. A zero or negative delay gives a time already passed,
            // so the task goes out on the thread's next pass.
            long scheduledMilliseconds = _stopwatch.ElapsedMilliseconds + delayInMilliseconds;

            lock (_taskDictionary)
            {
                DelayedTaskCollection taskCollection;
                if (!_taskDictionary.TryGetValue(scheduledMilliseconds, out taskCollection))
                {
                    taskCollection = new DelayedTaskCollection();
                    _taskDictionary.Add(scheduledMilliseconds, taskCollection);

                    // Only a new, earlier key needs the thread woken. E.g. if it sleeps toward
                    // 2000 and 1250 arrives, it must recompute; a key of 3000 is picked up after
                    // the 2000 batch.
                    if (scheduledMilliseconds < _currentScheduledMilliseconds)
                    {
                        wakeThread = true;
                        _currentScheduledMilliseconds = scheduledMilliseconds;
                    }
                }

                taskCollection.Add(task);
            }

            // Set outside the lock; the auto-reset event stays set until the thread waits, so a
            // signal sent while the thread is busy is not lost.
            if (wakeThread)
            {
                _events[1].Set();
            }
        }

        private class DelayedTaskCollection
        {
            /// <summary>
            /// Tasks are enqueued in the order they were added.
            /// </summary>
            List<ITask> _taskList = new List<ITask>();

            public void Add(ITask task)
            {
                _taskList.Add(task);
            }

            public void Enqueue()
            {
                // Each task is tried separately: a failure is logged and the rest of the batch is
                // still enqueued.
                foreach (var task in _taskList)
                {
                    try
                    {
                        task.Enqueue();
                    }
                    catch (Exception e)
                    {
                        Logger.Write(
                            "Failed to enqueue delayed task",
                            e.ToString(),
                            0,
                            TraceEventType.Critical,
                            "TaskFramework");
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 1)
            {
                return;
            }

            if (disposing)
            {
                // Signals shutdown, then Join waits for the thread to finish its current pass;
                // batches still in the dictionary are never enqueued.
                _events[0].Set();

                if (_thread != null)
                {
                    _thread.Join();
                }

                _stopwatch.Stop();

                // Clears Default only if it still refers to this instance.
                lock (_defaultSync)
                {
                    if (object.ReferenceEquals(_default, this))
                    {
                        _default = null;
                    }
                }
            }
        }

        void ThreadProc()
        {
            int waitTimeInMilliseconds;
            do
            {
                waitTimeInMilliseconds = -1;

                try
                {
                    lock (_taskDictionary)
                    {
                        // Reset so that, if the dictionary empties, EnqueueDelayed treats any new
                        // key as earlier and wakes the thread.
                        _currentScheduledMilliseconds = long.MaxValue;

                        while (_taskDictionary.Count > 0)
                        {
                            // A fresh enumerator each round, because Remove below invalidates the
                            // previous one; MoveNext gives the smallest key.
                            var dictionaryEnumerator = _taskDictionary.GetEnumerator();
                            if (dictionaryEnumerator.MoveNext())
                            {
                                var taskBatch = dictionaryEnumerator.Current;

                                long scheduledMilliseconds = taskBatch.Key;

                                long deltaMilliseconds = scheduledMilliseconds - _stopwatch.ElapsedMilliseconds;

                                if (deltaMilliseconds > 0)
                                {
                                    // We have a task scheduled later than now. Set this timeout
                                    // value and start waiting. We've already sorted the tasks so
                                    // we can stop processing the list of tasks.
                                    _currentScheduledMilliseconds = scheduledMilliseconds;
                                    // WaitAny takes an int timeout, so longer delays are capped at
                                    // Int32.MaxValue ms and recomputed when that wait ends.
                                    waitTimeInMilliseconds = deltaMilliseconds > Int32.MaxValue ? Int32.MaxValue : Convert.ToInt32(deltaMilliseconds);
                                    break;
                                }
                                else
                                {
                                    // Smallest delta is less or equal to zero so we have some
                                    // tasks to enque. Enque the tasks and remove the task batch
                                    // from the dictionary.
                                    taskBatch = dictionaryEnumerator.Current;
                                    // Runs while holding the lock, so EnqueueDelayed calls block
                                    // until this batch has been handed to its queues.
                                    taskBatch.Value.Enqueue();
                                    _taskDictionary.Remove(taskBatch.Key);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // If anything escapes, waitTimeInMilliseconds stays -1 and the thread waits
                    // with no timeout until the next wake or shutdown signal.
                    Logger.Write(
                        "DelayedEnqueueManager exception",
                        e.ToString(),
                        0,
                        TraceEventType.Critical,
                        "TaskFramework");
                }

            } while (WaitHandle.WaitAny(_events, waitTimeInMilliseconds) != 0);
        }
    }
}
