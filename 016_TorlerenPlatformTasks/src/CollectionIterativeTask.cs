using System.Collections.Generic;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// A concrete collection iterative task that executes each of the tasks in the collection
    /// sequentially.
    /// </summary>
    public class CollectionIterativeTask : BaseIterativeTask
    {
        /// <summary>
        /// Constructs an iterative collection task (same as base class).
        /// </summary>
        /// <param name="taskQueue">The queue to which the task is to be executed.</param>
        /// <param name="taskCollection">The collection of tasks to be executed.</param>
        public CollectionIterativeTask( ITaskQueue taskQueue, IEnumerable<ITask> taskCollection )
            : base( taskQueue )
        {
            _taskCollection = taskCollection;
        }

        /// <summary>
        /// Constructs an iterative collection task without specifying the queue to execute on.
        /// </summary>
        /// <param name="taskCollection">The collection of tasks to be executed.</param>
        public CollectionIterativeTask( IEnumerable<ITask> taskCollection)
            : this(null,taskCollection)
        { }

        /// <summary>
        /// A fresh enumerator is requested on every execution. A lazily evaluated collection is
        /// therefore re-evaluated each run, and an empty collection completes at once.
        /// </summary>
        protected override IEnumerator<ITask> ExecuteIterator()
        {
            return _taskCollection.GetEnumerator();
        }

        /// <summary>
        /// The collection is not copied, so changes made to it before execution are seen.
        /// </summary>
        private IEnumerable<ITask> _taskCollection;
    }
}
