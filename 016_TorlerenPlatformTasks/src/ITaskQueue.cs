namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Note: Implementations of ITaskQueue must be thread-safe.
    /// </summary>
    public interface ITaskQueue
    {
        string Name { get; }

        /// <summary>
        /// Enqueues an item for background execution.
        /// </summary>
        void Enqueue(ITask task);
    }
}
