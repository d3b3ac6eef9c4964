using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Represents the status of a tag browse task
    /// </summary>
    internal class TagBrowseTaskStatus
    {
        /// <summary>
        /// Gets the ID of this task
        /// </summary>
        public long TaskID { get; private set; }

        /// <summary>
        /// Gets the outer task that finished/timed out this task
        /// </summary>
        public ITask OuterTask { get; private set; }

        /// <summary>
        /// Gets or sets the error associated with this task
        /// </summary>
        public TagBrowseError Error { get; set; }

        /// <summary>
        /// Initializes a new instance of the TagBrowseTaskStatus class with the specified task ID, outer task and error
        /// </summary>
        /// <param name="taskID">The ID of this task</param>
        /// <param name="outerTask">The outer task that finished/timed out this task</param>
        /// <param name="error">The error associated with this task</param>
        public TagBrowseTaskStatus(long taskID, ITask outerTask, TagBrowseError error)
        {
            // Only the error can change after construction; the ID and the outer task are fixed
            // for the life of this status object.
            this.TaskID = taskID;
            // The outer task is the one that finishes or times out this task, so it is held here
            // to let whoever completes the browse reach it later.
            this.OuterTask = outerTask;
            // The error is settable so a later reply or a timeout can record a failure on the same
            // status object without replacing it.
            this.Error = error;
        }
    }
}
