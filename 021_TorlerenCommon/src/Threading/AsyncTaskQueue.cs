#region using

using System;
using System.Collections.Generic;
using System.Threading;
using Torleren.Vellelia.Common.ManagedThreadPoolSystem;

#endregion

namespace Torleren.Common.Threading
{
    /// <summary>
    /// Provides a queue of tasks that are processed asynchronously in FIFO (first-in, first-out) order.
    /// </summary>
    /// <typeparam name="T">The type of tasks that are placed on the queue.</typeparam>
    public class AsyncTaskQueue<T> : IDiagnosticMessageProvider, IDisposable
    {
        #region Fields

        private readonly Queue<T> queue = new Queue<T>();
        private readonly object queueSyncRoot = new object();
        private readonly string taskName;
        private readonly TaskWorker taskWorker;
        private readonly ManualResetEvent processingComplete;
        private bool isDisposed;
        private volatile bool isRunning;

        #endregion // Fields

        #region Constructors & Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncTaskQueue&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="taskName">
        /// The name of the task that is used to identify the task when it is scheduled via the
        /// <see cref="ManagedThreadPool"/>.
        /// </param>
        /// <param name="taskWorker">
        /// The delegate which is invoked whenever a task on the queue is processed.
        /// </param>
        public AsyncTaskQueue(string taskName, TaskWorker taskWorker)
        {
            ArgumentCheck.IsNotNullOrEmpty(taskName, "taskName");
            ArgumentCheck.IsNotNull(taskWorker, "taskWorker");
            this.taskName = taskName;
            this.taskWorker = taskWorker;
            // Starts signalled, meaning no worker pass is active.
            processingComplete = new ManualResetEvent(true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the number of tasks on the queue.
        /// </summary>
        public int Count
        {
            get
            {
                checkDisposed();
                lock (queueSyncRoot)
                {
                    return queue.Count;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the <see cref="AsyncTaskQueue&lt;T&gt;"/>, allowing tasks on the queue to be processed.
        /// </summary>
        /// <remarks>
        /// When started, the tasks on the queue will be executed via the managed thread pool.
        /// </remarks>
        public void Start()
        {
            // Work queued before Start begins processing here.
            isRunning = true;
            processQueue();
        }

        /// <summary>
        /// Stops the processing of tasks on the queue.
        /// </summary>
        /// <remarks>
        /// Stopping the processing of tasks does not clear the task queue.
        /// </remarks>
        public void Stop()
        {
            // A pass already running keeps draining the queue; only new passes are prevented.
            isRunning = false;
        }

        /// <summary>
        /// Adds a task to the queue.
        /// </summary>
        /// <param name="workItem">The task to add to the queue.</param>
        public void QueueWorkItem(T workItem)
        {
            checkDisposed();
            lock (queueSyncRoot)
            {
                queue.Enqueue(workItem);
            }
            processQueue();
        }

        #endregion

        #region Events

        /// <summary>
        /// Event that is raised whenever the task handler encounters an exception.
        /// </summary>
        public event MessageReceivedEventHandler DiagnosticsMessageReceived;

        #endregion

        #region Private Methods

        private void processQueue()
        {
            // Waiting with a zero timeout only checks whether a pass is active, so at most one
            // pass is queued at a time.
            lock (queueSyncRoot)
            {
                if (isRunning && processingComplete.WaitOne(0, false))
                {
                    processingComplete.Reset();
                    ManagedThreadPool.QueueTask(
                        taskName,
                        processWorker);
                }
            }
        }

        private void processWorker(object[] args)
        {
            try
            {
                // Items are taken one at a time under the lock, so new items added during a pass
                // are still processed by that pass.
                while (true)
                {
                    T workItem;
                    lock (queueSyncRoot)
                    {
                        if (queue.Count > 0)
                        {
                            workItem = queue.Dequeue();
                        }
                        else
                        {
                            // The queue is empty so there's nothing do do.
                            break;
                        }
                    }

                    try
                    {
                        taskWorker(workItem);
                    }
                    catch (Exception e)
                    {
                        // As this task executes asynchronously, this method is the last
                        // line of defense against unhandled exceptions being encountered.
                        //Catch all exceptions here so that unhandled exceptions
                        //don't hose us. Log them though.
                        logException(e);
                    }
                }
            }
            finally
            {
                // Always set, even on failure, so later calls and Dispose are not blocked.
                lock (queueSyncRoot)
                {
                    processingComplete.Set();
                    if (queue.Count > 0)
                    {
                        processQueue();
                    }
                }
            }
        }

        private void logException(Exception ex)
        {
            // Copying the handler first avoids a race with unsubscription; if there are no
            // subscribers the exception is dropped.
            MessageReceivedEventHandler handler = DiagnosticsMessageReceived;
            if (handler != null)
            {
                DiagnosticMessage msg = new ExceptionDiagnosticMessage(
                    ex,
                    "An exception was encountered whilst processing in the AsyncTaskQueue.");

                handler(this, new MessageReceivedEventArgs(msg));
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases resources owned by this object.
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                // Waits up to 60 seconds for an active pass; after that the handle is closed
                // whether or not the pass has finished.
                processingComplete.WaitOne(TimeSpan.FromSeconds(60), false);
                processingComplete.Close();
                GC.SuppressFinalize(this);
                isDisposed = true;
            }
        }

        private void checkDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        #endregion

        /// <summary>
        /// Delegate that is invoked when a task is processed.
        /// </summary>
        /// <param name="workItem">The work item being processed.</param>
        public delegate void TaskWorker(T workItem);
    }
}
