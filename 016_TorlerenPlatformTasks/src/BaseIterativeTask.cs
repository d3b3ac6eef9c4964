using System.Collections.Generic;


namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// An iterative task.  Derived classes return an iterator from ExecuteIterator() which
    /// will be queued in sequence to the indicated task queue.
    /// </summary>
    public abstract class BaseIterativeTask : BaseTask
    {
        /// <summary>
        /// Constructor - note this constructor allows the task queue to be specified
        /// at a later time.
        /// </summary>
        protected BaseIterativeTask( ITaskQueue taskQueue )
            : base( taskQueue )
        {
        }

        protected BaseIterativeTask()
            : this( null )
        {
        }

        /// <summary>
        /// Executed when this task is executed - implemented by derived
        /// classes to create child tasks which will be queued and joined with this
        /// task.  This task completion will occur when all child tasks
        /// complete.
        /// </summary>
        /// <returns>an IEnumerator-based iterator - yield return a child ITask</returns>
        protected abstract IEnumerator<ITask> ExecuteIterator();

        public override void Cancel()
        {
            base.Cancel();
            CancelSubTask();
        }

        /// <summary>
        /// Only the iterator is created here. The first child is started from OnExecuteCompleted,
        /// after Execute has finished.
        /// </summary>
        protected override void ExecuteTask()
        {
            _iterator = ExecuteIterator();
        }

        protected override void OnExecuteCompleted()
        {
            EnqueueNextTask();
        }

        /// <summary>
        /// Exactly one child is in flight at a time. The next child is enqueued only from the
        /// previous child's completion handler.
        /// </summary>
        private void EnqueueNextTask()
        {
            if ( IsCanceled || !_iterator.MoveNext() )
            {
                OnCompleted();
                return;
            }

            lock (_sync)
            {                
                _currentSubTask = _iterator.Current;
            }

            // This is checked again because Cancel may run between MoveNext and the assignment. In
            // that case the yielded child is never enqueued.
            if ( IsCanceled )
            {
                OnCompleted();
                return;
            }

            _currentSubTask.Completed.Register( TaskQueue, this.HandleSubTaskCompletion );
            _currentSubTask.Enqueue();
        }

        private void HandleSubTaskCompletion( ITask completedTask )
        {
            // The handler is removed so that the child's later completions do not advance this
            // iterator a second time.
            completedTask.Completed.Unregister( HandleSubTaskCompletion );
            EnqueueNextTask();
        }

        private void CancelSubTask()
        {
            // The lock pairs with the assignment in EnqueueNextTask, so Cancel sees either the
            // previous child or the new one.
            lock ( _sync )
            {
                if ( _currentSubTask != null)
                {
                    _currentSubTask.Cancel();
                }
            }
        }

        IEnumerator<ITask> _iterator;
        ITask _currentSubTask;

        object _sync = new object();
    }
}
