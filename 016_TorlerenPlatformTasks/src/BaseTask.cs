using System;
using System.Reflection;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Torleren.Platform.Logging;


namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Base class for all tasks that have an entry point for the task queue to execute
    /// as a delegate
    /// </summary>
    public abstract class BaseTask : ITask
    {
        static BaseTask()
        {
            // This looks up a non-public framework method by reflection. It returns null if the
            // runtime lacks the method.
            _preserveStackTrace = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic );
        }

        /// <summary>
        /// Constructor - use this when the queue will be set later.
        /// </summary>
        /// <param name="taskQueue">null if TaskQueue is to be specified later</param>
        protected BaseTask( ITaskQueue taskQueue )
        {
            _taskQueue = taskQueue;
        }

        /// <summary>
        /// Constructor - the task queue must be set later through TaskQueue
        /// </summary>
        protected BaseTask( )
            : this( null )
        { }

        /// <summary>
        /// Returns a description of this task - used for log entries
        /// </summary>
        /// <returns>a string describing this task</returns>
        public override string ToString()
        {
            return GetTaskDescription( "Task", this.GetType().ToString(), "Execute" );
        }
        /// <summary>
        /// Indicates the queue on which this task runs.
        /// </summary>
        public ITaskQueue TaskQueue
        {
            get { return _taskQueue; }
            // The queue may be set once, and may be cleared to null. Replacing a non-null queue
            // with a different one throws.
            set
            {
                if ( _taskQueue != value )
                {
                    if ( value == null || _taskQueue == null )
                    {
                        _taskQueue = value;
                    }
                    else
                        throw new InvalidOperationException( "Task queue already set." );
                }
            }
        }

        /// <summary>
        /// Indicates an exception that occurred during execution of this task
        /// </summary>
        public Exception Exception
        {
            get { return _exception;}
            set { _exception = value;}
        }

        /// <summary>
        /// Task complete event.  Can register a method to be executed
        /// on a task queue when this task has completed.
        /// </summary>
        public IRegisterTaskCallback<ITask> Completed
        {
            get { return _completed; }
        }

        /// <summary>
        /// Determines if the Execute method was called
        /// </summary>
        public bool IsExecuted
        {
            get; private set;
        }

        /// <summary>
        /// Determines if the task was canceled
        /// </summary>
        /// <remarks>This is set when Cancel is called</remarks>
        public virtual bool IsCanceled
        {
            get; protected set;
        }

        /// <summary>
        /// Enqueues this tasks in the task's task queue for asynchronous execution
        /// </summary>
        public virtual void Enqueue()
        {
            TaskQueue.Enqueue( this );
        }

        /// <summary>
        /// Enqueues this task and returns when the task completes
        /// </summary>
        /// <returns>true if the task completes before the indicated timeout</returns>
        /// <exception cref="Exception">Any exception that occurred
        /// during execution of the task or the task's callback</exception>
        public bool EnqueueAndWait( int millisecondsTimeout )
        {
            // This blocks the caller. Calling it from the thread of a single-threaded queue that
            // runs this task would never complete before the timeout.
            bool completed = false;

            using ( EventWaitHandle waitHandle = new AutoResetEvent( false ) )
            {
                // This is set before Enqueue so that a task which completes at once still signals.
                // A second concurrent wait throws because only one final action is allowed.
                FinalActionAfterCompletion = () => { waitHandle.Set(); };
                Enqueue();
                completed = waitHandle.WaitOne( millisecondsTimeout, false );
                // This is cleared even on timeout. The task may still complete later without
                // signalling the disposed handle.
                FinalActionAfterCompletion = null;
                // This rethrows the task's exception even after a timeout, if the exception was
                // recorded by then.
                CheckException();
            }

            return completed;
        }

        /// <summary>
        /// Enqueues this task and returns when the task completes.
        /// </summary>
        /// <exception cref="Exception">Any exception that occurred
        /// during execution of the task or the task's callback</exception>
        public void EnqueueAndWait()
        {
            // A timeout of -1 means an infinite wait, so this overload always returns only after
            // completion.
            EnqueueAndWait( -1 );
        }

        /// <summary>
        /// Checks for any exception that occurred during execution and throws
        /// it, if any.
        /// </summary>
        /// <exception cref="Exception">Any exception that occurred
        /// during execution of the task or the task's callback</exception>
        public void CheckException()
        {
            CheckException( _exception );
        }

        /// <summary>
        /// Checks for any exception that occurred during execution and throws
        /// it, if any.
        /// This method can be used from derived classes when the exception is not
        /// stored in the Exception property.
        /// </summary>
        /// <param name="exception">A possible exception that occurred during execution</param>        
        /// <exception cref="Exception">Any exception that occurred
        /// during execution of the task or the task's callback</exception>
        public static void CheckException( Exception exception )
        {
            // The stack trace is preserved before rethrowing. Without this, throw would replace
            // the original trace with this frame.
            if ( exception != null )
            {
                _preserveStackTrace.Invoke( exception, null );
                throw exception;
            }
        }

        /// <summary>
        /// Adds a check to the passed in TaskCallbackMethod to return if IsCanceled is true.  This is
        /// a common check for task callback methods.
        /// </summary>
        /// <param name="callbackMethod">The callback method with the cancel check added.</param>
        public static TaskCallbackMethod<ITask> SuppressOnCancel( TaskCallbackMethod<ITask> callbackMethod )
        {
            return ( ITask t ) =>
            {
                if ( !t.IsCanceled )
                {
                    callbackMethod( t );
                }
            };
        }

        /// <summary>
        /// Executes the task - executed on a task queue.
        /// </summary>
        public void Execute()
        {
            // A canceled task skips its body but still goes through OnExecuteCompleted, so
            // completion callbacks and waiters run.
            if ( !IsCanceled )
            {
                ExecuteTask();
                // This flag is not set if ExecuteTask throws.
                IsExecuted = true;
            }
            OnExecuteCompleted();
        }

        /// <summary>
        /// Cancel the task.  ExecuteTask() will not be called but completion callbacks
        /// will still be called.
        /// </summary>
        public virtual void Cancel()
        {
            IsCanceled = true;
        }

        /// <summary>
        /// A derived-class method that is called when the task completes
        /// execution but prior to executing the Complete event.
        /// </summary>
        /// <remarks>
        /// Derive from this method to determine when this task has completed
        /// </remarks>
        protected virtual void OnExecuteCompleted()
        {
            OnCompleted();
        }

        /// <summary>
        /// A single, final action with no state that will be called after completion. Invoked on the task queue after the Completed event.
        /// </summary>
        protected Action FinalActionAfterCompletion
        {
            get { return _finalActionAfterCompletion; }
            set
            {
                if ( _finalActionAfterCompletion != null && value != null )
                {
                    throw new InvalidOperationException( "Final action after completion already set." );
                }
                _finalActionAfterCompletion = value;
            }
        }

        /// <summary>
        /// Derived classes use to determine if exceptions should be handled by the task or
        /// passed back to the global exception handler.
        /// </summary>
        internal bool HandleExecuteException { get; set; }

        /// <summary>
        /// Called when the task has completed; raises the completion event and
        /// then runs the final action, if any.
        /// </summary>
        protected virtual void OnCompleted()
        {
            // With no listeners, the final action runs synchronously on the calling thread.
            if ( _completed.HasRegisteredCallbacks )
            {
                if ( this.FinalActionAfterCompletion != null )
                {
                    // The callbacks run as a fork-join task executed inline. The final action is
                    // registered on it, so it fires only after every Completed callback has
                    // finished.
                    var completionTask = _completed.CreateCallbacksAsForkJoinTask( TaskQueue, this );
                    completionTask.Completed.Register(TaskQueue, (t) => { FinalActionAfterCompletion(); } );
                    completionTask.Execute();
                }
                else
                {
                    _completed.EnqueueCallbackTasks( this );
                }
            }
            else if ( this.FinalActionAfterCompletion != null )
            {
                this.FinalActionAfterCompletion();
            }
        }

        /// <summary>
        /// Derived implementation - called when queued on the task manager
        /// </summary>
        protected abstract void ExecuteTask();

        /// <summary>
        /// Gets the common task description information for use in GetTaskDescription.
        /// </summary>
        /// <param name="taskType">Type type of task - used in formatting the description</param>
        /// <param name="target">The target object or type string</param>
        /// <param name="method">The method string</param>
        /// <returns>a string describing this task</returns>
        protected string GetTaskDescription( string taskType, string target, string method )
        {
            string taskQueue = TaskQueue != null ? TaskQueue.ToString() : "<none>";
            return string.Format( "{0}[context={1},target={2},method={3}]", taskType, taskQueue, target, method );
        }

        /// <summary>
        /// Gets the common task description information for use in GetTaskDescription.
        /// </summary>
        /// <param name="taskType">Type type of task - used in formatting the description</param>
        /// <param name="target">The target object or type string</param>
        /// <param name="method">The method string</param>
        /// <returns>a string describing this task</returns>
        protected string GetTaskDescription( string taskType, object target, MethodInfo method )
        {
            string targetString = "<global or static>";
            if ( target != null )
            {
                targetString = target is ITask ? target.ToString() : target.GetType().ToString();
            }

            return GetTaskDescription( taskType, targetString, method.ToString() );
        }

        private ITaskQueue _taskQueue;
        private Exception _exception;
        private TaskEvent<ITask> _completed = new TaskEvent<ITask>();
        private static MethodInfo _preserveStackTrace;
        private Action _finalActionAfterCompletion;
    }
}
