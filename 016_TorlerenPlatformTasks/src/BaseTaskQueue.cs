using System.Threading;


namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Base task manager class, derived classes must override the Enqueue method.
    /// </summary>
    public abstract class BaseTaskQueue : ITaskQueue
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BaseTaskQueue( string name, string type )
        {
            // The counter is shared by all queues and incremented atomically, so IDs are unique
            // per process even when queues are constructed concurrently. The first queue gets ID
            // 1.
            _id = Interlocked.Increment( ref _counter );
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Returns a description string of this task manager
        /// </summary>
        /// <returns>a description string of this task manager</returns>
        public override string ToString()
        {
            // For example, ID 3, type "Thread" and name "io" give "[3.Thread.io]".
            return string.Format( "[{0}.{1}.{2}]", ID, Type, Name );
        }

        /// <summary>
        /// The name of this task queue
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A unique ID for this task queue
        /// </summary>
        public int ID { get { return _id; } }

        /// <summary>
        /// The type of task queue
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Indicates to enqueue the task to the queue.
        /// </summary>
        /// <param name="task">The task to queue</param>
        public abstract void Enqueue( ITask task );

        /// <summary>
        /// Blocks until the task completes in the queue on its own thread.
        /// </summary>
        /// <param name="task">The task to queue</param>
        public virtual void EnqueueAndWait( ITask task )
        {
            // This blocks the caller with no timeout. Calling it from the thread of a queue that
            // must run the task deadlocks.
            task.EnqueueAndWait();
        }

        readonly int _id;

        static int _counter;
    }
}
