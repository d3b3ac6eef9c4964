namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Used to manage tasks that have dependencies.
    /// </summary>
    public static class TaskDependency
    {
        /// <summary>
        /// Declare that this task is dependent on another task.
        /// </summary>
        /// <param name="owningTask">dependent task</param>
        /// <param name="subtask">subtask</param>
        public static void SetDependency(this BaseManualCompletionTask owningTask, ITask subtask)
        {
            // The owner is completed from the subtask's Completed callback, run on the owner's
            // queue. Passing true unregisters the callback after its first firing.
            owningTask.CompleteManually = true;
            subtask.Completed.Register(
                owningTask.TaskQueue,
                delegate(ITask t)
                {
                    owningTask.Complete();
                },
                true);
        }
    }
}
