/*
 * Runs a server's lifecycle as queued tasks and forwards new sessions from its listeners to its
 * own SessionAdded event. Each public lifecycle method returns a Task that enqueues the sub-task
 * built by a virtual method. The outer task is set to complete manually and completes only when
 * that sub-task's Completed callback runs. Listening must be stopped before shutdown, and
 * listeners are subscribed on start and unsubscribed on stop.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    public class Server : IServer
    {
        protected readonly ITaskQueue _taskQueue;
        private bool _listening;
        /// <summary>
        /// Listeners added by AddListener are started and stopped in insertion order; one added
        /// while listening is only hooked up at the next start.
        /// </summary>
        protected IList<ISessionListener> _listeners = new List<ISessionListener>();

        public Server(ITaskQueue taskQueue, string name, string cluster)
        {
            this._taskQueue = taskQueue;
            Name = name;
            Cluster = cluster;
        }
        
        public string Cluster { get; protected set; }
        public string Name { get; protected set; }

        #region Task Interface methods

        public ITask Startup()
        {
            // The task body only enqueues the sub-task, so the outer task's completion depends on
            // the manual Complete call registered in StartupTask.
            return new Task(_taskQueue, taskInst => StartupTask(taskInst).Enqueue());
        }

        public ITask Shutdown()
        {
            return new Task(_taskQueue, taskInst => ShutdownTask(taskInst).Enqueue());
        }

        public ITask StartListening()
        {
            return new Task(_taskQueue, taskInst => StartListeningTask(taskInst).Enqueue());
        }

        public ITask StopListening()
        {
            return new Task(_taskQueue, taskInst => StopListeningTask(taskInst).Enqueue());
        }

        #endregion

        #region Dependency Injected things

        public virtual void AddListener(ISessionListener listener)
        {
            _listeners.Add(listener);
        }
        #endregion

        public event SessionEventHandler SessionAdded;

        protected virtual void HandleSessionAddedEvent(ISession session)
        {
            SessionAdded?.Invoke(session);
        }

        #region implementation of Task Interface methods
        protected virtual ITask StartupTask(Task startupTask)
        {
            // Without manual completion the outer task would finish as soon as its body returned,
            // before the sub-task had run.
            startupTask.CompleteManually = true;

            // The base startup sub-task does nothing, so startup completes once this empty task
            // completes; overrides supply real work.
            var subTask = new Task(_taskQueue, subTaskInst => {});
            subTask.Completed.Register(_taskQueue, subTaskInst => startupTask.Complete(), true);
            return subTask;
        }

        protected virtual ITask ShutdownTask(Task shutdownTask)
        {
            // The check runs when the queued task runs, not when Shutdown() is called, so the
            // exception surfaces from the task.
            if (_listening)
            {
                throw new InvalidOperationException("Must stop listening before shutting down");
            }

            shutdownTask.CompleteManually = true;

            var subTask = new Task(_taskQueue, subTaskInst => {});
            subTask.Completed.Register(_taskQueue, subTaskInst => shutdownTask.Complete(), true);
            return subTask;
        }

        protected virtual ITask StartListeningTask(Task listenTask)
        {
            listenTask.CompleteManually = true;

            var subTask = new ForkJoinTask(_taskQueue, StartListeners);
            subTask.Completed.Register(_taskQueue, subTaskInst => listenTask.Complete(), true);
            return subTask;
        }

        private System.Collections.Generic.IEnumerator<ITask> StartListeners(ForkJoinTask forkTask)
        {
            // Set before any listener has started, so a shutdown queued while listeners are still
            // starting is rejected.
            _listening = true;
            foreach (var listener in _listeners)
            {
                listener.SessionAdded += HandleSessionAddedEvent;
                // Each yielded Start task is handed to the ForkJoinTask, which completes after
                // these tasks finish.
                yield return listener.Start();
            }
        }


        protected virtual ITask StopListeningTask(Task stopListenTask)
        {
            stopListenTask.CompleteManually = true;

            var subTask = new ForkJoinTask(_taskQueue, StopListeners);
            subTask.Completed.Register(_taskQueue, inst =>
            {
                // Cleared only after every listener's Stop task has finished, so shutdown stays
                // blocked until then.
                _listening = false;
                stopListenTask.Complete();
            }, true);
            return subTask;
        }

        private System.Collections.Generic.IEnumerator<ITask> StopListeners(ForkJoinTask forkTask)
        {
            foreach (var listener in _listeners)
            {
                // Unsubscribing before Stop keeps sessions reported during the stop from being
                // forwarded.
                listener.SessionAdded -= HandleSessionAddedEvent;
                yield return listener.Stop();
            }
        }

        #endregion

    }
}
