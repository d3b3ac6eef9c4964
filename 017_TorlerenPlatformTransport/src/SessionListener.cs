using System;
using System.Collections.Generic;
using System.Collections;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// The SessionListener represents a class that listens for incoming connections for particular Session
    /// types. Many of these routines use chained tasks with fork/Join task we don't process new tasks until
    /// the sub-task is complete. E.g. On add we want to to add a transport listener as a sub-task we don't process
    /// any additional tasks/add transport listeners until completed/error.i.e child tasks need to complete before
    /// further parent tasks can execute. This pattern is common and important for consistnet behaviour especially
    /// when the underlying transport may not be thread safe.
    /// </summary>
    public abstract class SessionListener : ISessionListener
    {
        /// <summary>
        /// Derived classes receive the listener wrapped in a task. The public AddTransportListener
        /// always invokes this from the task queue.
        /// </summary>
        protected abstract void AddTransportListener(Task<ITransportListener> addTask);

        public SessionListener(string name, ITaskQueue taskQueue, ITaskManager taskManager)
        {
            _name = name;
            this._taskQueue = taskQueue;
            this._taskManager = taskManager;
            _sessionList = new List<ISession>();
        }

        #region ISessionListener implementation

        /// <summary>
        /// The name/identifier of the listener. This is useful for debug as this is controlled by the
        /// application
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// The taskqueue that is used to control the connection, add/receive listeners
        /// </summary>
        public ITaskQueue TaskQueue { get { return _taskQueue; } }

        /// <summary>
        /// Gets the connection state
        /// </summary>
        public ConnectionState State { get { return _state; } protected set { _state = value; } }

        /// <summary>
        /// The event when a session is added.
        /// </summary>
        public event ListenerEventHandler SessionAdded;

        /// <summary>
        /// The event when a session is removed.
        /// </summary>
        public event ListenerEventHandler SessionRemoved;

        /// <summary>
        /// Start the session listener
        /// Calls BeginStart()
        /// </summary>
        /// <returns>The blocking task that should be waited on to proceed begin starting..</returns>
        public virtual ITask Start()
        {
            // CompleteManually is set below, so returning from this body does not finish the start
            // task. It finishes only when EndStart calls Complete, after BeginStart's work has run
            // on the queue.
            Task startTask = new Task(_taskQueue, (Task task) =>
            {
                // Start is accepted only from Closed. A second Start while Open or Closing throws
                // inside the queued task instead of starting twice.
                if (_state != ConnectionState.Closed)
                {
                    throw new InvalidOperationException(string.Format("SessionListener: Invalid state transition attempted from {0} to {1}", _state, ConnectionState.Open));
                }
                // The state becomes Open before BeginStart runs, so a Stop queued behind this task
                // sees Open rather than Closed.
                _state = ConnectionState.Open;
                BeginStart(task).Enqueue();
            });
            startTask.CompleteManually = true;
            return startTask;
        }
        /// <summary>
        /// Stop the session listener.
        /// Calls BeginStop()
        /// </summary>
        /// <returns>The blocking task that should be waited on to proceed stopping.</returns>
        public virtual ITask Stop()
        {
            Task stopTask = new Task(_taskQueue, (Task task) =>
            {
                //Idempotent support (Allows STOP when already closed)
                if (_state == ConnectionState.Closed || _state== ConnectionState.Closing)
                {
                    task.Complete();
                    return;
                }
                if (_state != ConnectionState.Open)
                {
                    throw new InvalidOperationException(string.Format("SessionListener: Invalid state transition attempted from {0} to {1}", _state, ConnectionState.Closing));
                }
                _state = ConnectionState.Closing;
                BeginStop(task).Enqueue();
            });
            // As with Start, the stop task completes only through EndStop, once every session Stop
            // has finished.
            stopTask.CompleteManually = true;
            return stopTask;
        }

        /// <summary>
        /// Adds a transport listener. The add is queued on the task queue.
        /// </summary>
        public void AddTransportListener(ITransportListener listener)
        {
            //Note the listener must be added by the thread responsible for the listener thread (SessionListener).
            new Task<ITransportListener>(listener, _taskQueue, AddTransportListener).Enqueue();
        }

        #endregion

        protected ITaskManager TaskManager
        {
            get { return _taskManager; }
        }

        /// <summary>
        /// The list of sessions created by the server
        /// </summary>
        public IList<ISession> ServerSessionList
        {
            // This returns the live list, not a copy, so callers see later adds, removes and the
            // clear on stop.
            get { return _sessionList; }
        }

        /// <summary>
        /// Begins the starting of this SessionListener instance.
        /// Derived classes should implement this to initialize & start the listener
        /// </summary>
        /// <returns>The startTask is the 'task being waited on' the Start method to have returned.</returns>
        protected virtual ITask BeginStart(Task startTask)
        {
            // By default starting does nothing beyond completing the start task in a following
            // queued task. Overrides that do real work must still call EndStart.
            return new Task(_taskQueue, (Task e) =>
                {
                    EndStart(startTask);
                });
        }

        /// <summary>
        /// Ends the start. The started method is important this is called before the derived implementation (it will complete the start task).
        /// Derived classes should generally call this from BeginStart 
        /// </summary>
        /// <param name="startTask">Start task.</param>
        protected virtual void EndStart(Task startTask)
        {
            startTask.Complete();
        }

        /// <summary>
        /// Begins the stop.
        /// </summary>
        /// <returns>The stop.</returns>
        /// <param name="stopTask">Stop task.</param>
        protected virtual ITask BeginStop(Task stopTask)
        {
            // The fork/join task yields each session's Stop task from StopSessions. Its Completed
            // callback runs only after all of them have finished.
            ForkJoinTask forkTask = new ForkJoinTask(TaskQueue, StopSessions);
            forkTask.Completed.Register(TaskQueue, (ITask task) =>
                {
                    // Only Closing may move to Closed. Any other state at this point throws rather
                    // than completing the stop.
                    if (_state != ConnectionState.Closing)
                    {
                        throw new InvalidOperationException(string.Format("SessionListener: Invalid state transition attempted from {0} to {1}", _state, ConnectionState.Closed));
                    }
                    _state = ConnectionState.Closed;

                    // This will complete the stop task. Note: This is why you should call this after all stop
                    // operations are complete.
                    EndStop(stopTask);
                }, true);

            return forkTask;
        }

        /// <summary>
        /// Ends the stop.
        /// Derived classes should generally call this from BeginStop (once all have stopped etc.).
        /// </summary>
        /// <param name="stopTask">Stop task.</param>
        protected virtual void EndStop(Task stopTask)
        {
            // The list is cleared without raising SessionRemoved for each session, so
            // SessionRemoved handlers do not hear about sessions dropped by a stop.
            _sessionList.Clear();
            stopTask.Complete();
        }


        /// <summary>
        /// Called when session added.
        /// </summary>
        /// <param name="serverSession">The session.</param>
        protected virtual void OnSessionAdded(ISession serverSession)
        {
            // The Contains check makes a repeated add a no-op, so SessionAdded fires once per
            // distinct session. The check is a linear search over the list.
            if (!_sessionList.Contains(serverSession))
            {
                _sessionList.Add(serverSession);

                if (SessionAdded != null)
                {
                    SessionAdded(serverSession);
                }
            }
        }

        /// <summary>
        /// Called when session removed.
        /// </summary>
        /// <param name="serverSession">The session.</param>
        protected virtual void OnSessionRemoved(ISession serverSession)
        {
            // Removing a session that is not listed does nothing and raises no event.
            if (_sessionList.Contains(serverSession))
            {
                _sessionList.Remove(serverSession);

                if (SessionRemoved != null)
                {
                    SessionRemoved(serverSession);
                }
            }
        }

        private IEnumerator<ITask> StopSessions(ForkJoinTask forkTask)
        {
            //Yield return each session being closed.
            foreach (var ses in _sessionList)
            {
                // Each session's Stop task is handed to the fork/join task, which waits on it as a
                // child before the parent completes.
                yield return ses.Stop();
            }
        }


        private string _name;
        private ConnectionState _state;
        private List<ISession> _sessionList;
        private ITaskQueue _taskQueue;
        private ITaskManager _taskManager;

    }

}
