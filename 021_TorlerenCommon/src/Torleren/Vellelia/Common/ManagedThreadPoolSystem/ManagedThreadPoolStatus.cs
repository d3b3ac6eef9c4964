namespace Torleren.Vellelia.Common.ManagedThreadPoolSystem
{
    /// <summary>
    /// Defines the possible states of the managed thread pool.
    /// </summary>
    public enum ManagedThreadPoolStatus
    {
        /// <summary>
        /// The pool is stopped.
        /// </summary>
        Stopped,
        /// <summary>
        /// The pool is running.
        /// </summary>
        Running
    }
}
