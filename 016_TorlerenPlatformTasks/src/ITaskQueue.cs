namespace Torleren.Platform.Tasks
{
    public interface ITaskQueue
    {
        int ID { get; }
        string Name { get; }
        string Type { get; }

        /// <summary>
        /// Enqueue returns at once; EnqueueAndWait blocks until the task has run.
        /// </summary>
        void Enqueue(ITask task);
        void EnqueueAndWait(ITask task);
    }
}
