namespace Torleren.Vellelia.Common.ManagedThreadPoolSystem
{
    /// <summary>
    /// Defines the possible states of a pool task.
    /// </summary>
    public enum ThreadPoolTaskState
    {
        /// <summary>
        /// The task is pending execution. 
        /// </summary>
        Pending,
        /// <summary>
        /// The task is pending execution but an associated thread from the available pool
        /// may be assigned to it in order to begging execution immediately. 
        /// </summary>
        PendingActive,
        /// <summary>
        /// The task is currently executed on an associated thread. 
        /// </summary>
        Active,
        /// <summary>
        /// The task has been executed and is complete.
        /// </summary>
        Complete,
        /// <summary>
        /// The task was aborted.
        /// </summary>
        Aborted
    }
}
