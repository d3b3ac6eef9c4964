using System;
using System.Collections.Generic;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// This class encapsulates the mechanisms of limiting how many queues 
    /// that are created and reused in a round robin fasion. 
    /// </summary>
    public class TaskQueuePool : IDisposable
    {
        private ITaskManager _taskManager;
        private Queue<ITaskQueue> _queues;
        private string _poolName;
        private bool _disposed;

        /// <summary>
        /// Maximum number of TaskQueues that will be created in the pool
        /// </summary>
        public int MaxQueues { get; private set; }

        /// <summary>
        /// Defaults to one queue per processor.
        /// </summary>
        public TaskQueuePool(string poolName, ITaskManager taskManager)
            : this(poolName, taskManager, BlockingTaskManager.ProcessorCountForThisProcess)
        {
        }

        public TaskQueuePool(string poolName, ITaskManager taskManager, int maxQueues)
        {
            _poolName = poolName;
            _taskManager = taskManager;
            // Zero or negative still yields one queue.
            this.MaxQueues = Math.Max(maxQueues, 1);
            _queues = new Queue<ITaskQueue>();
        }

        /// <summary>
        /// The first MaxQueues calls create "name(0)", "name(1)" and so on. After that, existing
        /// queues are handed out oldest first. With MaxQueues 3: A, B, C, A, B.
        /// </summary>
        public ITaskQueue GetNextQueue()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("TaskQueuePool has been disposed, cannot call GetNextQueue()");
            }

            ITaskQueue nextQueue = null;

            if (_queues.Count < MaxQueues)
            {
                nextQueue = _taskManager.CreateQueue(string.Format("{0}({1})", _poolName, _queues.Count));
            }
            else
            {
                nextQueue = _queues.Dequeue();
            }

            _queues.Enqueue(nextQueue);

            return nextQueue;
        }

        #region Dispose Pattern

        ~TaskQueuePool()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // Queues are only dropped from the pool. They stay usable by whoever holds them.
            if (disposing)
            {
                // Cleanup managed resources:
                _queues.Clear();
            }
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers. 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
