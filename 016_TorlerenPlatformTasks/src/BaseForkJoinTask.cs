using System.Collections.Concurrent;
using System.Collections.Generic;


namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// A fork-join task.  Derived classes return an iterator from ExecuteIterator() which
    /// will be queued to the indicated task queue.
    /// </summary>
    public abstract class BaseForkJoinTask : BaseTask
    {
        /// <summary>
        /// Constructor - note this constructor allows the task queue to be specified
        /// at a later time.
        /// </summary>
        protected BaseForkJoinTask( ITaskQueue taskQueue )
            : base( taskQueue )
        { }

        protected BaseForkJoinTask()
            : this( null )
        { }

        /// <summary>
        /// Executed when this task is executed - implemented by derived
        /// classes to create child tasks which will be joined with this
        /// task.  This task completion will occur when all child tasks
        /// complete.
        /// </summary>
        /// <returns>an IEnumerator-based iterator - yield return a child ITask</returns>
        protected abstract IEnumerator<ITask> ExecuteIterator();

        /// <summary>
        /// Routine called after a child task completes
        /// </summary>
        /// <param name="completedTask">The completed task</param>
        protected virtual void OnSubTaskCompleted( ITask completedTask )
        {
            _subTaskCompleted.EnqueueCallbackTasks( completedTask );
        }

        /// <summary>
        /// The sub task completion event.  Can register a method to be executed
        /// on a particular task queue when a child task has completed.
        /// </summary>
        public IRegisterTaskCallback<ITask> SubTaskCompleted
        {
            get { return _subTaskCompleted; }
        }

        public override void Cancel()
        {
            base.Cancel();
            CancelSubTasks();
        }

        /// <summary>
        /// The pending count is reset on every execution, so the same instance can be executed
        /// again.
        /// </summary>
        protected override void ExecuteTask()
        {
            _pending = 0;
            var iterator = ExecuteIterator();
            EnqueueAllTasks( iterator );
        }

        /// <summary>
        /// If the iterator yields no children, nothing will decrement the count, so completion has
        /// to happen here. Otherwise the last child completion triggers it.
        /// </summary>
        protected override void OnExecuteCompleted()
        {
            if ( _pending == 0 )
            {
                OnCompleted();
            }
        }

        /// <summary>
        /// Each child's completion handler is registered before the child is enqueued, so a child
        /// that completes immediately is still counted.
        /// </summary>
        private void EnqueueAllTasks( IEnumerator<ITask> iterator )
        {
            while ( iterator.MoveNext() )
            {
                var task = iterator.Current;
                task.Completed.Register( TaskQueue, HandleSubTaskCompletion, true );
                // Children yielded after cancellation are cancelled before they are enqueued.
                // Their completion callbacks still fire, which lets the join count reach zero.
                if ( IsCanceled )
                {
                    task.Cancel();
                }
                task.Enqueue();
                ++_pending;
                _pendingTasks.Enqueue( task );
            }

            // This covers cancellation that arrives while the iterator is running, after some
            // children were already enqueued.
            if ( IsCanceled )
            {
                CancelSubTasks();
            }
        }

        private void HandleSubTaskCompletion( ITask completedTask )
        {
            OnSubTaskCompleted( completedTask );

            // The counter is not interlocked. Correctness relies on the child callbacks being
            // delivered serially on TaskQueue.
            if ( --_pending == 0 )
            {
                OnCompleted();
            }
        }

        /// <summary>
        /// This includes children that have already completed; calling Cancel on them only sets
        /// their flag.
        /// </summary>
        private void CancelSubTasks()
        {
            foreach ( var task in _pendingTasks )
            {
                task.Cancel();
            }
        }

        private TaskEvent<ITask> _subTaskCompleted = new TaskEvent<ITask>();
        private int _pending;
        private ConcurrentQueue<ITask> _pendingTasks = new ConcurrentQueue<ITask>();
    }
}
