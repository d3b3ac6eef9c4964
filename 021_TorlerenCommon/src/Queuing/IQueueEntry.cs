using System;

namespace Torleren.Common.Queuing
{
    /// <summary>
    /// Describes an IQueueEntry.
    /// </summary>
    public interface IQueueEntry
    {
        /// <summary>
        /// Gets the queued at datetime.
        /// </summary>
        DateTime QueuedAt
        {
            // The interface does not fix the DateTimeKind of QueuedAt, so values from different
            // implementations may not compare directly.
            get;
        }

        /// <summary>
        /// Gets the summary of the queued data.
        /// </summary>
        string Summary
        {
            get;
        }
    }
}
