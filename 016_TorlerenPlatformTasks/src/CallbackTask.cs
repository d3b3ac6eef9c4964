namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Internal task used to execute a callback on a task queue
    /// </summary>
    /// <typeparam name="TArgs">The type of object to pass to the executed callback method</typeparam>
    internal class CallbackTask<TArgs> : BaseTask
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="taskQueue">The task queue to which this task is to be enqueued to.</param>
        /// <param name="callbackMethod">The callback method to execute</param>
        /// <param name="args">Callback method argument</param>
        public CallbackTask( ITaskQueue taskQueue, TaskCallbackMethod<TArgs> callbackMethod, TArgs args  )
            :base( taskQueue )
        {
            // The delegate and argument are stored as given. Args is passed at execution time, not
            // captured when the callback was registered.
            _callbackMethod = callbackMethod;
            _args = args;
        }

        /// <summary>
        /// Returns a string description of this task
        /// </summary>
        /// <returns>a string description of this task</returns>
        public override string ToString()
        {
            // A static callback has a null Target, which the description shows as a global or
            // static target.
            return GetTaskDescription("CallbackTask", _callbackMethod.Target, _callbackMethod.Method  );
        }

        /// <summary>
        /// The entry point for execution in the task queue - Invokes the delegate method
        /// </summary>
        protected override void ExecuteTask()
        {
            // An exception from the callback propagates out of Execute, and OnExecuteCompleted
            // then does not run.
            _callbackMethod( _args );
        }

        private TaskCallbackMethod<TArgs> _callbackMethod;
        private TArgs _args;
    }
}
