using System;


namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Task base class which must be manually completed using the Complete()
    /// method.
    /// </summary>
    public abstract class BaseManualCompletionTask : BaseTask
    {
        /// <summary>
        /// The constructor which allows the queue to be specified later.
        /// </summary>
        protected BaseManualCompletionTask( ITaskQueue taskQueue )
            : base( taskQueue )
        { }


        protected BaseManualCompletionTask()
            : this( null )
        { }

        /// <summary>
        /// Determines if the task should be completed manually (using the Complete()
        /// method) or automatically when Execute() returns.  This property will also
        /// be set when calling any of the CreateDependency() methods.
        /// </summary>
        public bool CompleteManually
        {
            get { return _completeManually; }
            set { _completeManually = value; }
        }

        /// <summary>
        /// Call when a task with <see cref="CompleteManually"/> set has finished
        /// </summary>
        public void Complete()
        {
            // Calling this without CompleteManually set throws. This prevents a second completion
            // on top of the automatic one that runs when Execute returns.
            if ( !_completeManually )
                throw new InvalidOperationException( "Task not set for manual completion." );

            OnCompleted();
        }

        /// <summary>
        /// Create a dependency task - the resulting created task must complete before
        /// this task will complete.  When in dependency mode, CompleteManually is
        /// set (<see cref="CompleteManually"/>).
        /// </summary>
        /// <param name="taskQueue">The queue in which to place the created task</param>
        /// <param name="taskMethod">The task method to execute on the created task</param>
        /// <returns>A dependent task</returns>
        public Task CreateDependency( ITaskQueue taskQueue, TaskMethod taskMethod )
        {
            // The flag is set before the dependency is created. Completion of this task is then
            // left to the dependency's callback instead of happening when Execute returns.
            CompleteManually = true;
            var task = new Task( taskQueue, taskMethod );
            // The dependency is returned without being enqueued; the caller must enqueue it. Its
            // completion is delivered on this task's own queue, which must already be set.
            task.Completed.Register( TaskQueue, this.HandleDependencyTaskCompletion );
            return task;
        }

        /// <summary>
        /// Create a dependency task - the resulting created task must complete before
        /// this task will complete.  When in dependency mode, CompleteManually is
        /// set (<see cref="CompleteManually"/>).
        /// </summary>
        /// <param name="taskMethod">The task method to execute on the created task</param>
        /// <returns>A dependent task</returns>
        public Task CreateDependency( TaskMethod taskMethod )
        {
            return CreateDependency( TaskQueue, taskMethod );
        }

        /// <summary>
        /// Create a dependency task - the resulting created task must complete before
        /// this task will complete.  When in dependency mode, CompleteManually is
        /// set (<see cref="CompleteManually"/>).
        /// </summary>
        /// <typeparam name="TProp1">The type of Prop1 of the dependency task</typeparam>
        /// <param name="taskQueue">The queue in which to place the created task</param>
        /// <param name="taskMethod">The task method to execute on the created task</param>
        /// <returns>A dependent task</returns>
        public Task<TProp1> CreateDependency<TProp1>( ITaskQueue taskQueue, TaskMethod<TProp1> taskMethod )
        {
            // This works as the non-generic overload does: manual mode is enabled, and the
            // dependency's completion will complete this task.
            CompleteManually = true;
            var task = new Task<TProp1>( taskQueue, taskMethod );
            task.Completed.Register( TaskQueue, this.HandleDependencyTaskCompletion );
            return task;
        }

        /// <summary>
        /// Create a dependency task - the resulting created task must complete before
        /// this task will complete.  When in dependency mode, CompleteManually is
        /// set (<see cref="CompleteManually"/>).
        /// </summary>
        /// <typeparam name="TProp1">The type of Prop1 of the dependency task</typeparam>
        /// <param name="taskMethod">The task method to execute on the created task</param>
        /// <returns>A dependent task</returns>
        public Task<TProp1> CreateDependency<TProp1>( TaskMethod<TProp1> taskMethod )
        {
            return this.CreateDependency( TaskQueue, taskMethod );
        }

        /// <summary>
        /// Create a dependency task - the resulting created task must complete before
        /// this task will complete.  When in dependency mode, CompleteManually is
        /// set (<see cref="CompleteManually"/>).
        /// </summary>
        /// <typeparam name="TProp1">The type of Prop1 of the dependency task</typeparam>
        /// <typeparam name="TProp2">The type of Prop2 of the dependency task</typeparam>
        /// <param name="taskQueue">The queue in which to place the created task</param>
        /// <param name="taskMethod">The task method to execute on the created task</param>
        /// <returns>A dependent task</returns>
        public Task<TProp1, TProp2> CreateDependency<TProp1, TProp2>( ITaskQueue taskQueue, TaskMethod<TProp1, TProp2> taskMethod )
        {
            // Here too manual mode is enabled, and the dependency's completion will complete this
            // task.
            CompleteManually = true;
            var task = new Task<TProp1, TProp2>( taskQueue, taskMethod );
            task.Completed.Register( TaskQueue, this.HandleDependencyTaskCompletion );
            return task;
        }

        /// <summary>
        /// Create a dependency task - the resulting created task must complete before
        /// this task will complete.  When in dependency mode, CompleteManually is
        /// set (<see cref="CompleteManually"/>).
        /// </summary>
        /// <typeparam name="TProp1">The type of Prop1 of the dependency task</typeparam>
        /// <typeparam name="TProp2">The type of Prop2 of the dependency task</typeparam>
        /// <param name="taskMethod">The task method to execute on the created task</param>
        /// <returns>A dependent task</returns>
        public Task<TProp1, TProp2> CreateDependency<TProp1, TProp2>( TaskMethod<TProp1, TProp2> taskMethod )
        {
            return this.CreateDependency( TaskQueue, taskMethod );
        }

        /// <summary>
        /// A task that already failed, or was canceled (Execute then skips its body), completes
        /// immediately even in manual mode, so its waiters are not left blocked.
        /// </summary>
        protected override void OnExecuteCompleted()
        {
            if ( !_completeManually || Exception != null || IsCanceled )
            {
                OnCompleted();
            }
        }

        /// <summary>
        /// The dependency's exception, or null, replaces any exception stored on this task. Each
        /// dependency created completes this task once, so several dependencies raise several
        /// completions.
        /// </summary>
        private void HandleDependencyTaskCompletion( ITask completedTask )
        {
            Exception = completedTask.Exception;
            Complete();
        }

        private bool _completeManually = false;
    }
}
