using System;

namespace Torleren.Platform.Tasks
{
    public interface ITask
    {
        /// <summary>
        /// Gets a value indicating whether this instance is executed.
        /// </summary>
        /// <value><c>true</c> if this instance is executed; otherwise, <c>false</c>.</value>
        bool IsExecuted { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is canceled.
        /// </summary>
        /// <value><c>true</c> if this instance is canceled; otherwise, <c>false</c>.</value>
        bool IsCanceled { get; }

        /// <summary>
        /// Gets the completed.
        /// </summary>
        /// <value>The completed.</value>
        IRegisterTaskCallback<ITask> Completed { get; }

        /// <summary>
        /// Gets or sets the task queue.
        /// </summary>
        /// <value>The task queue.</value>
        ITaskQueue TaskQueue { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>The exception.</value>
        Exception Exception { get; set; }
        
        /// <summary>
        /// Enqueues this instance.
        /// </summary>
        void Enqueue();

        /// <summary>
        /// Enqueues and wait.
        /// </summary>
        void EnqueueAndWait();

        /// <summary>
        /// Executes this instance.
        /// </summary>
        void Execute();
        
        /// <summary>
        /// Cancels this instance.
        /// </summary>
        void Cancel();
    }

    public interface ITask<TProp1> : ITask
    {
        /// <summary>
        /// Result slot that task methods fill and callers read after execution.
        /// </summary>
        TProp1 Prop1 { get; set; }
    }

    public interface ITask<TProp1, TProp2> : ITask<TProp1>, ITask
    {
        TProp2 Prop2 { get; set; }
    }
}
